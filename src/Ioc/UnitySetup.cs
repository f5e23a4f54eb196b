/*
 * Delegate type for a parameterless factory that builds and returns a Unity IUnityContainer.
 */
using Unity;

namespace SyncLib.Ioc
{
	public delegate IUnityContainer UnitySetup();
}

using System;
using Unity;

namespace SyncLib.Ioc
{
    /// <summary>
    /// Holds the Unity container that each program sets up once at start.
    /// </summary>
    public static class SynclibContainer
    {
        private static readonly object _Syncroot = new object();
        private static IUnityContainer _Container;

        public static void Setup(UnitySetup pSetup)
        {
            lock (_Syncroot)
            {
                _Container = pSetup();
            }
        }

        public static IUnityContainer Get()
        {
            lock (_Syncroot)
            {
                if (_Container == null)
                    throw new InvalidOperationException("The SyncLib container has not been set up");
                return _Container;
            }
        }
    }
}

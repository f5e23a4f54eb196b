using System.Linq;
using Unity;
using Unity.Resolution;

namespace SyncLib
{
    /// <summary>
    /// Resolve with a ParameterOverrides collection, which Unity 5 takes as its single overrides
    /// </summary>
    public static class ParameterOverridesExtensions
    {
        /// <summary>
        /// Each override in the collection becomes its own array entry for the named registration.
        /// pOverrides must not be null, since Cast enumerates it.
        /// </summary>
        public static T Resolve<T>(this IUnityContainer pContainer, string pName, ParameterOverrides pOverrides)
        {
            return Unity.UnityContainerExtensions.Resolve<T>(pContainer, pName, pOverrides.Cast<ResolverOverride>().ToArray());
        }

        public static T Resolve<T>(this IUnityContainer pContainer, ParameterOverrides pOverrides)
        {
            // Same as above, for the default registration.
            return Unity.UnityContainerExtensions.Resolve<T>(pContainer, pOverrides.Cast<ResolverOverride>().ToArray());
        }
    }
}

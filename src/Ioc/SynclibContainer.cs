using System;
using System.Collections.Generic;
using SyncLib.Database;
using SyncLib.Utilities;
using Unity;
using Unity.Injection;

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

        /// <summary>
        /// A container with the archive registrations ("base" and "archive"), the archive data of the
        /// given accounts and TEventInfo as the IEventInfo of this program
        /// </summary>
        public static IUnityContainer CreateContainer<TEventInfo>(List<string> pAccounts) where TEventInfo : IEventInfo
        {
            var container = new UnityContainer();
            container.RegisterType<IArchiveUnitOfWork, SqliteArchiveUnitOfWork>("base");
            container.RegisterType<IArchiveUnitOfWork, SqliteArchiveUnitOfWork>("archive");
            container.RegisterType<IArchiveDataFactory, ArchiveDataFactory>(new InjectionConstructor(typeof(string), pAccounts));
            container.RegisterType<IEventInfo, TEventInfo>(new InjectionConstructor(typeof(EventType), typeof(NodeType), typeof(string), typeof(string)));
            return container;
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

using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace SyncLib.Utilities
{
    public static class ConsoleLog
    {
        /// <summary>
        /// Sends the log of the programs to the console from the given level on
        /// </summary>
        public static void Configure(Level pLevel)
        {
            var appender = new ConsoleAppender { Layout = new PatternLayout("%date %-5level %logger - %message%newline") };
            appender.ActivateOptions();
            var repository = LogManager.GetRepository(Assembly.GetExecutingAssembly());
            BasicConfigurator.Configure(repository, appender);
            ((Hierarchy)repository).Root.Level = pLevel;
        }
    }
}

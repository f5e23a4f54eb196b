/*
 * One static log4net logger, named after Base, shared by every subclass.
 */
using System.Reflection;

namespace SyncLib.Messaging
{
    using log4net;
    public abstract class Base
    {
        protected static readonly ILog Log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}

namespace SyncLib.Messaging
{
    public static class Settings
    {
        /// <summary>
        /// Defaults to 10000. Because it is static, one value applies to the whole process.
        /// </summary>
        private static int _intTimeOut = 10000;
        public static int MessageTimeOut { get { return _intTimeOut; } set { _intTimeOut = value; } }
    }
}

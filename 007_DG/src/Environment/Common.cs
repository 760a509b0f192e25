using System;
using System.Reflection;

namespace DG.Environment
{
    /// <summary>
    /// The running program and the user it works for (per thread, as each web request runs on
    /// its own).
    /// </summary>
    public static class Common
    {
        [ThreadStatic]
        private static string _sAppUserName;

        /// <summary>
        /// The user recorded as creator/updator of what is saved.
        /// </summary>
        public static string AppUserName
        {
            get { return _sAppUserName ?? ""; }
            set { _sAppUserName = value; }
        }

        public static string ExecutingAppName
        {
            get
            {
                Assembly a = Assembly.GetEntryAssembly();
                return a != null ? a.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
            }
        }
    }
}

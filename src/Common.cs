using System;
using System.IO;
using System.Reflection;

namespace ReportSpamPlugin
{
    /// <summary>Helpers shared by the add-in.</summary>
    internal static class Common
    {
        /// <summary>
        /// Get the folder the add-in's assembly was loaded from, where Redemption's DLLs ship.
        /// </summary>
        /// <returns>The installation folder</returns>
        public static String GetInstallationPath()
        {
            // CodeBase names the original location even when the assembly runs from a shadow copy.
            return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }
    }
}

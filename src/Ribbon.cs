/*
 * Supplies Office with the add-in's ribbon markup and answers its button clicks. Office reads the
 * markup from GetCustomUI and calls each button's onAction callback by name. Each callback logs
 * the clicked control's id and passes the work to one shared ReportSpam instance.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Office = Microsoft.Office.Core;

namespace ReportSpamPlugin
{
    /// <summary>The add-in's buttons on the mail list and on an open message.</summary>
    [ComVisible(true)]
    public class Ribbon : Office.IRibbonExtensibility
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Ribbon));

        // The one ReportSpam instance that every button calls.
        private readonly ReportSpam reportSpam = new ReportSpam();

        #region IRibbonExtensibility Members

        public string GetCustomUI(string ribbonID)
        {
            // The same markup is returned for every ribbonID, so it must hold both the mail list
            // tab and the read-message tab.
            return GetResourceText("ReportSpamPlugin.Ribbon.xml");
        }

        #endregion

        #region Ribbon Callbacks

        /// <summary>
        /// Office finds this method by the name in the markup's onAction attribute, so renaming it
        /// without changing the markup leaves the button without an action.
        /// </summary>
        public void OnReportSpam(Office.IRibbonControl control)
        {
            log.Info("Report Spam clicked: " + control.Id);
            reportSpam.ReportSpamClick();
        }

        public void OnContact(Office.IRibbonControl control)
        {
            log.Info("Contact support clicked: " + control.Id);
            reportSpam.Contact();
        }

        public void OnCheckForUpdates(Office.IRibbonControl control)
        {
            log.Info("Check for updates clicked: " + control.Id);
            reportSpam.UpdateVersion();
        }

        #endregion

        #region Helpers

        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // The resource name must match exactly; with no such resource the stream is null and
            // the StreamReader constructor throws.
            using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceName)))
            {
                return resourceReader.ReadToEnd();
            }
        }

        #endregion
    }
}

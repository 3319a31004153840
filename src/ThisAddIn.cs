using log4net;
using System;
using Office = Microsoft.Office.Core;

namespace ReportSpamPlugin
{
    /// <summary>The add-in that Outlook loads.</summary>
    public partial class ThisAddIn
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ThisAddIn));

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            log.Info("Report Spam add-in started in Outlook " + Application.Version);
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            log.Info("Report Spam add-in shut down.");
        }

        /// <summary>
        /// Give Outlook the ribbon with the add-in's buttons.
        /// </summary>
        /// <returns>The ribbon</returns>
        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}

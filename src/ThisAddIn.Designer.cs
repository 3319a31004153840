namespace ReportSpamPlugin
{
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        internal Microsoft.Office.Interop.Outlook.Application Application;

        /// <summary>
        /// Takes the Application that Outlook handed in and hooks up Startup and Shutdown.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.HostApplication;
            Globals.ThisAddIn = this;
            this.InternalStartup();
        }
    }

    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        /// <summary>The add-in that Outlook loaded last.</summary>
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace ReportSpamExample
{
    /// <summary>What Outlook does for the add-in: its mailbox, and the clicks on the add-in's buttons.</summary>
    public static class OutlookHost
    {
        private static readonly XNamespace customUI = "http://schemas.microsoft.com/office/2009/07/customui";

        /// <summary>A mailbox with Inbox, Junk E-mail, Deleted Items and Sent Items.</summary>
        public static Store CreateMailbox(Application application, bool keepsInternetContent)
        {
            Store store = application.Session.AddStore("Mailbox", keepsInternetContent);
            store.GetRootFolder().Folders.Add("Junk E-mail");
            return store;
        }

        /// <summary>Loads .eml files as mail items and .vcf files as contacts into the folder.</summary>
        public static List<object> Load(Application application, Folder folder, IEnumerable<string> paths)
        {
            List<object> items = new List<object>();
            foreach (string path in paths)
            {
                dynamic item = application.Session.OpenSharedItem(path);
                item.Move(folder);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Clicks the button with that label in the ribbon of the active window, as Office does: its
        /// onAction callback is called by name with the control.
        /// </summary>
        public static void Click(Application application, IRibbonExtensibility ribbon, string label)
        {
            bool inspector = application.ActiveWindow() is Inspector;
            string ribbonID = inspector ? "Microsoft.Outlook.Mail.Read" : "Microsoft.Outlook.Explorer";
            XElement tab = XDocument.Parse(ribbon.GetCustomUI(ribbonID)).Descendants(customUI + "tab")
                .Single(t => (string)t.Attribute("idMso") == (inspector ? "TabReadMessage" : "TabMail"));
            XElement button = tab.Descendants(customUI + "button").Single(b => (string)b.Attribute("label") == label);
            ribbon.GetType().GetMethod((string)button.Attribute("onAction"))
                .Invoke(ribbon, new object[] { new RibbonControl((string)button.Attribute("id")) });
        }

        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id)
            {
                Id = id;
            }

            public string Id { get; private set; }
        }
    }
}

/*
 * Runs one command-line scenario against the add-in and prints the outcome. It builds a mailbox in
 * the running Outlook session and loads the given files into its Inbox. It then activates an Inbox
 * explorer and loads the add-in to get its ribbon. For the report command it selects the loaded
 * items; for report-open it opens the one message. It then clicks the command's ribbon button and
 * prints what was sent, what each folder holds and which inspectors are open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using ReportSpamPlugin;

namespace ReportSpamExample
{
    /// <summary>
    /// Starts the add-in as Outlook does, carries out one command and prints what resulted.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "usage: ReportSpamExample.exe [--exchange] (report FILE... | report-open FILE | contact | update)\n"
            + "  FILE: an .eml file (a mail item) or a .vcf file (a contact), loaded into the Inbox\n"
            + "  --exchange: the mailbox keeps no internet content, as Exchange does";

        private static int Main(string[] args)
        {
            List<string> words = args.ToList();
            // Remove drops only the first occurrence and reports whether it found one, so the flag
            // may stand anywhere among the arguments.
            bool exchange = words.Remove("--exchange");
            // The label of the button that each command clicks.
            Dictionary<string, string> labels = new Dictionary<string, string>
            {
                { "report", "Report Spam" }, { "report-open", "Report Spam" }, { "contact", "Contact support" }, { "update", "Check for updates" }
            };
            // Both report commands need files: report needs at least one, report-open exactly one.
            // Contact and update are not limited to one word, so any words after them are loaded
            // as files too.
            if (words.Count == 0 || !labels.ContainsKey(words[0]) || (words[0] == "report-open" && words.Count != 2) || (words[0] == "report" && words.Count < 2))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            Application application = new Application();
            // Exchange mode stores no internet content, so messages in this mailbox carry only
            // their transport headers.
            Store store = OutlookHost.CreateMailbox(application, !exchange);
            Folder inbox = store.GetRootFolder().Folders["Inbox"];
            // The first word is the command; every later word is a file path, loaded in order.
            List<object> items = OutlookHost.Load(application, inbox, words.Skip(1));
            Console.WriteLine("Mailbox StoreID: " + store.StoreID);

            Explorer explorer = inbox.GetExplorer();
            // The active window picks which ribbon the click goes to: this explorer gives the mail
            // list's tab.
            explorer.Activate();
            ThisAddIn addIn = new ThisAddIn();
            IRibbonExtensibility ribbon = addIn.Load(application);

            if (words[0] == "report")
            {
                items.ForEach(explorer.AddToSelection);
            }
            else if (words[0] == "report-open")
            {
                ((MailItem)items[0]).Display(false);
            }
            OutlookHost.Click(application, ribbon, labels[words[0]]);

            // Printing comes before Quit, because Quit ends the running session that Outbox,
            // folders and inspectors belong to.
            Print(application, store);
            addIn.Unload();
            application.Quit();
            return 0;
        }

        private static void Print(Application application, Store store)
        {
            foreach (MailItem sent in application.Outbox)
            {
                Console.WriteLine("Sent to {0}: {1} ({2})", sent.To, sent.Subject, sent.BodyFormat);
                Console.WriteLine("  Body: " + sent.Body);
                foreach (Attachment attachment in sent.Attachments)
                {
                    Console.WriteLine("  Attachment {0} ({1} bytes):", attachment.DisplayName, attachment.Data.Length);
                    // The attachment bytes are shown as UTF-8 text, with every continuation line
                    // indented to match.
                    Console.WriteLine("    " + Encoding.UTF8.GetString(attachment.Data).TrimEnd().Replace("\n", "\n    "));
                }
            }
            foreach (Folder folder in store.GetRootFolder().Folders)
            {
                // Each top-level folder of the mailbox is listed with the quoted subject of every
                // item it now holds.
                Console.WriteLine("{0}: {1}", folder.FolderPath,
                    string.Join(", ", folder.Items.Select(i => "'" + ((dynamic)i).Subject + "'")));
            }
            foreach (Inspector inspector in application.Inspectors)
            {
                Console.WriteLine("Inspector open: to {0}: {1}", inspector.CurrentItem.To, inspector.CurrentItem.Subject);
            }
        }
    }
}

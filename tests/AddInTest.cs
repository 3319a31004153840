using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using ReportSpamExample;
using ReportSpamPlugin;
using ReportSpamPlugin.Properties;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

// The add-in keeps its state in statics (Globals, Settings, the running Outlook): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportSpamPlugin.Tests
{
    /// <summary>
    /// Outlook with a mailbox and the add-in loaded as the example loads it. Dialogs are answered
    /// by a timer, which notes what each one said.
    /// </summary>
    public abstract class AddInTest : IDisposable
    {
        protected readonly Outlook.Application Outlook = new Outlook.Application();
        protected readonly Store Mailbox;
        protected readonly Folder Inbox;
        protected readonly Explorer Explorer;
        private readonly ThisAddIn addIn = new ThisAddIn();
        private readonly IRibbonExtensibility ribbon;
        private readonly string mailFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // How many reports had been sent when each dialog was shown.
        protected readonly List<int> SentWhenShown = new List<int>();

        protected AddInTest()
        {
            Mailbox = OutlookHost.CreateMailbox(Outlook, true);
            Inbox = Mailbox.GetRootFolder().Folders["Inbox"];
            Explorer = Inbox.GetExplorer();
            Explorer.Activate();
            ribbon = addIn.Load(Outlook);
            Directory.CreateDirectory(mailFolder);
            Settings.Default["DisplayNotification"] = false;
        }

        public void Dispose()
        {
            addIn.Unload();
            Outlook.Quit();
            Settings.Default.Reload();
            Directory.Delete(mailFolder, true);
        }

        /// <summary>An .eml file with that subject and body, as the example loads it.</summary>
        protected string Eml(string subject, string body)
        {
            string path = Path.Combine(mailFolder, Guid.NewGuid() + ".eml");
            File.WriteAllText(path, "From: sender@spam.example\r\nTo: user@mailbox.example\r\nSubject: " + subject
                + "\r\nMIME-Version: 1.0\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n" + body + "\r\n");
            return path;
        }

        /// <summary>Messages received in a folder (the Inbox unless named) and selected in the explorer.</summary>
        protected List<object> Select(Folder folder, params string[] paths)
        {
            List<object> items = OutlookHost.Load(Outlook, folder ?? Inbox, paths);
            items.ForEach(Explorer.AddToSelection);
            return items;
        }

        protected string Vcf(string fullName)
        {
            string path = Path.Combine(mailFolder, Guid.NewGuid() + ".vcf");
            File.WriteAllText(path, "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:" + fullName + "\r\nEND:VCARD\r\n");
            return path;
        }

        protected void Set(string name, object value)
        {
            Settings.Default[name] = value;
        }

        /// <summary>Clicks a button of the add-in; each dialog gets the next answer, or OK. Gives what the dialogs said.</summary>
        protected List<string> Click(string label, params DialogResult[] answers)
        {
            Queue<DialogResult> queue = new Queue<DialogResult>(answers);
            List<string> seen = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            FieldInfo messageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                    if (form != null && answered.Add(form))
                    {
                        seen.Add(form is Notification ? "Notification" : (string)messageText.GetValue(form));
                        SentWhenShown.Add(Outlook.Outbox.Count);
                        form.DialogResult = queue.Count > 0 ? queue.Dequeue() : DialogResult.OK;
                    }
                };
                timer.Start();
                OutlookHost.Click(Outlook, ribbon, label);
            }
            return seen;
        }

        protected List<string> Subjects(string folderName)
        {
            return Mailbox.GetRootFolder().Folders[folderName].Items.Select(i => (string)((dynamic)i).Subject).ToList();
        }
    }
}

/*
 * Drives the Report Spam button against the mailbox that the base class builds. Each test selects
 * items in an explorer or inspector, may adjust settings through Set, clicks, and then asserts
 * three things: the single report in the Outbox, where the originals ended up, and which dialog
 * texts appeared. The cases cover selection rules, deleting versus moving, rebuilding message
 * content, non-mail items, the 25-item and size limits, the notification, the sent copy and
 * duplicate subjects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using ReportSpamExample;
using ReportSpamPlugin.Properties;
using Xunit;

namespace ReportSpamPlugin.Tests
{
    public class ReportTests : AddInTest
    {
        /// <summary>
        /// Assert.Single fails unless exactly one message is in the Outbox. A successful click
        /// therefore yields one report that carries every attachment.
        /// </summary>
        private MailItem Report()
        {
            return Assert.Single(Outlook.Outbox);
        }

        /// <summary>
        /// ASCII decoding only suits ASCII content: a byte of a non-ASCII character such as the
        /// euro sign becomes '?'. The texts compared here are all ASCII.
        /// </summary>
        private static string Text(Attachment attachment)
        {
            return Encoding.ASCII.GetString(attachment.Data);
        }

        [Fact]
        public void NothingSelected_ShowsNoMessageSelected()
        {
            Assert.Equal(new[] { Resources.I007_No_Message_Selected }, Click("Report Spam"));
            Assert.Empty(Outlook.Outbox);
        }

        [Fact]
        public void RootFolderAsCurrentFolder_ShowsNoMessageSelected()
        {
            // An item is selected, but the active explorer shows the root folder, and that alone
            // must produce the no-selection message.
            Explorer root = Mailbox.GetRootFolder().GetExplorer();
            root.Activate();
            OutlookHost.Load(Outlook, Inbox, new[] { Eml("Spam", "Buy now") }).ForEach(root.AddToSelection);

            Assert.Equal(new[] { Resources.I007_No_Message_Selected }, Click("Report Spam"));
            Assert.Empty(Outlook.Outbox);
        }

        [Fact]
        public void ReportFromList_AttachesEachSourceAndDeletesOriginals()
        {
            string first = Eml("Cheap watches", "Buy watches");
            string second = Eml("You won", "Claim your prize: 100 €");
            // A null folder makes Select load the items into the Inbox.
            Select(null, first, second);

            Assert.Empty(Click("Report Spam"));

            MailItem report = Report();
            Assert.Equal("spam@vendor.example", report.To);
            Assert.Equal("OP-SPAM", report.Subject);
            Assert.Equal("Message Data Attached", report.Body);
            Assert.Equal(OlBodyFormat.olFormatPlain, report.BodyFormat);
            // Each attachment is named after its subject plus .eml. The names are sorted because
            // the assertion does not depend on attachment order.
            Assert.Equal(new[] { "Cheap watches.eml", "You won.eml" }, report.Attachments.Select(a => a.DisplayName).OrderBy(n => n));
            // The attachment bytes equal the source file, so the original message is attached
            // unchanged.
            Assert.Equal(File.ReadAllBytes(first), report.Attachments.Single(a => a.DisplayName == "Cheap watches.eml").Data);
            Assert.Equal(File.ReadAllBytes(second), report.Attachments.Single(a => a.DisplayName == "You won.eml").Data);
            // By default the originals go to Deleted Items, and no copy of the report is kept in
            // Sent Items.
            Assert.Empty(Inbox.Items);
            Assert.Equal(new[] { "Cheap watches", "You won" }, Subjects("Deleted Items").OrderBy(s => s));
            Assert.Empty(Subjects("Sent Items"));
        }

        [Fact]
        public void ReportOpenMessage_AttachesItAndDeletesIt()
        {
            string path = Eml("Open spam", "Buy now, only 5 €");
            MailItem item = (MailItem)OutlookHost.Load(Outlook, Inbox, new[] { path }).Single();
            // The item is opened in an inspector rather than selected, so the report must come
            // from the open item, and its inspector is closed afterwards.
            item.Display(false);

            Assert.Empty(Click("Report Spam"));

            Attachment attachment = Assert.Single(Report().Attachments);
            Assert.Equal("Open spam.eml", attachment.DisplayName);
            Assert.Equal(File.ReadAllBytes(path), attachment.Data);
            Assert.Equal(new[] { "Open spam" }, Subjects("Deleted Items"));
            Assert.Empty(Outlook.Inspectors);
        }

        /// <summary>
        /// Switches from deleting to moving and names the target by path, store ID and folder name.
        /// </summary>
        private void MoveTo(string folderPath)
        {
            Set("DeleteSpam", false);
            Set("MoveToFolder", true);
            Set("FolderPath", folderPath);
            Set("StoreID", Mailbox.StoreID);
            Set("SelectedFolder", "Junk E-mail");
        }

        [Fact]
        public void MoveInsteadOfDelete_MovesOriginalsToFolder()
        {
            // Each doubled backslash in the literal is one character, so the path begins with two
            // backslashes.
            MoveTo("\\\\Mailbox\\Junk E-mail");
            Select(null, Eml("First", "a"), Eml("Second", "b"));

            Assert.Empty(Click("Report Spam"));

            Assert.Equal(2, Report().Attachments.Count);
            Assert.Equal(new[] { "First", "Second" }, Subjects("Junk E-mail").OrderBy(s => s));
            Assert.Empty(Subjects("Deleted Items"));
        }

        [Theory]
        [InlineData("\\\\Mailbox\\No Such Folder")]
        [InlineData("\\\\Mailbox\\Inbox")]
        public void MoveToMissingOrOwnFolder_ShowsCannotMoveAndSendsNothing(string folderPath)
        {
            // Both a nonexistent target and the folder the item already sits in must fail before
            // anything is sent, leaving the item in the Inbox.
            MoveTo(folderPath);
            Select(null, Eml("First", "a"));

            Assert.Equal(new[] { Resources.W002_CannotMoveItems }, Click("Report Spam"));
            Assert.Empty(Outlook.Outbox);
            Assert.Equal(new[] { "First" }, Subjects("Inbox"));
        }

        [Fact]
        public void StoreWithoutInternetContent_RebuildsMimeWithOriginalHeaders()
        {
            Folder exchangeInbox = Outlook.Session.AddStore("Exchange", false).GetRootFolder().Folders["Inbox"];
            Select(exchangeInbox, Eml("Rebuilt", "Line one"));

            Assert.Empty(Click("Report Spam"));

            // The expected text includes the From and To headers from Eml, which
            // SafeMailItem.SaveAs never writes. The attachment must therefore keep the original
            // headers.
            Assert.Equal("From: sender@spam.example\r\nTo: user@mailbox.example\r\nSubject: Rebuilt\r\nMIME-Version: 1.0"
                + "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\nLine one\r\n", Text(Assert.Single(Report().Attachments)));
        }

        [Fact]
        public void NonMailItems_OnlyOneShowsInvalidMessage_MixedReportsMailAfterYes()
        {
            // The first click, with only a contact selected, warns and sends nothing. The second
            // click adds a mail while the contact stays selected; answering Yes reports only the
            // mail, and the contact remains in the Inbox.
            Select(null, Vcf("Jane Doe"));
            Assert.Equal(new[] { Resources.W005_Invalid_Message }, Click("Report Spam"));
            Assert.Empty(Outlook.Outbox);

            Select(null, Eml("Spam", "Buy now"));
            Assert.Equal(new[] { Resources.W006_Invalid_Message_Confirmation }, Click("Report Spam", DialogResult.Yes));
            Assert.Equal("Spam.eml", Assert.Single(Report().Attachments).DisplayName);
            Assert.Equal(new[] { "Jane Doe" }, Subjects("Inbox"));
        }

        [Fact]
        public void MoreThan25Selected_ReportsFirst25()
        {
            // Of 26 selected messages, 25 are attached, and the remaining one stays in the Inbox.
            Select(null, Enumerable.Range(1, 26).Select(i => Eml("Spam " + i, "Buy now")).ToArray());

            Assert.Equal(new[] { string.Format(Resources.W004_Message_Number_Limited, 25) }, Click("Report Spam"));

            Assert.Equal(25, Report().Attachments.Count);
            Assert.Equal(new[] { "Spam 26" }, Subjects("Inbox"));
        }

        [Fact]
        public void OverSizeLimit_AloneShowsExceedSize_BesideSmallerSendsOthersAfterYes()
        {
            // Outlook 2007 allows 10 MB.
            Outlook.Version = "12.0.0.6680";
            // A body of 10 × 1,048,576 characters plus headers puts the file above the 10 MB
            // allowance.
            string large = Eml("Large", new string('x', 10485760));
            Select(null, large);
            Assert.Equal(new[] { Resources.W003_Exceed_Allow_Size }, Click("Report Spam"));
            Assert.Empty(Outlook.Outbox);

            // The large message is still selected, so the mixed-size confirmation appears, and
            // only the small message is sent.
            Select(null, Eml("Small", "Buy now"));
            Assert.Equal(new[] { Resources.W007_Exceed_Allow_Size_Confirmation }, Click("Report Spam", DialogResult.Yes));
            Assert.Equal("Small.eml", Assert.Single(Report().Attachments).DisplayName);
            Assert.Equal(new[] { "Large" }, Subjects("Inbox"));
        }

        [Fact]
        public void DisplayNotification_ShowsNotificationBeforeSending()
        {
            Set("DisplayNotification", true);
            Select(null, Eml("Spam", "Buy now"));

            Assert.Equal(new[] { "Notification" }, Click("Report Spam"));
            // SentWhenShown records the Outbox count when each dialog opened. A value of 0 shows
            // that the notification came before the report was queued.
            Assert.Equal(new[] { 0 }, SentWhenShown);
            Report();
        }

        [Fact]
        public void CopyReportToSentFolder_KeepsCopyInSentItems()
        {
            Set("CopyReportToSentFolder", true);
            Select(null, Eml("Spam", "Buy now"));

            Click("Report Spam");

            // The very report object found in the Outbox must be the only item in Sent Items.
            Assert.Equal(new[] { Report() }, Mailbox.GetRootFolder().Folders["Sent Items"].Items);
        }

        [Fact]
        public void SameSubjectTwice_AttachesEachWithItsOwnContent()
        {
            // Two attachments with the same display name must not overwrite each other. Each one
            // keeps its own content, in selection order.
            Select(null, Eml("Same", "first body"), Eml("Same", "second body, longer"));

            Click("Report Spam");

            List<Attachment> attachments = Report().Attachments.ToList();
            Assert.Equal(new[] { "Same.eml", "Same.eml" }, attachments.Select(a => a.DisplayName));
            Assert.Contains("first body", Text(attachments[0]));
            Assert.Contains("second body, longer", Text(attachments[1]));
        }
    }
}

using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

using ReportSpamPlugin.Properties;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.Xml;

using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Outlook = Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace ReportSpamPlugin
{
    /// <summary>Description of ReportSpam.</summary>
    internal class ReportSpam
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ReportSpam));

        // ISO-8859-1 maps each byte to the character of the same value. The full source is read
        // and its .eml written back with it, so 8-bit and UTF-8 content comes through unchanged.
        private static readonly Encoding SourceEncoding = Encoding.GetEncoding(28591);

        // Collection contains names of converted files that are used to check for duplicate names.
        private List<string> _fileNameCollection;

        /// <summary>
        /// Contructor.
        /// </summary>
        public ReportSpam()
        {
            // Set the loading DLL location.
            String strInstallationPath = Common.GetInstallationPath();
            log.Info("Redemption folder: " + strInstallationPath);

            // Both paths must be set before the first RedemptionLoader.new_ call, which loads the
            // DLL that matches the process bitness.
            RedemptionLoader.DllLocation32Bit = Path.Combine(strInstallationPath, "Redemption.dll");
            RedemptionLoader.DllLocation64Bit = Path.Combine(strInstallationPath, "Redemption64.dll");
        }

        /// <summary>
        /// Method that handles the Following events
        /// 1) Explorer NewInspector
        /// 2) Inspector NewInspector
        /// triggers the NewExplorerEventHandler or NewInspectorEventHandler method
        /// </summary>
        public void ReportSpamClick()
        {
            try
            {
                // The name list is rebuilt on every click, so numbering of attachment file names
                // starts again at _0 for each report.
                _fileNameCollection = new List<String>();

                // Get the active window from the application object.
                object window = Globals.ThisAddIn.Application.ActiveWindow();

                //// Check if the active window is either an Explorer or an Inspector.
                if (window is Explorer)
                {
                    log.Info("Report the spam message on explorer context.");

                    // Execute code for the Explorer object.
                    NewExplorerEventHandler((Explorer)window);
                }
                else if (window is Inspector)
                {
                    log.Info("Report the spam message on inspector context.");

                    // Execute code for the Inspector object.
                    NewInspectorEventHandler((Inspector)window);
                }
            }
            catch (Exception ex)
            {
                log.Error("Unexpected error has occurred.", ex);

                // The choice of dialog depends on the exception text, so Outlook errors in other
                // wordings get the generic message.
                if (ex.Message.Contains("Outlook does not recognize one or more names") || ex.Message.Contains("The operation failed."))
                {
                    MessageBox.Show(Properties.Resources.E004_Outlook_Problem, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding),
                               MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.E001_UnexpectedError, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding),
                               MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                return;
            }
        }
        
        /// <summary>
        /// Handle Inspector NewInspector event.
        /// </summary>
        /// <param name="inspector">inspector instance</param>
        public void NewInspectorEventHandler(Inspector inspector)
        {
            bool isConvertSucceed = true;     // Convert to .eml file succeed
            
            bool sendMessage = true;             // Is email report sent or not
            long limitAttachSize = 0;            // The allowed total size
            bool isOutOfMemory = false;          // Check if OutOfMemoryException has occurred or not
            bool isNeedHotfix = false;           // Check if Access denied error has occurred after converting action

            // Create email message
            MailItem mailItem = Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);

            MailItem reportItem = inspector.CurrentItem;

            // Get Temp path
            string tempPath = Path.GetTempPath();

            if (!String.IsNullOrEmpty(tempPath))
            {
                log.Info("Temp Path found: " + tempPath);
            }
            else
            {
                log.Error("Unable to find temp folder");
            }

            LimitSize(ref limitAttachSize);

            // eml file name
            var emlName = CheckValidNameFile(reportItem.Subject);
            log.Info("Convert subject to file name format: " + emlName);
            emlName = GenerateFileName(emlName);
            log.Info("Generate file name from cleaned name: " + emlName);
            string tempEMLFile = Path.Combine(tempPath, emlName + ".eml");
            log.Info("EML file in temp path: " + tempEMLFile);

            Outlook.Folder sourceFolder;
            // When items are to be moved, the destination must resolve and must differ from the
            // item's own folder. Otherwise the report is cancelled before any conversion.
            if (!Settings.Default.DeleteSpam)
            {
                // Check whether the source folder are equal to the destination folder or not
                sourceFolder = reportItem.Parent as Outlook.Folder;
                if (GetFolder(Settings.Default.FolderPath) == null ||
                    sourceFolder.FolderPath.Equals(Settings.Default.FolderPath))
                {
                    String strErrorMsg = Properties.Resources.W002_CannotMoveItems;
                    log.Error(strErrorMsg);
                    MessageBox.Show(strErrorMsg, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding));
                    return;
                }
            }

            // Process the spam message.
            log.Info("Process the spam message: " + reportItem.Subject);
            // The flags passed by reference are set only inside the call. They are read below to
            // pick which warning is shown.
            MESSAGE_DATA data = ProcessSingleMessage(reportItem, tempPath, ref isOutOfMemory, ref isNeedHotfix);

            if (!String.IsNullOrEmpty(data.mimedata))
            {
                isConvertSucceed = true;
                log.Info("Able to convert spam message to MESSAGE_DATA");
            }
            else
            {
                isConvertSucceed = false;
                log.Info("unable to convert spam message to MESSAGE_DATA");
            }

            if (!isConvertSucceed && !isNeedHotfix && !isOutOfMemory)
            {
                MessageBox.Show(Properties.Resources.E005_Mail_Proceess_Error, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding),
                                  MessageBoxButtons.OK, MessageBoxIcon.Warning);
                log.Error("Mail processing fail: " + Properties.Resources.E005_Mail_Proceess_Error);
                return;
            }

            log.Info("Check if an exception has occurred or not: " + isNeedHotfix); // isNeedHotfix must be false

            // The access error is checked before the size, and the temporary files are removed on
            // this early exit too.
            if (isNeedHotfix)
            {
                log.Error(Properties.Resources.E003_MoveInboxRequired);
                MessageBox.Show(Properties.Resources.E003_MoveInboxRequired, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding),
                                  MessageBoxButtons.OK, MessageBoxIcon.Warning);

                DeleteTempFiles(tempEMLFile, true, true);
                return;
            }

            log.Info("Check if out of memory exception has occurred or not: " + isOutOfMemory); // isOutOfMemory must be false

            if (!isOutOfMemory)
            {
                if (!String.IsNullOrEmpty(data.mimedata))
                {
                    File.WriteAllText(tempEMLFile, data.mimedata, data.original_mime ? SourceEncoding : new UTF8Encoding());

                    FileInfo info = new FileInfo(tempEMLFile);
                    log.Info("Maximum of attachment size: " + limitAttachSize);
                    log.Info(string.Format("EML file size of {0}: {1}", tempEMLFile, info.Length));
                    // If size of the attached email message is less than the limited size.
                    if (info.Length <= limitAttachSize)
                    {
                        log.Info(string.Format("Attach EML file '{0}' to mail item.", tempEMLFile));
                        // The attachment display name uses the raw subject, while the file on disk
                        // uses the cleaned, numbered name.
                        mailItem.Attachments.Add(tempEMLFile, OlAttachmentType.olByValue, 1, reportItem.Subject + ".eml");
                    }
                    else
                    {
                        // Attachment exceeds allowed size.
                        log.Error(Properties.Resources.W003_Exceed_Allow_Size);
                        MessageBox.Show(Properties.Resources.W003_Exceed_Allow_Size, Settings.Default.Branding,
                                       MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        sendMessage = false;
                    }
                } // Else message stream is empty, do nothing
            }
            else
            {
                // Attachment exceeds allowed size.
                log.Error(Properties.Resources.W003_Exceed_Allow_Size);
                MessageBox.Show(Properties.Resources.W003_Exceed_Allow_Size, Settings.Default.Branding,
                               MessageBoxButtons.OK, MessageBoxIcon.Warning);

                sendMessage = false;
            }

            // Delete message header stream file
            // Delete EML file

            DeleteTempFiles(tempEMLFile, true, true);

            if (sendMessage)
            {
                // Send the spam message as an attachment.
                log.Info("Send email to report the selected spam message.");

                if (Settings.Default.DisplayNotification)
                {
                    Notification notification = new Notification();
                    notification.ShowDialog();
                }

                //Set the subject
                mailItem.Subject = "OP-SPAM";

                mailItem.To = "spam@vendor.example";
                mailItem.Body = "Message Data Attached";
                mailItem.BodyFormat = OlBodyFormat.olFormatPlain;
                mailItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B", false);
                // Save comes before DeleteAfterSubmit and Send so that no item changes are made
                // after the flag is set.
                mailItem.Save();
                if (!Settings.Default.CopyReportToSentFolder)
                {
                    // To prevent Outlook sending error due to moving/deleting email that is being reported
                    log.Info("Inspector: Delete item after submiting.");
                    mailItem.DeleteAfterSubmit = true;
                }
                log.Info("Spam message was submitted to " + mailItem.To);
                // When PR_DELETE_AFTER_SUBMIT is set to True, after calling Send, the email message must not be changed or updated
                // by using the methods provided in the Items class.
                // Otherwise, the PR_DELETE_AFTER_SUBMIT property will be reset to False and the report email will not be deleted
                mailItem.Send();

                // The original is deleted or moved only after a successful Send. An exception from
                // Send reaches ReportSpamClick's handler and leaves it in place.
                DeleteMessage(reportItem);
            }
        }

        /// <summary>
        /// Handle Explorer NewInspector event.
        /// </summary>
        /// <param name="explorer">the Explorer instance</param>
        public void NewExplorerEventHandler(Explorer explorer)
        {
            // Check if the property explorer is not null.
            if (null != explorer)
            {
                // Create email message
                MailItem mailItem = Globals.ThisAddIn.Application.CreateItem(OlItemType.olMailItem);

                bool isConvertSucceed = false;    // Convert to .eml file succeed
                bool isAnyAttached = false;       // Any spam message attached or not
                bool isNeedHotfix = false;        // Check if Access denied error has occurred after converting action

                bool sendMessage = true;             // Is email report sent or not
                long limitAttachSize = 0;            // The allowed total size
                long totalAttachSize = 0;            // Total size of attached file
                long emlSize = 0;                    // Total size before adding the current .eml file

                int count = 0;                       // Count process emails
                int max = 25;                        // Maximum number of reported messages
                bool isInvalidEmailIncluded = false; // Invalid Email included or not
                bool isAnyValidEmail = false;        // Any valid Email or not

                // Get Temp path
                string tempPath = Path.GetTempPath();

                List<MailItem> attachedItems = new List<MailItem>();
                List<MailItem> mailItems = new List<MailItem>();

                // Build folder path without the leading backslashes.
                string folderInbox = explorer.CurrentFolder.FolderPath.Replace("\\\\", string.Empty);
                log.Info("Cleaned folder inbox: " + folderInbox);

                // Get the folder path without the folder name.
                int idx = folderInbox.IndexOf("\\");

                LimitSize(ref limitAttachSize);

                // Check if the folder path is valid.
                if (idx > 0)
                {
                    log.Info("Number of selected emails that are reported: " + explorer.Selection.Count);
                    // Check if any item has mark as spam.
                    if (explorer.Selection.Count > 0)
                    {
                        // If the number of spam messages exceeds 25 then the first 25 spam messages only are reported.
                        if (explorer.Selection.Count > max)
                        {
                            log.Warn(String.Format(Resources.W004_Message_Number_Limited, max));
                            MessageBox.Show(String.Format(Resources.W004_Message_Number_Limited, max), Settings.Default.Branding,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        log.Info("Add spam messages into a list to process.");

                        // Add the MailItems to the list.
                        for (int i = 1; i <= explorer.Selection.Count; i++)
                        {
                            // count includes every selected item, even past the 25 cap and
                            // non-mail items. So count == 1 in the checks below means exactly one
                            // item was selected.
                            count++;
                            
                            // Only add the first 25 MailItems to the list.
                            if (count <= max)
                            {
                                if (explorer.Selection[i] is MailItem)
                                {
                                    MailItem mi = explorer.Selection[i];
                                    // Check whether the source folder are equal to the destination folder or not
                                    if (!Settings.Default.DeleteSpam)
                                    {
                                        Outlook.Folder sourceFolder = mi.Parent as Outlook.Folder;
                                        // The destination is checked before any message is
                                        // converted. If items cannot be moved, the method returns
                                        // with nothing attached and nothing sent.
                                        if (GetFolder(Settings.Default.FolderPath) == null ||
                                            sourceFolder.FolderPath.Equals(Settings.Default.FolderPath))
                                        {
                                            String strErrorMsg = Properties.Resources.W002_CannotMoveItems;
                                            log.Error(strErrorMsg);
                                            MessageBox.Show(strErrorMsg, String.Format(Resources.I007_ErrorHeaderDialog,
                                                Settings.Default.Branding), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            return;
                                        }
                                    }

                                    log.Info(String.Format("Add spam message with subject '{0}' to list.", mi.Subject));
                                    mailItems.Add(mi);
                                    isAnyValidEmail = true;
                                }
                                else
                                {
                                    isInvalidEmailIncluded = true;
                                }
                            }
                        }

                        // Display a message box when the email is invalid format.
                        if (isInvalidEmailIncluded && !isAnyValidEmail)
                        {
                            if (count == 1)
                            {
                                log.Error(Properties.Resources.W005_Invalid_Message);
                                MessageBox.Show(Properties.Resources.W005_Invalid_Message, Settings.Default.Branding,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                log.Error(Properties.Resources.W009_UnsupportedMessages);
                                MessageBox.Show(Properties.Resources.W009_UnsupportedMessages, Settings.Default.Branding,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            return;
                        }
                        else if (isAnyValidEmail)
                        {
                            // Display a confirmation messagebox when exists email is either invalid or out of memory or
                            // when the count of reported spam has exceeded the maximum.
                            if (isInvalidEmailIncluded)
                            {
                                log.Warn(Properties.Resources.W006_Invalid_Message_Confirmation);
                                // Reported valid spam messages only.
                                var result = MessageBox.Show(Properties.Resources.W006_Invalid_Message_Confirmation,
                                    Settings.Default.Branding,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                                log.Info("User chose: " + result.ToString());
                                // If user selected No then return
                                if (result == DialogResult.No)
                                {
                                    return;
                                }
                            }

                            log.Info("Sort email item list by size increasingly");
                            // Sort the list increasingly by size.
                            var lstSortedMailItems = mailItems.OrderBy(m => m.Size).ToList();

                            // Flag indicate that file of current processing item exceeds limit file size or not.
                            bool isExceededLimitedSize = false;
                            // Check for out of memory error
                            bool isOutOfMemoryError = false;

                            // Generate the EML file name and MIME stream for each MailItem.
                            log.Info("Maximum of attachment size: " + limitAttachSize);
                            foreach (MailItem mail in lstSortedMailItems)
                            {
                                // Clean the name of the file and generate a unique name in case of duplicate names.
                                log.Info("====== Process spam message with subject: " + mail.Subject + " ======");
                                string fileName = CheckValidNameFile(mail.Subject);
                                log.Info("Convert subject to file name format: " + fileName);
                                fileName = GenerateFileName(fileName);
                                log.Info("Generate file name from mail subject: " + fileName);
                                // The temp path from GetTempPath ends with a separator, so plain
                                // concatenation yields a full file name.
                                string tempEMLFile = tempPath + fileName + ".eml";
                                log.Info("EML file in temp path: " + tempEMLFile);
                                log.Info("Process the spam message: " + mail.Subject);
                                // ProcessSingleMessage clears both flags at the start of each
                                // call. isOutOfMemoryError therefore describes only the current
                                // message. The out-of-memory state is carried across messages by
                                // sendMessage, which this loop never sets back to true.
                                MESSAGE_DATA data = ProcessSingleMessage(mail, tempPath, ref isOutOfMemoryError, ref isNeedHotfix);

                                if (!String.IsNullOrEmpty(data.mimedata))
                                {
                                    isConvertSucceed = true;
                                    log.Info("Able to convert spam message to MESSAGE_DATA");
                                }
                                else
                                {
                                    isConvertSucceed = false;
                                    log.Info("unable to convert spam message to MESSAGE_DATA");
                                }

                                // Check if any out of memory error occurred.
                                log.Info("Check if out of memory exception has occurred or not: " + isOutOfMemoryError);
                                if (!isOutOfMemoryError)
                                {
                                    // A conversion that returned no MIME text is skipped silently
                                    // here. Only the flag from the last message is reported after
                                    // the loop.
                                    if (isConvertSucceed)
                                    {
                                        // Write the stream to an eml file.
                                        File.WriteAllText(tempEMLFile, data.mimedata, data.original_mime ? SourceEncoding : new UTF8Encoding());

                                        // Check the EML file size.
                                        FileInfo info = new FileInfo(tempEMLFile);
                                        // emlSize holds the running total from before this file.
                                        // If the file fits, it is advanced to the new total. The
                                        // assignment after the if/else then either keeps the
                                        // file's size or rolls it back.
                                        emlSize = totalAttachSize;
                                        totalAttachSize += info.Length;

                                        log.Info("Attach size: " + totalAttachSize);
                                        // If the total size of the attached items are less than the maximum.
                                        if (totalAttachSize <= limitAttachSize)
                                        {
                                            // Get the current total size.
                                            emlSize = totalAttachSize;

                                            // Add the MailItem to the attached list.
                                            attachedItems.Add(mail);

                                            log.Info(string.Format("Attach EML file '{0}' to mail item.", tempEMLFile));
                                            mailItem.Attachments.Add(tempEMLFile, OlAttachmentType.olByValue, 1, mail.Subject + ".eml");

                                            isAnyAttached = true;
                                        }
                                        else
                                        {
                                            isExceededLimitedSize = true;
                                        }
                                        // This rollback lets a skipped file leave room for later
                                        // ones. With a limit of 20971520 and sorted sizes of 5, 8
                                        // and 9 MB, the totals are 5 and 13 MB (both attached). 22
                                        // MB exceeds the limit, so the total drops back to 13 MB
                                        // and the 9 MB message is not attached.
                                        totalAttachSize = emlSize;
                                    }
                                }
                                else
                                {
                                    sendMessage = false;
                                }

                                // Delete message header stream file
                                // Delete EML file
                                DeleteTempFiles(tempEMLFile, true, true);
                            }

                            // This flag holds the result of the last message processed only, which
                            // is the largest, since the list is sorted. An earlier failure does
                            // not stop the report on its own.
                            if (!isConvertSucceed)
                            {
                                MessageBox.Show(Properties.Resources.E005_Mail_Proceess_Error, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding),
                                                  MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                log.Error("Mail processing fail: " + Properties.Resources.E005_Mail_Proceess_Error);
                                return;
                            }

                            // Except when exceeding the limited size of the first message as check at the beginning, exceeding limited size triggers as a message attaching condition.
                            if (isExceededLimitedSize)
                            {
                                // When nothing fits, the selection is abandoned. When some items
                                // fit, the user confirms sending without the oversized ones.
                                if (!isAnyAttached)
                                {
                                    if (count == 1)
                                    {
                                        // Attachment exceeds allowed size.
                                        log.Error(Properties.Resources.W003_Exceed_Allow_Size);
                                        MessageBox.Show(Properties.Resources.W003_Exceed_Allow_Size, Settings.Default.Branding,
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                    else
                                    {
                                        log.Error(Properties.Resources.W010_Exceed_Size_Messages);
                                        MessageBox.Show(Properties.Resources.W010_Exceed_Size_Messages, Settings.Default.Branding,
                                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                    return;
                                }
                                else
                                {
                                    if (isExceededLimitedSize)
                                    {
                                        // Some of selected emails are exceeded the limited size
                                        log.Warn(Properties.Resources.W007_Exceed_Allow_Size_Confirmation);
                                        var result = MessageBox.Show(Properties.Resources.W007_Exceed_Allow_Size_Confirmation,
                                            Settings.Default.Branding,
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                        log.Info("User chose: " + result.ToString());
                                        // If user selected No then return
                                        if (result == DialogResult.No)
                                        {
                                            return;
                                        }
                                    }
                                }

                            }

                            // Out of memory error condition is met
                            if (!sendMessage && isAnyAttached)
                            {
                                if (count == 1)
                                {
                                    // Attachment exceeds allowed size.
                                    log.Error(Properties.Resources.W003_Exceed_Allow_Size);
                                    MessageBox.Show(Properties.Resources.W003_Exceed_Allow_Size, Settings.Default.Branding,
                                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    log.Warn(Properties.Resources.W007_Exceed_Allow_Size_Confirmation);
                                    var result = MessageBox.Show(Properties.Resources.W007_Exceed_Allow_Size_Confirmation,
                                        Settings.Default.Branding,
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                                    log.Info("User chose: " + result.ToString());
                                    // Send only if the user selected Yes
                                    if (result == DialogResult.No)
                                    {
                                        sendMessage = false;
                                    }
                                    else
                                    {
                                        sendMessage = true;
                                    }
                                }
                            }

                            // A report goes out only when at least one file was attached.
                            // Otherwise the invalid-report warning is shown and nothing is deleted
                            // or moved.
                            if (sendMessage && isAnyAttached)
                            {
                                if (Settings.Default.DisplayNotification)
                                {
                                    Notification notification = new Notification();
                                    notification.ShowDialog();
                                }

                                log.Info("Send email to report spam with the spam messages are attached to.");

                                // Send the .eml files as attachments and the source emails are deleted.
                                // Since Outlook 2010 introduces the Delete after submit email option, Outlook will automatically delete the submited email for you
                                mailItem.Subject = "OP-SPAM";
                                mailItem.Body = "Message Data Attached";
                                mailItem.To = "spam@vendor.example";
                                mailItem.BodyFormat = OlBodyFormat.olFormatPlain;

                                mailItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B", false);
                                mailItem.Save();
                                // With CopyReportToSentFolder off, the report is not kept after
                                // sending.
                                if (!Settings.Default.CopyReportToSentFolder)
                                {
                                    // To prevent Outlook sending error due to moving/deleting email that is being reported
                                    log.Info("Delete item after submiting.");
                                    mailItem.DeleteAfterSubmit = true;
                                }
                                log.Info("Spam message was submitted to " + mailItem.To);
                                // When PR_DELETE_AFTER_SUBMIT is set to True, after calling Send, the email message must not be changed or updated
                                // by using the methods provided in the Items class.
                                // Otherwise, the PR_DELETE_AFTER_SUBMIT property will be reset to False and the report email will not be deleted
                                mailItem.Send();

                                // Originals are deleted or moved only after Send. A message that
                                // was skipped for size or a failed conversion stays where it was.
                                foreach (var itemSpam in attachedItems)
                                {
                                    DeleteMessage(itemSpam);
                                }

                            }
                            else
                            {
                                log.Error(Properties.Resources.W008_InvalidReport);
                                MessageBox.Show(Properties.Resources.W008_InvalidReport, Settings.Default.Branding,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                        }
                    }
                    else
                    {
                        log.Info(Properties.Resources.I007_No_Message_Selected);
                        MessageBox.Show(Properties.Resources.I007_No_Message_Selected, Settings.Default.Branding);
                        return;
                    }
                }
                else
                {
                    log.Info(Properties.Resources.I007_No_Message_Selected);
                    MessageBox.Show(Properties.Resources.I007_No_Message_Selected, Settings.Default.Branding);
                    return;
                }
            }
        }

        /// <summary>
        /// Delete temporary files.
        /// </summary>
        /// <param name="path">path of eml temp file</param>
        /// <param name="hasMessageTemp">status flag of txt temp file</param>
        /// <param name="isDeleteLoop">flag indicating whether it is deleted in the loop or not.</param>
        private void DeleteTempFiles(String path, bool hasMessageTemp, bool isDeleteLoop)
        {
            // Check to see if file exists
            if (isDeleteLoop)
            {
                log.Info("Delete eml temp file: " + path);
                // The existence checks make this safe to call when an earlier step never created
                // the file.
                if (File.Exists(path))
                {
                    // Delete it
                    File.Delete(path);
                }
            }

            if (hasMessageTemp)
            {
                // This always targets messagetemp.txt in the system temp folder, whatever folder
                // was passed to the rebuild.
                string messageTempPath = Path.Combine(Path.GetTempPath(), "messagetemp.txt");
                log.Info("Delete txt temp file: " + messageTempPath);
                // Check to see if file exists
                if (File.Exists(messageTempPath))
                {
                    // Delete it
                    File.Delete(messageTempPath);
                }
            }
        }

        /// <summary>
        /// Sequential, ANSI layout fixes the field order and string marshalling if the struct is
        /// passed to native code. Managed code here reads its fields directly.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MESSAGE_DATA
        {
            public String mimedata;
            public String header;
            public String body;
            public String subject;
            public int bodytype;
            public bool original_mime;
            public String attachment_data;
        }

        public MESSAGE_DATA ProcessSingleMessage(Microsoft.Office.Interop.Outlook._MailItem mailitem, String tempDir, ref bool isOutOfMemory, ref bool isNeedHotfix)
        {
            MAPIUtils mapiutil = null;

            MESSAGE_DATA ret = new MESSAGE_DATA();

            try
            {
                // Both flags are reset here so the values returned by reference describe only this
                // message.
                isOutOfMemory = false;
                isNeedHotfix = false;

                mapiutil = RedemptionLoader.new_MAPIUtils();

                string subject = "";
                String htmlbody = "";
                if (mailitem != null)
                {
                    subject = mailitem.Subject;
                    htmlbody = mailitem.HTMLBody;

                    // Get body type, either plain text or HTML
                    if (mailitem.GetInspector.EditorType == OlEditorType.olEditorText)
                    {
                        htmlbody = mailitem.Body;
                    }
                }

                // Assign default values for following items in case of shutting down Outlook.
                ret.mimedata = string.Empty;
                ret.body = string.Empty;
                ret.header = string.Empty;
                ret.attachment_data = string.Empty;
                ret.subject = subject;

                string allheaders = string.Empty;
                String headers = string.Empty;

                if (mailitem != null)
                {
                    // The PR_TRANSPORT_MESSAGE_HEADERS property holds the transport headers; only the part before the first blank line is kept.
                    allheaders = (String)mapiutil.HrGetOneProp(mailitem.MAPIOBJECT, 8192030);

                    // Split with a count of 2 cuts only at the first blank line, which ends the
                    // header block. Text without a blank line is kept whole.
                    if (!String.IsNullOrEmpty(allheaders))
                    {
                        String[] split = { "\r\n\r\n" };
                        String[] strs = allheaders.Split(split, 2, StringSplitOptions.None);
                        if (strs.Length > 1)
                        {
                            headers = strs[0];
                        }
                        else
                        {
                            headers = allheaders;
                        }
                    }
                }

                if (!String.IsNullOrEmpty(headers))
                {
                    ret.header = headers;
                }

                if (!String.IsNullOrEmpty(htmlbody))
                {
                    ret.body = htmlbody;
                }

                object data = null;

                if (mailitem != null)
                {
                    // Get the entire source message
                    data = mapiutil.HrGetOneProp(mailitem.MAPIOBJECT, 1717108994);
                }

                String fullmime = null;

                if (data != null)
                {
                    // The property arrives as an object array of boxed bytes. Array.Copy unboxes
                    // each element into the byte array.
                    object[] objects = (object[])data;
                    byte[] bytes = new byte[objects.GetLength(0)];
                    Array.Copy(objects, bytes, objects.GetLength(0));
                    fullmime = SourceEncoding.GetString(bytes);
                }

                // An empty or missing full MIME falls back to a rebuild from the item through
                // Redemption. original_mime records which path produced mimedata.
                if (!String.IsNullOrEmpty(fullmime))
                {
                    log.Info("Single message - Retrieved full MIME. Length: " + fullmime.Length);
                    ret.mimedata = fullmime;
                    ret.original_mime = true;
                }
                else if (mailitem != null)
                {
                    ret.original_mime = false;
                    RebuildMIME(ref ret, tempDir, mailitem);
                }

                if (mailitem != null)
                {
                    ret.bodytype = (int)mailitem.GetInspector.EditorType;
                    log.Info("Message body type: " + mailitem.GetInspector.EditorType.ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error("Unexpected error has occurred.", ex);

                // Failures are classified by matching text in the exception message. A different
                // wording leaves both flags false, and the caller sees only empty mimedata.
                if (ex.Message.Contains("OutOfMemoryException"))
                {
                    isOutOfMemory = true;
                }

                if (ex.Message.Contains("A resource is busy or you lack sufficient access rights or permissions."))
                {
                    isNeedHotfix = true;
                }
            }
            finally
            {
                // Cleanup runs on success and on failure, so every call that creates MAPIUtils
                // also releases it.
                if (mapiutil != null)
                {
                    // Outlook will remain up in background until app closed by calling Cleanup().
                    mapiutil.Cleanup();
                }
            }

            return ret;
        }

        bool RebuildMIME(ref MESSAGE_DATA data, String tempDir, Microsoft.Office.Interop.Outlook._MailItem mailitem)
        {
            log.Info("Unable to retrieve full MIME. Rebuilding");
            // This is the same messagetemp.txt that DeleteTempFiles removes from the system temp
            // folder when it is given that folder.
            String tempfile = Path.Combine(tempDir, "messagetemp.txt");

            // Set as plain text to correct HTML content body messed.
            if (mailitem.BodyFormat == OlBodyFormat.olFormatRichText)
            {
                mailitem.BodyFormat = OlBodyFormat.olFormatPlain;
                mailitem.Save();
            }

            SafeMailItem safeitem = RedemptionLoader.new_SafeMailItem();
            safeitem.Item = mailitem;
            // The RFC 822 export must finish before the file is read back below. The Redemption
            // object is released right after use.
            safeitem.SaveAs(tempfile, RedemptionSaveAsType.olRFC822);

            if (safeitem != null && Marshal.IsComObject(safeitem))
            {
                Marshal.ReleaseComObject(safeitem);
            }

            data.mimedata = File.ReadAllText(tempfile);

            if (File.Exists(tempfile))
            {
                File.Delete(tempfile);
            }

            // The rebuilt MIME has an issue with certain emails, which causes it to load into Outlook as a top-level message without rich media, messing the body and attachments.
            // The following code checks for this unique issue where a second rebuild is need to correct the rebuild, creating an accurate form that will load in Outlook and via G-Suite correctly

            String tempmime = data.mimedata;
            // The fix works on a copy. mimedata is replaced only when the headers were rebuilt
            // successfully; otherwise the plain rebuilt text is kept.
            if (FixRebuiltMIME(data.header, ref tempmime))
            {
                data.mimedata = tempmime;
            }
            else
            {
                log.Info("Unable to fix headers. Rebuilt MIME sent.");
            }

            log.Info("MIME Rebuilt.  Length: " + tempmime.Length);

            return true;
        }

        bool FixRebuiltMIME(String headers, ref String mime)
        {
            bool ret = false;
            String delimiter = "\r\n\r\n";
            String[] split = { delimiter };

            // sprit string into 2 parts: header and body
            String[] strs = mime.Split(split, 2, StringSplitOptions.None);
            String header = strs[0];
            String body = strs[1];

            // Extract the filds
            String contenttype = string.Empty;
            String contentdescrip = string.Empty;

            log.Info("Extracting Content parts");

            // The important headers to extract and replace are Content-type and Content-description
            if (ExtractContentType(header, ref contenttype, ref contentdescrip))
            {
                log.Info("Replacing Content parts");

                // If we have previous headers from the base64 decode.
                if (!String.IsNullOrEmpty(headers))
                {
                    header = headers;
                }

                ret = ReplaceContentType(ref header, contenttype, contentdescrip);
            }
            else
            {
                return false;
            }

            // assemble the fixed header with RFC 822 mime body
            if (ret)
            {
                log.Info("Contructing new headers.");
                // this new string is our 'final' MIME message
                mime = header + delimiter + body;
            }
            else
            {
                return false;
            }

            return true;
        }

        bool ExtractContentType(String headers, ref String contenttype, ref String contentdescrip)
        {
            // look at all parts of the assemble full MIME, from the end (by headers above  this point)
            // collect headers and store them in a buffer , until we find an the start of the next header, thee beginning
            // buffer up until that point is the one we need to store.
            Regex rx = new Regex(@"^[^\00-\x20:\x7f]{1,}(?=:)", RegexOptions.Multiline);
            MatchCollection matches = rx.Matches(headers);

            // Only look at the type and description since the rest are not important for parseing and encoding
            // This will help prevent this code base from issues with other attachements types.
            for (int i = 0; i < matches.Count; i++)
            {
                // match the start of the headers
                String temphdrname = matches[i].ToString().ToLower();
                if (temphdrname.Contains("content-type"))
                {
                    // find the next match
                    if (i < matches.Count - 1)
                    {
                        // subtract and extract
                        contenttype = headers.Substring(matches[i].Index, (matches[i + 1].Index - matches[i].Index));
                    }
                    else if (i == matches.Count - 1)
                    {
                        // subtract and extract
                        contenttype = headers.Substring(matches[i].Index, headers.Length - matches[i].Index);
                    }
                }
                else if (temphdrname.Contains("content-description"))
                {
                    // find the next match
                    if (i < matches.Count - 1)
                    {
                        // subtract and extract
                        contentdescrip = headers.Substring(matches[i].Index, (matches[i + 1].Index - matches[i].Index));
                    }
                    else if (i == matches.Count - 1)
                    {
                        // subtract and extract
                        contentdescrip = headers.Substring(matches[i].Index, headers.Length - matches[i].Index);
                    }
                }
            }

            // Content-Type is required to continue. A missing Content-Description leaves contentdescrip
            // empty, and only the type is appended later.
            if (contenttype.Length == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces a string from a buffer after finding the key.
        /// </summary>
        /// <param name="headers">pointer to the full header</param>
        /// <param name="contenttype">key to find in first string</param>
        /// <param name="contentdescrip">key to find in first string</param>
        /// <returns>True if the content headers were replaced</returns>
        bool ReplaceContentType(ref String headers, String contenttype, String contentdescrip)
        {
            try
            {
                Regex rx = new Regex(@"^[^\00-\x20:\x7f]{1,}(?=:)", RegexOptions.Multiline);
                String temp = "";

                MatchCollection matches = rx.Matches(headers);
                for (int i = 0; i < matches.Count; i++)
                {
                    // match the start of the headers
                    String temphdrname = matches[i].ToString().ToLower();
                    if (temphdrname.Contains("content-type"))
                    {
                        // find the next match
                        if (i < matches.Count - 1)
                        {
                            // subtract and extract
                            temp = headers.Substring(matches[i].Index, (matches[i + 1].Index - matches[i].Index));
                        }
                        else if (i == matches.Count - 1)
                        {
                            // subtract and extract
                            temp = headers.Substring(matches[i].Index, headers.Length - matches[i].Index);
                        }
                    }
                    else if (temphdrname.Contains("content-description"))
                    {
                        // find the next match
                        if (i < matches.Count - 1)
                        {
                            // subtract and extract
                            temp = headers.Substring(matches[i].Index, (matches[i + 1].Index - matches[i].Index));
                        }
                        else if (i == matches.Count - 1)
                        {
                            // subtract and extract
                            temp = headers.Substring(matches[i].Index, headers.Length - matches[i].Index);
                        }
                    }

                    // if the string has something in it remove it from the headers
                    if (temp.Length > 0)
                    {
                        // Removing the whole field text, including its CRLF, deletes the old
                        // value. This happens before the extracted one is appended, so the header
                        // block never has two Content-Type fields.
                        headers = headers.Replace(temp, "");
                        temp = "";
                    }
                }

                // otherwise:
                char[] charsToTrim = { '\r', '\n' };
                // Trailing CR and LF are stripped so that the appended field joins with exactly
                // one CRLF. The caller then adds the blank line before the body.
                while ((headers.EndsWith("\r")) || (headers.EndsWith("\n")))
                {
                    // Clean out the CRLF from the end
                    headers = headers.TrimEnd(charsToTrim);
                    log.Info("Removing CRLF from end of headers");
                }

                // replace
                if (!String.IsNullOrEmpty(contenttype))
                {
                    if (!String.IsNullOrEmpty(contentdescrip))
                    {
                        contenttype = contenttype + "\r\n" + contentdescrip;
                    }

                    // The method returns true only when a content type was appended. Otherwise it
                    // falls through to false and the caller keeps the unfixed MIME.
                    headers = headers + "\r\n" + contenttype;
                    return true;
                }
            }
            catch (Exception ex)
            {
                log.Error("Unexpected error has occurred.", ex);

                return false;
            }

            return false;   // all else fails
        }

        /// <summary>
        /// Limit the size of attached file.
        /// </summary>
        /// <param name="limitAttachSize">Limit size</param>
        private void LimitSize(ref long limitAttachSize)
        {
            // Outlook 2007 (version 12) allows 10 MB, later versions allow 20 MB
            if (!"12".Equals(Globals.ThisAddIn.Application.Version.Substring(0, 2)))
            {
                limitAttachSize = 20971520;
                return;
            }
            limitAttachSize = 10485760;
        }

        /// <summary>
        /// Get the folder by specific folder path.
        /// </summary>
        /// <param name="folderPath">Folder Path to find</param>
        /// <returns>An instance of Outlook.Folder</returns>
        private Outlook.MAPIFolder GetFolder(string folderPath)
        {
            Outlook.MAPIFolder cur = null;
            Outlook.MAPIFolder fld = null;
            Outlook.MAPIFolder next = null;
            Outlook.Stores stores = null;

            string backSlash = "\\";

            // A leading double backslash is dropped. "\\Mailbox\Inbox\Junk" then splits into
            // "Mailbox", "Inbox" and "Junk".
            if (folderPath.StartsWith("\\\\"))
            {
                folderPath = folderPath.Remove(0, 2);
            }

            stores = Globals.ThisAddIn.Application.Session.Stores;

            // Get the root folder
            foreach (Outlook.Store store in stores)
            {
                // The root folder comes from the store whose ID matches Settings.StoreID.
                // Traversal below starts from that root, not from the folder found by display
                // name.
                if (Settings.Default.StoreID.Equals(store.StoreID))
                {
                    // Get the root Folder from the store.
                    fld = store.GetRootFolder();
                }
            }
                         
            // Break the path into individual nodes.
            string[] names = folderPath.Split(backSlash.ToCharArray());

            // Get the top folder in the path and use it to start
            // traversing the tree, navigating by display name.
            cur = Globals.ThisAddIn.Application.Session.Folders[names[0]] as Outlook.Folder;

            // Iterate through all the nodes in the path.
            if (cur != null && fld != null && names.Count() > 1)
            {
                for (int i = 1; i <= names.GetUpperBound(0); i++)
                {
                    // Each segment is looked up among the current folder's children. next ends as
                    // the last segment's folder, and that folder is returned.
                    next = fld.Folders[names[i]];
                    if (next == null)
                    {
                        return null;
                    }
                    fld = next;
                }
            }
            else
            {
                return null;
            }

            // Display the path the user entered and the
            // folder path associated with the node.
            return next;
        }

        /// <summary>
        /// Delete the spam message or move it to the selected folder.
        /// </summary>
        /// <param name="item">Data Item user wants to delete</param>
        public void DeleteMessage(MailItem item)
        {
            // Move spam messages to specific folder.
            // Declare variables.
            Outlook.MAPIFolder targetFolder = null;
            try
            {
                if ((Settings.Default.SelectedFolder != null) &&
                    !Settings.Default.SelectedFolder.Equals(String.Empty)
                    && Settings.Default.MoveToFolder)
                {
                    // Get the selected folder from Settings
                    targetFolder = GetFolder(Settings.Default.FolderPath);
                }

                // Close the message to release the file handling of SPAM item.
                item.Close(OlInspectorClose.olDiscard);

                if (Settings.Default.DeleteSpam)
                {
                    // Move the message to Delete items folder
                    log.Info(string.Format("Delete the spam message with subject '{0}'", item.Subject));
                    item.Delete();
                }
                else if (targetFolder == null)
                {
                    String strErrorMsg = Properties.Resources.W002_CannotMoveItems;
                    log.Error(strErrorMsg);
                    MessageBox.Show(strErrorMsg, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding));
                }
                else
                {
                    log.Info(string.Format("Move spam message with subject '{0}' to folder: {1}", item.Subject, targetFolder.Name));
                    item.Move(targetFolder);
                }
            }
            catch (Exception ex)
            {
                log.Error("Unexpected error has occurred.", ex);
            }
            finally
            {
                // Only the folder resolved here is released. The item belongs to the caller.
                if (targetFolder != null && Marshal.IsComObject(targetFolder))
                {
                    // Release the references
                    Marshal.ReleaseComObject(targetFolder);
                }
            }
        }

        /// <summary>
        /// Generate the unique name of the file by checking from the collected filename and adding index if needed.
        /// </summary>
        /// <param name="fileName">The given file name</param>
        /// <returns>The unique file name</returns>
        private string GenerateFileName(string fileName)
        {
            int i = 0;

            int fileNameIndex = 0;
            string strIndex = string.Empty;
            string checkFileName = string.Empty;

            // Entries in _fileNameCollection have the form "base_N", and the base is everything
            // before the last underscore. The first time a name is seen it is stored as "Hello_0".
            // Each later call with "Hello" raises the stored entry to "Hello_1", "Hello_2" and so
            // on, and returns that new value, so every file in one report gets a distinct name.
            for (; i < _fileNameCollection.Count; i++)
            {
                // Last index of '_'
                int lastUnderScoreIdx = _fileNameCollection[i].LastIndexOf("_");
                if (lastUnderScoreIdx > 0)
                {
                    // Only names that contain an underscore past position 0 reset checkFileName.
                    // An entry without one compares against the base left over from an earlier
                    // iteration. Every entry this method inserts has the "_N" suffix.
                    checkFileName = _fileNameCollection[i].Substring(0, lastUnderScoreIdx);
                }

                if (checkFileName.Equals(fileName))
                {
                    // Get the last search index
                    strIndex = _fileNameCollection[i].Substring(lastUnderScoreIdx + 1, (_fileNameCollection[i].Length - lastUnderScoreIdx - 1));

                    // File name index will be increased to next value
                    fileNameIndex = Convert.ToInt32(strIndex) + 1;

                    // Update the new name
                    _fileNameCollection[i] = fileName + "_" + fileNameIndex.ToString();
                    break;
                }
            }

            // A zero index here means no entry matched. The loop then ran to the end, so i equals
            // Count and the insert appends. A matched entry always yields at least 1, because the
            // stored index is incremented before it is used.
            if (fileNameIndex == 0) // File was not found in the collection added before
            {
                fileName += "_" + fileNameIndex;
                _fileNameCollection.Insert(i, fileName);
            }

            // After either branch, position i holds the name just produced: the newly inserted
            // entry or the updated existing one.
            return _fileNameCollection[i];
        }

        /// <summary>
        /// Check if the filename has any invalid characters to clean it.
        /// </summary>
        /// <param name="fileName">File name to clean</param>
        /// <returns>String of clean file name</returns>
        private string CheckValidNameFile(string fileName)
        {
            string validName = string.Empty;

            // Null, empty or whitespace-only subjects become "NoSubject". Otherwise, each
            // character not allowed in a file name becomes a space, and the length is unchanged.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                validName = "NoSubject";
            }
            else
            {
                char[] invalidChars = Path.GetInvalidFileNameChars();
                foreach (var strItem in invalidChars)
                {
                    fileName = fileName.Replace(strItem, ' ');
                }
                validName = fileName;
            }

            return validName;
        }

        /// <summary>
        /// Open a new email and set the To field to contact support.
        /// </summary>
        public void Contact()
        {
            try
            {
                Outlook.Application app = new Outlook.Application();
                Microsoft.Office.Interop.Outlook._MailItem mailItem =
                    app.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);

                mailItem.Subject = "OP Support Request";
                mailItem.To = "support@vendor.example";
                mailItem.Display(false);
            }
            catch (Exception ex)
            {
                log.Error("Unexpected error has occurred.", ex);
                MessageBox.Show(Properties.Resources.E001_UnexpectedError, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding),
                                 MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Open browser and set to check for newest plugin version.
        /// </summary>
        public void UpdateVersion()
        {
            string url = string.Empty;
            Version newVersion = null;
            string strURL = Settings.Default.UpdateURL;

            log.Info("XML URL: " + strURL);
            XmlTextReader textReader = null;
            try
            {
                ServicePointManager.Expect100Continue = true;
                // These ServicePointManager settings apply to the whole process, not just this
                // request, and stay in effect afterwards.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                textReader = new XmlTextReader(strURL);
                // Prohibiting DTDs makes the reader reject a document that declares one, instead
                // of processing it.
                textReader.DtdProcessing = DtdProcessing.Prohibit;

                // Read the root element
                textReader.MoveToContent();
                // Query XML file

                string elementName = "";
                if ((textReader.NodeType == XmlNodeType.Element) && (textReader.Name == "Updates"))
                {
                    while (textReader.Read())
                    {
                        // Each text node is assigned to the most recent element start. Only text
                        // under Version or URL is kept, and a later value overwrites an earlier
                        // one.
                        if (textReader.NodeType == XmlNodeType.Element)
                        {
                            elementName = textReader.Name;
                        }
                        else
                        {
                            if ((textReader.NodeType == XmlNodeType.Text) && (textReader.HasValue))
                            {
                                switch (elementName)
                                {
                                    case "Version":
                                        newVersion = new Version(textReader.Value);
                                        break;
                                    case "URL":
                                        url = textReader.Value;
                                        break;
                                }
                            }
                        }
                    }
                }

                log.Info("Download URL: " + url);

                Version curVersion = Assembly.GetExecutingAssembly().GetName().Version;

                // Build string of new vesion and log.
                String newversion = newVersion.Major + "." + newVersion.Minor + "." + newVersion.Build + "." + newVersion.Revision;
                log.Info("New version: " + newversion);

                // Check for newest version
                if (curVersion.CompareTo(newVersion) < 0)
                {
                    String updMsg = string.Format(Resources.W008_Update_Version_Confirmation,
                        newversion, Settings.Default.Branding);
                    log.Warn(updMsg);
                    var result = MessageBox.Show(updMsg, "Update Version",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    log.Info("User chose: " + result.ToString());

                    if (result == DialogResult.Yes)
                    {
                        // Open the download URL.
                        ProcessStartInfo startInfo = new ProcessStartInfo("explorer.exe", url);
                        Process.Start(startInfo);
                    }
                }
                else
                {
                    log.Info(string.Format(Resources.I008_LastestVersion, curVersion));

                    MessageBox.Show(string.Format(Resources.I008_LastestVersion, curVersion), Settings.Default.Branding,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // TLS failures are told apart by exception text. Both branches offer the same
                // support page and differ only in the message shown.
                if (ex.Message.Contains("The requested security protocol is not supported")
                    || ex.Message.Contains("Could not create SSL/TLS secure channel"))
                {
                    log.Error("Unexpected error has occurred while updating.", ex);
                    // Cannot reach the Update URL or no network connection.
                    if (MessageBox.Show(Properties.Resources.E006_Security_Update_Error, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding),
                                  MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        Process.Start("https://www.vendor.example/support/report-spam-plug-in-for-outlook/");
                    }
                }
                else
                {
                    log.Error("Unexpected error has occurred while updating.", ex);
                    // Cannot reach the Update URL or no network connection.
                    if (MessageBox.Show(Properties.Resources.E002_Unable_Check_Update, String.Format(Resources.I007_ErrorHeaderDialog, Settings.Default.Branding),
                                   MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        Process.Start("https://www.vendor.example/support/report-spam-plug-in-for-outlook/");
                    }
                }
            }
            finally
            {
                // Close the connection
                if (textReader != null)
                {
                    // The reader is closed in every case, which also closes the HTTP response
                    // stream it opened.
                    textReader.Close();
                }
            }
        }
    }
}

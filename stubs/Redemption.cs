// Stand-in for the Redemption library: MAPIUtils reads an Outlook item's MAPI properties, and
// SafeMailItem saves an item as an RFC 822 message rebuilt from its properties. It works on the
// Outlook stand-in's items and loads no DLL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public enum RedemptionSaveAsType { olRFC822 }

    public static class RedemptionLoader
    {
        // Where the 32-bit and the 64-bit Redemption DLLs are loaded from.
        public static string DllLocation32Bit { get; set; }

        public static string DllLocation64Bit { get; set; }

        public static MAPIUtils new_MAPIUtils()
        {
            return new MAPIUtils();
        }

        public static SafeMailItem new_SafeMailItem()
        {
            return new SafeMailItem();
        }
    }

    public class MAPIUtils
    {
        private const int PT_BINARY = 0x0102;

        /// <summary>
        /// One property of an item's MAPIOBJECT, or null when the item lacks it. A PT_BINARY value
        /// comes as an array of boxed bytes, as a variant array does.
        /// </summary>
        public object HrGetOneProp(object mapiObject, int propTag)
        {
            object value;
            if (!((IDictionary<int, object>)mapiObject).TryGetValue(propTag, out value))
            {
                return null;
            }
            if ((propTag & 0xFFFF) == PT_BINARY)
            {
                return ((byte[])value).Cast<object>().ToArray();
            }
            return value;
        }

        /// <summary>The stand-in holds no MAPI session, so there is nothing to release.</summary>
        public void Cleanup()
        {
        }
    }

    public class SafeMailItem
    {
        public object Item { get; set; }

        /// <summary>Writes the item as an RFC 822 message: its headers, a blank line, then its body.</summary>
        public void SaveAs(string path, RedemptionSaveAsType type)
        {
            _MailItem mail = (_MailItem)Item;
            bool html = mail.BodyFormat == OlBodyFormat.olFormatHTML;
            string mime = "Subject: " + mail.Subject + "\r\n"
                + "MIME-Version: 1.0\r\n"
                + "Content-Type: " + (html ? "text/html" : "text/plain") + "; charset=\"utf-8\"\r\n"
                + "\r\n"
                + (html ? mail.HTMLBody : mail.Body);
            File.WriteAllText(path, mime);
        }
    }
}

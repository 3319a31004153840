// Stand-in for Microsoft.Office.Interop.Outlook, Outlook's object model: an in-memory Outlook
// session with stores, folders, mail items made from RFC 822 (.eml) text, explorers, inspectors and
// an outbox that receives what is sent. Only the members that the add-in, its start and the example
// call are here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public enum OlAttachmentType { olByValue = 1 }

    public enum OlBodyFormat { olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public enum OlEditorType { olEditorText = 1, olEditorHTML = 2, olEditorRTF = 3 }

    public enum OlInspectorClose { olDiscard = 1 }

    /// <summary>
    /// The running Outlook. Every Application object, the one the host hands to the add-in and each
    /// one made with new, reaches the same running session, as Outlook's COM server hands out its one
    /// running instance. Quit ends it; the next Application then starts a new one.
    /// </summary>
    public class Application
    {
        private static Application running;

        private readonly Application outlook;
        private readonly NameSpace session;
        private readonly List<Inspector> inspectors = new List<Inspector>();
        private readonly List<MailItem> outbox = new List<MailItem>();
        private string version = "16.0.0.0";
        private object activeWindow;

        public Application()
        {
            if (running == null)
            {
                running = this;
                session = new NameSpace(this);
            }
            outlook = running;
        }

        public NameSpace Session { get { return outlook.session; } }

        public string Version { get { return outlook.version; } set { outlook.version = value; } }

        /// <summary>The inspectors that are open.</summary>
        public List<Inspector> Inspectors { get { return outlook.inspectors; } }

        /// <summary>Every message sent in this session, in the order it was sent.</summary>
        public List<MailItem> Outbox { get { return outlook.outbox; } }

        /// <summary>The explorer or inspector that was activated last.</summary>
        public object ActiveWindow()
        {
            return outlook.activeWindow;
        }

        internal void Activate(object window)
        {
            outlook.activeWindow = window;
        }

        public dynamic CreateItem(OlItemType itemType)
        {
            return new MailItem(this);
        }

        public void Quit()
        {
            if (running == outlook)
            {
                running = null;
            }
        }
    }

    public class NameSpace
    {
        internal NameSpace(Application application)
        {
            Application = application;
            Stores = new Stores();
            Folders = new Folders(null);
        }

        public Application Application { get; private set; }

        public Stores Stores { get; private set; }

        /// <summary>The root folder of each store, found by the store's display name.</summary>
        public Folders Folders { get; private set; }

        /// <summary>
        /// Adds a mailbox with Inbox, Deleted Items and Sent Items. A store that keeps no internet
        /// content, as Exchange does, gives no PR_INTERNET_CONTENT for its messages.
        /// </summary>
        public Store AddStore(string displayName, bool keepsInternetContent)
        {
            Store store = new Store(this, displayName, keepsInternetContent);
            Stores.Add(store);
            Folders.Add(store.GetRootFolder());
            return store;
        }

        /// <summary>Opens an .eml file as a MailItem or a vCard (.vcf) file as a ContactItem.</summary>
        public object OpenSharedItem(string path)
        {
            byte[] source = File.ReadAllBytes(path);
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".eml":
                    return new MailItem(Application, source);
                case ".vcf":
                    return new ContactItem(Encoding.UTF8.GetString(source));
                default:
                    throw new ArgumentException("Cannot open this kind of file: " + path);
            }
        }
    }

    public class Stores : ReadOnlyCollection<Store>
    {
        internal Stores() : base(new List<Store>())
        {
        }

        internal void Add(Store store)
        {
            Items.Add(store);
        }
    }

    public class Store
    {
        private readonly Folder root;

        internal Store(NameSpace session, string displayName, bool keepsInternetContent)
        {
            Session = session;
            DisplayName = displayName;
            KeepsInternetContent = keepsInternetContent;
            // The ID is made from the display name, so the same mailbox has the same ID in every run.
            StoreID = BitConverter.ToString(Encoding.UTF8.GetBytes(displayName)).Replace("-", string.Empty);
            root = new Folder(this, displayName, "\\\\" + displayName);
            root.Folders.Add("Inbox");
            root.Folders.Add("Deleted Items");
            root.Folders.Add("Sent Items");
        }

        public NameSpace Session { get; private set; }

        public string DisplayName { get; private set; }

        public string StoreID { get; private set; }

        internal bool KeepsInternetContent { get; private set; }

        public Folder GetRootFolder()
        {
            return root;
        }
    }

    public interface MAPIFolder
    {
        string Name { get; }

        string FolderPath { get; }

        Folders Folders { get; }
    }

    public class Folder : MAPIFolder
    {
        internal Folder(Store store, string name, string folderPath)
        {
            Store = store;
            Name = name;
            FolderPath = folderPath;
            Folders = new Folders(this);
            Items = new List<object>();
        }

        public Store Store { get; private set; }

        public string Name { get; private set; }

        public string FolderPath { get; private set; }

        public Folders Folders { get; private set; }

        public List<object> Items { get; private set; }

        /// <summary>Takes an item from the folder that held it, if any, and gives this folder, its new parent.</summary>
        internal Folder Take(object item, object parent)
        {
            (parent as Folder)?.Items.Remove(item);
            Items.Add(item);
            return this;
        }

        /// <summary>An explorer that shows this folder.</summary>
        public Explorer GetExplorer()
        {
            return new Explorer(Store.Session.Application, this);
        }
    }

    public class Folders : ReadOnlyCollection<Folder>
    {
        private readonly Folder parent;

        internal Folders(Folder parent) : base(new List<Folder>())
        {
            this.parent = parent;
        }

        /// <summary>The folder with that name, or null when there is none.</summary>
        public Folder this[string name]
        {
            get { return Items.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public Folder Add(string name)
        {
            Folder folder = new Folder(parent.Store, name, parent.FolderPath + "\\" + name);
            Items.Add(folder);
            return folder;
        }

        internal void Add(Folder folder)
        {
            Items.Add(folder);
        }
    }

    public class Explorer
    {
        private readonly Application application;

        internal Explorer(Application application, Folder folder)
        {
            this.application = application;
            CurrentFolder = folder;
            Selection = new Selection();
        }

        public MAPIFolder CurrentFolder { get; private set; }

        public Selection Selection { get; private set; }

        public void AddToSelection(object item)
        {
            Selection.Add(item);
        }

        public void Activate()
        {
            application.Activate(this);
        }
    }

    public class Selection
    {
        private readonly List<object> items = new List<object>();

        internal void Add(object item)
        {
            items.Add(item);
        }

        public int Count { get { return items.Count; } }

        /// <summary>The selected item at a 1-based index.</summary>
        public dynamic this[int index] { get { return items[index - 1]; } }
    }

    public class Inspector
    {
        private readonly Application application;

        internal Inspector(Application application, object item)
        {
            this.application = application;
            CurrentItem = item;
        }

        public dynamic CurrentItem { get; private set; }

        /// <summary>The editor follows the body format of the item shown.</summary>
        public OlEditorType EditorType
        {
            get
            {
                switch ((OlBodyFormat)CurrentItem.BodyFormat)
                {
                    case OlBodyFormat.olFormatHTML: return OlEditorType.olEditorHTML;
                    case OlBodyFormat.olFormatRichText: return OlEditorType.olEditorRTF;
                    default: return OlEditorType.olEditorText;
                }
            }
        }

        public void Activate()
        {
            application.Activate(this);
        }
    }

    public interface _MailItem
    {
        string Subject { get; set; }

        string To { get; set; }

        string Body { get; set; }

        string HTMLBody { get; set; }

        OlBodyFormat BodyFormat { get; set; }

        Inspector GetInspector { get; }

        object MAPIOBJECT { get; }

        void Save();

        void Display(bool modal);
    }

    public class MailItem : _MailItem
    {
        // MAPI property tags that the item's MAPIOBJECT holds.
        private const int PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001E;
        private const int PR_INTERNET_CONTENT = 0x66590102;

        private readonly Application application;
        private readonly byte[] source;
        private readonly string transportHeaders;

        /// <summary>A new, unsent mail item.</summary>
        internal MailItem(Application application)
        {
            this.application = application;
            Attachments = new Attachments();
            PropertyAccessor = new PropertyAccessor();
            BodyFormat = OlBodyFormat.olFormatHTML;
        }

        /// <summary>A received mail item, read from its RFC 822 source.</summary>
        internal MailItem(Application application, byte[] source) : this(application)
        {
            this.source = source;
            Size = source.Length;
            string text = Encoding.UTF8.GetString(source);
            Match blank = Regex.Match(text, "\r?\n\r?\n");
            string head = blank.Success ? text.Substring(0, blank.Index) : text;
            // Outlook keeps the header block as it came over the wire: CRLF lines and a blank line.
            transportHeaders = Regex.Replace(head, "\r?\n", "\r\n") + "\r\n\r\n";
            Subject = Mime.Header(head, "Subject");
            To = Mime.Header(head, "To");
            ReadBody(head, blank.Success ? text.Substring(blank.Index + blank.Length) : string.Empty);
            BodyFormat = HTMLBody != null ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain;
            if (Body == null && HTMLBody != null)
            {
                Body = WebUtility.HtmlDecode(Regex.Replace(HTMLBody, "<[^>]*>", string.Empty)).Trim();
            }
        }

        public string Subject { get; set; }

        public string To { get; set; }

        public string Body { get; set; }

        public string HTMLBody { get; set; }

        public OlBodyFormat BodyFormat { get; set; }

        public int Size { get; private set; }

        /// <summary>The folder that holds the item, or null.</summary>
        public object Parent { get; private set; }

        public Attachments Attachments { get; private set; }

        public PropertyAccessor PropertyAccessor { get; private set; }

        public bool DeleteAfterSubmit { get; set; }

        public Inspector GetInspector { get { return new Inspector(application, this); } }

        /// <summary>
        /// The item's MAPI properties: the transport headers of a received item, and its whole
        /// source where its store keeps internet content.
        /// </summary>
        public object MAPIOBJECT
        {
            get
            {
                Dictionary<int, object> properties = new Dictionary<int, object>();
                if (transportHeaders != null)
                {
                    properties[PR_TRANSPORT_MESSAGE_HEADERS] = transportHeaders;
                }
                Folder folder = Parent as Folder;
                if (source != null && (folder == null || folder.Store.KeepsInternetContent))
                {
                    properties[PR_INTERNET_CONTENT] = source;
                }
                return properties;
            }
        }

        /// <summary>The item lives in memory, so every change is kept as soon as it is made.</summary>
        public void Save()
        {
        }

        /// <summary>Delivers the item to the outbox and keeps a copy in Sent Items unless DeleteAfterSubmit is set.</summary>
        public void Send()
        {
            application.Outbox.Add(this);
            if (!DeleteAfterSubmit)
            {
                Move(application.Session.Stores.First().GetRootFolder().Folders["Sent Items"]);
            }
        }

        public void Display(bool modal)
        {
            Inspector inspector = new Inspector(application, this);
            application.Inspectors.Add(inspector);
            inspector.Activate();
        }

        public void Close(OlInspectorClose saveMode)
        {
            application.Inspectors.RemoveAll(i => i.CurrentItem == this);
        }

        /// <summary>Moves the item to the Deleted Items folder of its store.</summary>
        public void Delete()
        {
            Move(((Folder)Parent).Store.GetRootFolder().Folders["Deleted Items"]);
        }

        public object Move(MAPIFolder destination)
        {
            Parent = ((Folder)destination).Take(this, Parent);
            return this;
        }

        // Takes the plain and HTML text of a part, descending into multipart bodies.
        private void ReadBody(string head, string body)
        {
            string contentType = Mime.Header(head, "Content-Type") ?? "text/plain";
            Match boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) && boundary.Success)
            {
                string[] parts = body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None);
                // The text before the first boundary is the preamble, the text after the last the
                // epilogue. The line break before a boundary belongs to the boundary.
                for (int i = 1; i < parts.Length - 1; i++)
                {
                    string part = Regex.Replace(parts[i], "\r?\n\\z", string.Empty);
                    Match blank = Regex.Match(part, "\r?\n\r?\n");
                    if (blank.Success)
                    {
                        ReadBody(part.Substring(0, blank.Index), part.Substring(blank.Index + blank.Length));
                    }
                }
            }
            else if (contentType.StartsWith("text/html", StringComparison.OrdinalIgnoreCase))
            {
                HTMLBody = HTMLBody ?? Mime.Decode(head, body);
            }
            else if (contentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
            {
                Body = Body ?? Mime.Decode(head, body);
            }
        }
    }

    /// <summary>A contact, the kind of item that a mail folder's selection can hold beside messages.</summary>
    public class ContactItem
    {
        internal ContactItem(string vCard)
        {
            Match fullName = Regex.Match(vCard, "^FN[^:]*:(.*)$", RegexOptions.Multiline);
            Subject = fullName.Success ? fullName.Groups[1].Value.Trim() : string.Empty;
        }

        public string Subject { get; private set; }

        public object Parent { get; private set; }

        public object Move(MAPIFolder destination)
        {
            Parent = ((Folder)destination).Take(this, Parent);
            return this;
        }
    }

    public class Attachments : ReadOnlyCollection<Attachment>
    {
        internal Attachments() : base(new List<Attachment>())
        {
        }

        /// <summary>
        /// Attaches a copy of the file's bytes, read at once. The position places the attachment
        /// in a plain text body, so the collection keeps the order in which files were added.
        /// </summary>
        public Attachment Add(string source, OlAttachmentType type, int position, string displayName)
        {
            Attachment attachment = new Attachment(displayName, File.ReadAllBytes(source));
            Items.Add(attachment);
            return attachment;
        }
    }

    public class Attachment
    {
        internal Attachment(string displayName, byte[] data)
        {
            DisplayName = displayName;
            Data = data;
        }

        public string DisplayName { get; private set; }

        /// <summary>The attached file's bytes.</summary>
        public byte[] Data { get; private set; }
    }

    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetProperty(string schemaName, object value)
        {
            properties[schemaName] = value;
        }
    }

    // Reading of RFC 822 header fields and MIME bodies.
    internal static class Mime
    {
        /// <summary>The unfolded value of a header field, or null when the header block lacks it.</summary>
        public static string Header(string head, string name)
        {
            Match field = Regex.Match(head, "^" + name + ":[ \t]*(.*(?:\r?\n[ \t].*)*)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            return field.Success ? Regex.Replace(field.Groups[1].Value, "\r?\n[ \t]+", " ").TrimEnd() : null;
        }

        /// <summary>The text of a part, decoded by its transfer encoding and charset.</summary>
        public static string Decode(string head, string body)
        {
            string transferEncoding = (Header(head, "Content-Transfer-Encoding") ?? string.Empty).ToLowerInvariant();
            Match charset = Regex.Match(Header(head, "Content-Type") ?? string.Empty, "charset=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            Encoding encoding = charset.Success ? Encoding.GetEncoding(charset.Groups[1].Value) : Encoding.ASCII;
            if (transferEncoding == "base64")
            {
                return encoding.GetString(Convert.FromBase64String(Regex.Replace(body, "\\s", string.Empty)));
            }
            if (transferEncoding == "quoted-printable")
            {
                string joined = Regex.Replace(body, "=\r?\n", string.Empty);
                byte[] bytes = Regex.Replace(joined, "=([0-9A-Fa-f]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString())
                    .Select(c => (byte)c).ToArray();
                return encoding.GetString(bytes);
            }
            return body;
        }
    }
}

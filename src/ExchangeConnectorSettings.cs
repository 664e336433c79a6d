/*
 * Keeps the connector's settings in two XML files beside the installed dll: a Configuration
 * element of single values, and a Mailboxes element with one Mailbox child per account and one
 * child element per field. GetConfiguration and GetUserSettings load a file once and answer from
 * that loaded copy, so they do not see later writes until they load it again. The mailbox writers
 * load the file fresh on every call, change the loaded tree and save the whole file back, while
 * WriteConfiguration builds the file from scratch. A mailbox is addressed either by its position
 * in the file, which is the index shared by the read arrays, or by user name and server through
 * Store.Matches.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ExchangeConnectorSettings
{
    /// <summary>
    /// Where the connector keeps its settings: XML files in the folder of this dll, where the
    /// connector is installed. No mailbox file means no mailboxes.
    /// </summary>
    static class Store
    {
        /// <summary>
        /// Assembly.Location gives the dll's full path, so both files resolve beside the dll
        /// whatever the process's working directory is.
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(typeof(Store).Assembly.Location);
        public static readonly string ConfigurationFile = Path.Combine(Folder, "Configuration.xml");
        public static readonly string MailboxFile = Path.Combine(Folder, "Mailboxes.xml");

        /// <summary>The fields of a mailbox, in the order AppendUserSettings takes them.</summary>
        public static readonly string[] MailboxFields = { "recipient", "mailbox_name", "password", "serverName", "serverPort",
            "ssl", "IgnoreInvalidCertificate", "AuthenticationMode", "enable", "leaveMsgOnPOP3Server", "daysToLeaveOnServer",
            "ConnectTimeOut", "AutoDetectRecipient", "CustomHeadersList", "RoutingRecipient", "RoutingRules", "ImapMode", "ImapFolder" };

        /// <summary>
        /// Without a file, an empty root is returned and nothing is written; the writers save that
        /// root, so the first stored mailbox, or even a delete, creates the file.
        /// </summary>
        public static XElement ReadMailboxes()
        {
            if (File.Exists(MailboxFile))
                return XElement.Load(MailboxFile);
            return new XElement("Mailboxes");
        }

        /// <summary>A mailbox matches when the user name is equal and the server name equal ignoring case.</summary>
        public static bool Matches(XElement mailbox, string mailbox_name, string serverName)
        {
            // The explicit string conversion gives null for a missing element, so two mailboxes
            // that both lack a field compare equal on it.
            return (string)mailbox.Element("mailbox_name") == mailbox_name
                && String.Equals((string)mailbox.Element("serverName"), serverName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Pairs values with MailboxFields by position, so callers must pass values in exactly that
        /// order; a shorter array throws IndexOutOfRangeException and extra values are ignored.
        /// Each value becomes element text, so numbers are written in decimal and bools as true or
        /// false, which Boolean.Parse reads back.
        /// </summary>
        public static XElement Mailbox(params object[] values)
        {
            return new XElement("Mailbox", MailboxFields.Select((field, i) => new XElement(field, values[i])));
        }
    }

    /// <summary>
    /// Loads Configuration.xml once in the constructor, which throws if the file is missing; every
    /// property reads that copy.
    /// </summary>
    public class GetConfiguration
    {
        private readonly XElement configuration;

        public GetConfiguration()
        {
            configuration = XElement.Load(Store.ConfigurationFile);
        }

        public string GetexchangeServer { get { return (string)configuration.Element("exchangeServer"); } }
        public string GetsmtpPort { get { return (string)configuration.Element("smtpPort"); } }
        /// <summary>
        /// The int and bool conversions throw when the element is missing or its text is not a
        /// valid xs:int or xs:boolean, while the string properties give null for a missing element.
        /// </summary>
        public int GetmaxConnections { get { return (int)configuration.Element("maxConnections"); } }
        public int Getinterval { get { return (int)configuration.Element("interval"); } }
        public bool GetsmtpSsl { get { return (bool)configuration.Element("smtpSsl"); } }
        public bool GetSMTPDeleteUnableMessage { get { return (bool)configuration.Element("SMTPDeleteUnableMessage"); } }
        public bool GetSendServiceMail { get { return (bool)configuration.Element("SendServiceMail"); } }
        public string GetServiceMailTO { get { return (string)configuration.Element("ServiceMailTO"); } }
        public bool GetEnableEventLog { get { return (bool)configuration.Element("EnableEventLog"); } }
    }

    public class SetConfiguration
    {
        /// <summary>Writes the whole configuration at once. The first value is not stored.</summary>
        public void WriteConfiguration(int reserved, int maxConnections, int interval, string exchangeServer, string smtpPort,
                                       bool smtpSsl, bool SMTPDeleteUnableMessage, bool SendServiceMail, string ServiceMailTO, bool EnableEventLog)
        {
            // The file is replaced by just these nine elements, so anything else it held is lost;
            // the element names must stay those that GetConfiguration reads.
            new XElement("Configuration",
                new XElement("exchangeServer", exchangeServer),
                new XElement("smtpPort", smtpPort),
                new XElement("maxConnections", maxConnections),
                new XElement("interval", interval),
                new XElement("smtpSsl", smtpSsl),
                new XElement("SMTPDeleteUnableMessage", SMTPDeleteUnableMessage),
                new XElement("SendServiceMail", SendServiceMail),
                new XElement("ServiceMailTO", ServiceMailTO),
                new XElement("EnableEventLog", EnableEventLog)).Save(Store.ConfigurationFile);
        }
    }

    /// <summary>
    /// Reads the stored mailboxes into one array per field, indexed like the mailboxes.
    /// </summary>
    public class GetUserSettings
    {
        /// <summary>
        /// Empty until ReadUserSettings runs, so before then every array getter gives an empty
        /// array and GetHowManyUsers gives -1.
        /// </summary>
        private XElement[] mailboxes = new XElement[0];

        /// <summary>The plain store keeps passwords as given, so the key is not used.</summary>
        public GetUserSettings(string key)
        {
        }

        public void ReadUserSettings()
        {
            // Takes every child of the root in file order; each one's position is the index shared
            // by all the arrays below, so index 0 is the first Mailbox in the file.
            mailboxes = Store.ReadMailboxes().Elements().ToArray();
        }

        /// <summary>The index of the last mailbox, -1 when there is none.</summary>
        public int GetHowManyUsers { get { return mailboxes.Length - 1; } }

        /// <summary>
        /// Builds a new array on each call by converting one field of every mailbox. A missing
        /// element reaches convert as null and an empty one as an empty string; the Parse
        /// converters throw on both, while the string fields pass them through.
        /// </summary>
        private T[] Field<T>(string name, Func<string, T> convert)
        {
            return mailboxes.Select(mailbox => convert((string)mailbox.Element(name))).ToArray();
        }

        public string[] Getrecipient { get { return Field("recipient", s => s); } }
        public string[] Getmailbox_name { get { return Field("mailbox_name", s => s); } }
        public string[] Getpassword { get { return Field("password", s => s); } }
        public string[] GetserverName { get { return Field("serverName", s => s); } }
        public string[] GetserverPort { get { return Field("serverPort", s => s); } }
        public bool[] Getssl { get { return Field("ssl", Boolean.Parse); } }
        public bool[] GetIgnoreInvalidCertificate { get { return Field("IgnoreInvalidCertificate", Boolean.Parse); } }
        public byte[] GetAuthenticationMode { get { return Field("AuthenticationMode", Byte.Parse); } }
        public bool[] Getenable { get { return Field("enable", Boolean.Parse); } }
        public bool[] GetleaveMsgOnPOP3Server { get { return Field("leaveMsgOnPOP3Server", Boolean.Parse); } }
        public int[] GetdaysToLeaveOnServer { get { return Field("daysToLeaveOnServer", Int32.Parse); } }
        public int[] GetConnectTimeOut { get { return Field("ConnectTimeOut", Int32.Parse); } }
        public byte[] GetAutoDetectRecipient { get { return Field("AutoDetectRecipient", Byte.Parse); } }
        public string[] GetCustomHeadersList { get { return Field("CustomHeadersList", s => s); } }
        public string[] GetRoutingRecipient { get { return Field("RoutingRecipient", s => s); } }
        public string[] GetRoutingRules { get { return Field("RoutingRules", s => s); } }
        public bool[] GetImapMode { get { return Field("ImapMode", Boolean.Parse); } }
        public string[] GetImapFolder { get { return Field("ImapFolder", s => s); } }

        /// <summary>The labels that Get-P3XMailbox prints, in the order of its value list.</summary>
        public string[] GetConfigurationVoice()
        {
            // These fifteen labels follow the display order, not MailboxFields, and include
            // Protocol and Scope, which are not stored under those names.
            return new string[] { "User Name", "POP3 Server", "Password", "Port", "Protocol", "A.D. Recipient", "Enable",
                "Authentication Mode", "Recipient Management", "Connection Time Out", "Days on the Server", "Custom Header",
                "IMAP Folder", "Scope", "Leave Message on Server" };
        }
    }

    public class SetUserSettings
    {
        /// <summary>Stores a new mailbox; false when that user name and server are stored already.</summary>
        public bool AppendUserSettings(string recipient, string user_name, string password, string serverName, int serverPort,
                                       bool ssl, bool IgnoreInvalidCertificate, byte AuthenticationMode, bool enable,
                                       bool leaveMsgOnPOP3Server, int daysToLeaveOnServer, int ConnectTimeOut, byte AutoDetectRecipient,
                                       string CustomHeadersList, string RoutingRecipient, string RoutingRules, bool ImapMode, string ImapFolder)
        {
            // Loaded anew on each call, so the duplicate check also sees mailboxes stored after
            // any earlier read. Because Matches is used, alice on POP.example.com collides with
            // alice on pop.example.com, but Alice does not.
            XElement store = Store.ReadMailboxes();
            if (store.Elements().Any(mailbox => Store.Matches(mailbox, user_name, serverName)))
                return false;

            // Added after the last child, so the new mailbox takes the highest index on the next
            // read.
            store.Add(Store.Mailbox(recipient, user_name, password, serverName, serverPort, ssl, IgnoreInvalidCertificate,
                                    AuthenticationMode, enable, leaveMsgOnPOP3Server, daysToLeaveOnServer, ConnectTimeOut,
                                    AutoDetectRecipient, CustomHeadersList, RoutingRecipient, RoutingRules, ImapMode, ImapFolder));
            store.Save(Store.MailboxFile);
            return true;
        }

        /// <summary>
        /// Rewrites the mailbox stored as mailbox_name and serverName; false when the new user name
        /// and server belong to another mailbox.
        /// </summary>
        public bool UpdateUserSettings(string mailbox_name, string serverName, string recipient, string user_name, string password,
                                       string newServerName, int serverPort, bool ssl, bool IgnoreInvalidCertificate,
                                       byte AuthenticationMode, bool enable, bool leaveMsgOnPOP3Server, int daysToLeaveOnServer,
                                       int ConnectTimeOut, byte AutoDetectRecipient, string CustomHeadersList, string RoutingRecipient,
                                       string RoutingRules, bool ImapMode, string ImapFolder)
        {
            XElement store = Store.ReadMailboxes();
            // current is excluded from the duplicate check below, so keeping the same user name
            // and server is allowed. If two children match, only the first is found.
            XElement current = store.Elements().FirstOrDefault(mailbox => Store.Matches(mailbox, mailbox_name, serverName));
            if (store.Elements().Any(mailbox => mailbox != current && Store.Matches(mailbox, user_name, newServerName)))
                return false;

            // ReplaceWith puts the new element at the old one's position, so the mailbox keeps its
            // index. Every field is rewritten, so callers must pass the current values for any
            // they do not mean to change.
            current.ReplaceWith(Store.Mailbox(recipient, user_name, password, newServerName, serverPort, ssl, IgnoreInvalidCertificate,
                                              AuthenticationMode, enable, leaveMsgOnPOP3Server, daysToLeaveOnServer, ConnectTimeOut,
                                              AutoDetectRecipient, CustomHeadersList, RoutingRecipient, RoutingRules, ImapMode, ImapFolder));
            store.Save(Store.MailboxFile);
            return true;
        }

        /// <summary>Removes the mailbox stored as mailbox_name and serverName; gives the number removed.</summary>
        public int DeleteUserSettings(string mailbox_name, string serverName)
        {
            XElement store = Store.ReadMailboxes();
            // The matches are copied to an array before removing, because removing a node while
            // Elements() is still being enumerated ends that enumeration early. Each later mailbox
            // moves down one index for every removed one before it.
            XElement[] found = store.Elements().Where(mailbox => Store.Matches(mailbox, mailbox_name, serverName)).ToArray();
            foreach (XElement mailbox in found)
                mailbox.Remove();
            // Saved even when nothing matched, which creates an empty Mailboxes file if none
            // existed.
            store.Save(Store.MailboxFile);
            return found.Length;
        }
    }
}

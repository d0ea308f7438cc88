/*
 * Plain data classes that XmlSerializer writes out as the dump's XML. Public fields become
 * elements and null fields are left out, so "not dumped" means leaving a field null. ContentFile
 * turns its value into element text and its size into an attribute. Mailboxes, attachments and
 * spam settings are not copied into the XML: each points to an archive in the dump folder through
 * a Content that holds Cid entries. Enum values and their wrappers come from psadumpschema.Types.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using psadumpschema.Types;

namespace psadumpschema
{
    #region Content
    /// <summary>
    /// An archive in the dump folder (path, files), or a reference to innerPath inside it.
    /// </summary>
    public class Cid
    {
        /// <summary>
        /// path is relative to the dump folder, and each ContentFile value names an archive file in
        /// that folder. The tests open DumpDir/path/value to read it.
        /// </summary>
        public CidTypeEntity type;
        public string path;
        public string innerPath;
        public ContentFile[] ContentFile;

        /// <summary>
        /// A new cid of the given type on the same folder and files, pointing at innerPath.
        /// </summary>
        public Cid GetRefCid(CidType cidType, string innerPath)
        {
            // Array.Clone copies only the array, so the new cid shares its ContentFile objects
            // with this one. ContentFile must be set, because the Clone call is made on it
            // directly.
            return new Cid
            {
                type = new CidTypeEntity(cidType),
                path = path,
                innerPath = innerPath,
                ContentFile = (ContentFile[])ContentFile.Clone()
            };
        }
    }

    public class Content
    {
        /// <summary>
        /// The tests expect at most one cid per file of a given type. A file already held by a cid
        /// of that type is updated in place, not added again.
        /// </summary>
        public Cid[] cid;
    }

    public class ContentFile
    {
        /// <summary>
        /// Value holds the archive file name, and size holds that file's length in bytes. The tests
        /// compare size with FileInfo.Length.
        /// </summary>
        [XmlText]
        public string Value;
        [XmlAttribute]
        public long size;
    }
    #endregion

    #region Domain and mail
    public class Site
    {
        /// <summary>
        /// The id is kept as text. Program fills it from any column type through ToString.
        /// </summary>
        public string id;
        public string name;
    }

    public class Mailsystem
    {
        public Content content;
    }

    public class MailUser
    {
        public string id;
        public string name;
        public string description;
        /// <summary>
        /// Numbers are kept as strings exactly as read. For example, the quota "1000" and the
        /// button length "100" in the tests.
        /// </summary>
        public string mailboxQuota;
        public string maxButtonLength;
        /// <summary>
        /// These stay null when a mode leaves them out. In conflict mode the tests expect
        /// lockScreen and limitsAndPermissions to be null.
        /// </summary>
        public CBoolean lockScreen;
        public CBoolean mailGroupEnabled;
        public MailUserProperties properties;
        public MailUserPreferences preferences;
        public MailUserLimitsAndPermissions limitsAndPermissions;

        public MailUser() { }

        public MailUser(string id, string name, string description)
        {
            this.id = id;
            this.name = name;
            this.description = description;
        }
    }

    public class MailUserProperties
    {
        public Password password;
    }

    public class MailUserPreferences
    {
        public MailBox mailbox;
        public MailRedirect redirect;
        /// <summary>
        /// alias comes from mail_aliases and mailGroupMember from mail_redir. The test expects them
        /// in that order when they are joined.
        /// </summary>
        public string[] alias;
        public string[] mailGroupMember;
        public MailAutoresponders autoresponders;
        public Virusfilter virusfilter;
        public Spamassassin spamassassin;
    }

    public class MailBox
    {
        public CBoolean enabled;
        public Content content;
    }

    /// <summary>
    /// Value is the redirect address. The tests expect the whole object to be null when the user
    /// has no redirect.
    /// </summary>
    public class MailRedirect : TypeEntity<string>
    {
        public CBoolean enabled;

        public MailRedirect() { }
        public MailRedirect(string address) : base(address) { }
    }

    public class MailAutoresponders
    {
        public CBoolean enabled;
        public MailAutoresponder[] autoresponder;
        public MailAutoresponderAttach[] attach;
        public Content content;
    }

    public class MailAutoresponder
    {
        public string name;
        public OnOffStatusTypeEntity status;
        public string contentType;
        public string subject;
        public MailAutoresponderText text;
        public string replyto;
        public string require;
        public string redirect;
        public MailAutoresponderAttach[] attach;
        /// <summary>
        /// A List rather than an array; XmlSerializer writes both as repeated elements.
        /// </summary>
        public List<MailAutoresponderLimit> autoresponderLimit;
    }

    public class MailAutoresponderText : TypeEntity<string>
    {
        public MailAutoresponderText() { }
        public MailAutoresponderText(string text) : base(text) { }
    }

    public class MailAutoresponderAttach
    {
        public string file;
    }

    public class MailAutoresponderLimit : TypeEntity<string>
    {
        public MailAutoresponderLimitNameEntity name;

        public MailAutoresponderLimit() { }
        public MailAutoresponderLimit(string value) : base(value) { }
    }

    public class MailUserLimitsAndPermissions
    {
        public MailuserPermission[] permissions;
    }

    public class MailuserPermission
    {
        public MailuserPermissionNameEntity name;
        public CBoolean value;
    }

    public class Virusfilter
    {
        public VirusfilterStateEntity state;
    }

    public class Spamassassin
    {
        public OnOffStatusTypeEntity status;
        public CBoolean serverConf;
        public SpamassassinActionTypeEntity action;
        /// <summary>
        /// hits and the texts stay strings as stored, for example "5" and "*SPAM*".
        /// </summary>
        public string hits;
        public string subjText;
        public string alertText;
        public string maxMail;
        public string maxSpamThreads;
        public List<string> trustedLanguage;
        public List<string> trustedLocale;
        public List<string> trustedNetwork;
        public List<string> blacklistMember;
        public List<string> whitelistMember;
        public Content content;
    }
    #endregion

    #region Templates
    public class Template
    {
        public string id;
        public string name;
        /// <summary>
        /// A bare enum rather than a wrapper. It is set by the constructor from the kind of
        /// template being dumped: Domain, Client or Reseller.
        /// </summary>
        public TemplateType type;
        public CBoolean shared;
        /// <summary>
        /// These three are filled from the template's own items (tmpl_pool_id, logrotation_id,
        /// shared_template). In conflict mode those items are skipped, so the fields stay null.
        /// </summary>
        public IpPool ip_pool;
        public LogRotation logrotation;
        public List<TemplateItem> templateItem;

        public Template() { }

        public Template(string id, TemplateType type)
        {
            this.id = id;
            this.type = type;
        }
    }

    public class TemplateItem : TypeEntity<string>
    {
        /// <summary>
        /// name says which setting this is, and Value holds its text, for example OVERUSE_POLICY
        /// with "notify".
        /// </summary>
        public TemplateItemNameEntity name;

        public TemplateItem() { }
        public TemplateItem(string value) : base(value) { }
    }

    public class IpPool
    {
        public Ip[] ip;
    }

    public class Ip
    {
        public CIpAddress ipAddress;
        public IpTypeEntity ipType;
    }

    public class LogRotation
    {
        public CBoolean enabled;
        public CBoolean compress;
        public CEmail email;
        public string maxNumberOfLogfiles;
        public LogrotationPeriod logrotationPeriod;
        public string logrotationMaxsize;
    }

    public class LogrotationPeriod
    {
        public LogrotationPeriodTypeEntity period;
    }
    #endregion
}

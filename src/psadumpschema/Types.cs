/*
 * Enums for the fixed values in the dump schema, plus small classes that hold one such value in
 * their Value field. Subclasses add sibling fields such as name, type or enabled next to the
 * value. Each class has a public parameterless constructor, which XmlSerializer needs in order to
 * create it. The value-taking constructors are for the dumpers' own use. CBoolean also turns
 * database text into a bool, either strictly or with a fallback.
 */
using System;
using System.Net;

namespace psadumpschema.Types
{
    /// <summary>
    /// XmlSerializer writes enum member names as they are, so renaming a member (for example
    /// Shared_mailbox_content) changes the XML output.
    /// </summary>
    public enum CidType { MAILBOXCONTENT, MAILBOX, Shared_mailbox_content, Spamassassin_content }
    public enum PasswordType { Plain, Encrypted }
    public enum OnOffStatusType { On, Off }
    public enum SpamassassinActionType { Delete, Mark }
    public enum LogrotationPeriodType { Daily, Weekly, Monthly }
    public enum TemplateType { Domain, Client, Reseller }
    /// <summary>
    /// The tests map lower-case database element names onto these. For example,
    /// mysql_default_storage_engine becomes MYSQL_DEFAULT_STORAGE_ENGINE, and the pair
    /// overuse_block and overuse_notify becomes OVERUSE_POLICY.
    /// </summary>
    public enum TemplateItemName { MYSQL_DEFAULT_STORAGE_ENGINE, MYSQL_STRICT_MODE, CACHE_QUOTAS, OVERUSE_POLICY, FPM_MAX_REQUESTS, FPM_PROCESS_IDLE_TIMEOUT }
    /// <summary>
    /// In the tests, antivir_incoming and antivir_outgoing both true give Yes, and antivir_outgoing
    /// alone gives Outgoing.
    /// </summary>
    public enum VirusfilterStateType { No, Incoming, Outgoing, Yes }
    public enum MailAutoresponderLimitName { AutoresponderNumber, Immunity }
    /// <summary>
    /// The tests map both "manage_spamfilter" and "manage-virusfilter" to these names. The mn_param
    /// multiply_login gives System_Multiple_Login.
    /// </summary>
    public enum MailuserPermissionName { System_Multiple_Login, Manage_spamfilter, Manage_virusfilter }

    /// <summary>
    /// A schema value of type T.
    /// </summary>
    public class TypeEntity<T>
    {
        /// <summary>
        /// A field rather than a property, so CBoolean can hand it to bool.TryParse as an out
        /// argument.
        /// </summary>
        public T Value;

        /// <summary>
        /// Leaves Value at default(T), for example false for CBoolean or null for strings, until
        /// XmlSerializer or the caller sets it.
        /// </summary>
        public TypeEntity() { }

        public TypeEntity(T value)
        {
            Value = value;
        }
    }

    public class CidTypeEntity : TypeEntity<CidType>
    {
        public CidTypeEntity() { }
        public CidTypeEntity(CidType value) : base(value) { }
    }

    public class PasswordTypeEntity : TypeEntity<PasswordType>
    {
        public PasswordTypeEntity() { }
        public PasswordTypeEntity(PasswordType value) : base(value) { }
    }

    public class OnOffStatusTypeEntity : TypeEntity<OnOffStatusType>
    {
        public OnOffStatusTypeEntity() { }
        public OnOffStatusTypeEntity(OnOffStatusType value) : base(value) { }
    }

    public class SpamassassinActionTypeEntity : TypeEntity<SpamassassinActionType>
    {
        public SpamassassinActionTypeEntity() { }
        public SpamassassinActionTypeEntity(SpamassassinActionType value) : base(value) { }
    }

    public class LogrotationPeriodTypeEntity : TypeEntity<LogrotationPeriodType>
    {
        public LogrotationPeriodTypeEntity() { }
        public LogrotationPeriodTypeEntity(LogrotationPeriodType value) : base(value) { }

        /// <summary>
        /// ignoreCase lets stored text such as "weekly" match Weekly. Enum.Parse throws on names it
        /// does not know and on null, and it accepts a number even when no member has that value.
        /// </summary>
        public static LogrotationPeriodTypeEntity Parse(string value, bool ignoreCase)
        {
            return new LogrotationPeriodTypeEntity((LogrotationPeriodType)Enum.Parse(typeof(LogrotationPeriodType), value, ignoreCase));
        }
    }

    public class TemplateItemNameEntity : TypeEntity<TemplateItemName>
    {
        public TemplateItemNameEntity() { }
        public TemplateItemNameEntity(TemplateItemName value) : base(value) { }
    }

    public class VirusfilterStateEntity : TypeEntity<VirusfilterStateType>
    {
        public VirusfilterStateEntity() { }
        public VirusfilterStateEntity(VirusfilterStateType value) : base(value) { }
    }

    public class MailAutoresponderLimitNameEntity : TypeEntity<MailAutoresponderLimitName>
    {
        public MailAutoresponderLimitNameEntity() { }
        public MailAutoresponderLimitNameEntity(MailAutoresponderLimitName value) : base(value) { }
    }

    public class MailuserPermissionNameEntity : TypeEntity<MailuserPermissionName>
    {
        public MailuserPermissionNameEntity() { }
        public MailuserPermissionNameEntity(MailuserPermissionName value) : base(value) { }
    }

    /// <summary>
    /// An IP type as the panel stores it ("shared", "exclusive").
    /// </summary>
    public class IpTypeEntity : TypeEntity<string>
    {
        public IpTypeEntity() { }
        public IpTypeEntity(string value) : base(value) { }
    }

    public class CEmail : TypeEntity<string>
    {
        public CEmail() { }
        public CEmail(string value) : base(value) { }
    }

    public class CIpAddress : TypeEntity<string>
    {
        public CIpAddress() { }
        /// <summary>
        /// Stored as IPAddress.ToString text, for example 192.0.2.10.
        /// </summary>
        public CIpAddress(IPAddress address) : base(address.ToString()) { }
    }

    public class CBoolean : TypeEntity<bool>
    {
        public CBoolean() { }
        public CBoolean(bool value) : base(value) { }

        /// <summary>
        /// Throws on text that is not "true" or "false" (any case).
        /// </summary>
        public CBoolean(string value) : base(bool.Parse(value)) { }

        /// <summary>
        /// Text that is not "true" or "false" (any case), null included, gives the fallback.
        /// </summary>
        public CBoolean(string value, bool fallback)
        {
            // On failure TryParse has already written false into Value, so this assignment is what
            // makes the fallback stick. For example, "yes" with fallback false gives false, as the
            // log rotation test expects for compress.
            if (!bool.TryParse(value, out Value))
                Value = fallback;
        }
    }

    public class Password : TypeEntity<string>
    {
        /// <summary>
        /// Plain or Encrypted. The account password dumper always gives Plain in the tests, even
        /// when the account is missing.
        /// </summary>
        public PasswordTypeEntity type;

        public Password() { }
        public Password(string value) : base(value) { }
    }
}

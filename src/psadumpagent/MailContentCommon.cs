using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using psa.idna;

namespace psadumpagent
{
    /// <summary>
    /// The mail names whose mailboxes go to the mail backup utility, and the accounts list it reads.
    /// </summary>
    public abstract class MailContentCommon
    {
        protected DumpEnv m_env;
        protected List<MailName> m_mailNames = new List<MailName>();

        protected MailContentCommon(string logDir, DumpEnv env)
        {
            LogDir = logDir;
            m_env = env;
        }

        public string LogDir { get; private set; }

        protected abstract void WriteDomainElementAttributes(string domainName, XmlWriter writer);

        /// <summary>
        /// &lt;accounts&gt; with one &lt;domain&gt; per domain, holding a &lt;mailname name password&gt;
        /// per mail name, in the order they were added.
        /// </summary>
        public string GetAccountsStr()
        {
            StringBuilder result = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(result))
            {
                writer.WriteStartElement("accounts");
                foreach (IGrouping<string, MailName> domain in m_mailNames.GroupBy(mn => mn.DomainName))
                {
                    writer.WriteStartElement("domain");
                    WriteDomainElementAttributes(domain.Key, writer);
                    foreach (MailName mn in domain)
                    {
                        writer.WriteStartElement("mailname");
                        writer.WriteAttributeString("name", mn.UserName);
                        writer.WriteAttributeString("password", mn.Password);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return result.ToString();
        }

        /// <summary>
        /// The domain's own (Unicode) name for its stored ASCII name.
        /// </summary>
        public string GetRealDomainName(string domainName)
        {
            return Idn.ToUnicode(domainName);
        }

        public virtual void Clean()
        {
            m_mailNames.Clear();
        }
    }

    /// <summary>
    /// A mail name of a domain; two are equal when domain and user match, ignoring case.
    /// </summary>
    public class MailName
    {
        public MailName(string domainName, string userName, string password)
        {
            DomainName = domainName;
            UserName = userName;
            Password = password;
        }

        public string DomainName { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public override bool Equals(object obj)
        {
            MailName other = obj as MailName;
            return other != null && string.Equals(DomainName, other.DomainName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(UserName, other.UserName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return ToString().ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return UserName + "@" + DomainName;
        }
    }
}

/*
 * Hands out the LogRotationDumper, PasswordDumper and SpamassassinDumper, each built on the agent
 * passed to the constructor. The tests reach them through the agent's DumpersFactory property, so
 * every caller of one agent shares the same three instances.
 */
using psa9dumpagent.Dumpers;

namespace psa9dumpagent
{
    /// <summary>
    /// The dumpers that others share, each made once, when first asked for.
    /// </summary>
    public class DumpersFactory
    {
        readonly Psa9DumpAgent m_dumpAgent;
        LogRotationDumper m_logRotationDumper;
        PasswordDumper m_passwordDumper;
        SpamassassinDumper m_spamassassinDumper;

        public DumpersFactory(Psa9DumpAgent dumpAgent)
        {
            m_dumpAgent = dumpAgent;
        }

        public LogRotationDumper LogRotationDumper
        {
            // The ?? assignment builds the dumper on the first get and returns that same object on
            // every later get, for all three properties alike.
            get { return m_logRotationDumper ?? (m_logRotationDumper = new LogRotationDumper(m_dumpAgent)); }
        }

        public PasswordDumper PasswordDumper
        {
            get { return m_passwordDumper ?? (m_passwordDumper = new PasswordDumper(m_dumpAgent)); }
        }

        public SpamassassinDumper SpamassassinDumper
        {
            get { return m_spamassassinDumper ?? (m_spamassassinDumper = new SpamassassinDumper(m_dumpAgent)); }
        }
    }
}

using System.IO;
using psadumpagent;
using psadumpschema;

namespace psa9dumpagent
{
    /// <summary>
    /// The dump agent of the version-9 panel.
    /// </summary>
    public class Psa9DumpAgent : PsaDumpagent
    {
        public Psa9DumpAgent(DumpEnv dumpEnv, string connectionString)
            : base(dumpEnv, connectionString)
        {
            DumpersFactory = new DumpersFactory(this);
        }

        public DumpersFactory DumpersFactory { get; private set; }

        /// <summary>
        /// Set between BeginMailNamesDump and EndMailNamesDump; MailDumper adds each mailbox to it.
        /// </summary>
        public MailContentSaver MailContentSaver { get; private set; }

        public ContentBuilder CreateContentBuilder()
        {
            return new ContentBuilder(this);
        }

        /// <summary>
        /// Starts collecting the mail names of the domain whose mailboxes are saved at the end.
        /// </summary>
        public void BeginMailNamesDump(Mailsystem mailSystem, Site domain)
        {
            MailContentSaver = new MailContentSaver(Path.GetTempPath(), DumpEnv, CreateContentBuilder(), mailSystem, domain);
        }

        /// <summary>
        /// Saves the mailboxes collected since BeginMailNamesDump into one archive and waits for it.
        /// </summary>
        public void EndMailNamesDump()
        {
            MailContentSaver saver = MailContentSaver;
            MailContentSaver = null;
            saver.Run();
            saver.WaitFor();
            saver.Clean();
        }
    }
}

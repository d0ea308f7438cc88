// Stand-in for the panel's mail server: autoresponder attachments are the files of
// attachments/DOMAIN/MAILNAME in the folder that PSA_SERVER_DIR names (see README).
using System.IO;
using PsaFactory;

namespace psadumpagent
{
    public class MailProvider
    {
        public static MailProvider getProvider()
        {
            return new MailProvider();
        }

        /// <summary>
        /// Full paths of the mail name's attachment files, none when it has no folder.
        /// </summary>
        public string[] listAttachment(string domainName, string mailName)
        {
            string dir = Psafactory.ServerPath("attachments", domainName, mailName);
            return Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
        }
    }
}

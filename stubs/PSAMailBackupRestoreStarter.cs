// Stand-in for the panel's mail backup utility: it zips the mailbox folder mailnames/DOMAIN/MAILNAME
// of the folder that PSA_SERVER_DIR names, for each mail name of the accounts list (see README).
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Xml;
using PsaFactory;

namespace psadumpagent
{
    public static class PSAMailBackupRestoreStarter
    {
        public delegate void ErrorEventHandler(Exception ex);

        /// <summary>
        /// Raised for a mailbox that cannot be read; the others are still saved.
        /// </summary>
        public static event ErrorEventHandler OnReadingStreamError;

        static Task s_task;
        static string s_name;

        /// <summary>
        /// Starts zipping each mailbox of the accounts list into archive, under "user@domain/".
        /// </summary>
        public static void StartMailContentBackup(string name, string accounts, string logDir, string archive)
        {
            s_name = name;
            s_task = Task.Run(() => backup(accounts, archive));
        }

        public static void WaitForTerminate(TaskProgressProxy progress)
        {
            s_task.Wait();
            progress.Report(s_name + " finished");
        }

        static void backup(string accounts, string archive)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(accounts);
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                foreach (XmlElement domain in doc.SelectNodes("/accounts/domain"))
                {
                    string domainName = domain.GetAttribute("Storedname");
                    foreach (XmlElement mailName in domain.SelectNodes("mailname"))
                    {
                        string user = mailName.GetAttribute("name");
                        string dir = Psafactory.ServerPath("mailnames", domainName, user);
                        if (!Directory.Exists(dir))
                        {
                            ErrorEventHandler handler = OnReadingStreamError;
                            if (handler != null)
                                handler(new DirectoryNotFoundException("Cannot read mailbox " + dir));
                            continue;
                        }
                        string prefix = user + "@" + domainName + "/";
                        foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                            zip.CreateEntryFromFile(file, prefix + Path.GetRelativePath(dir, file).Replace('\\', '/'));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Passes the utility's progress to the dump's log.
    /// </summary>
    public class TaskProgressProxy
    {
        readonly DumpEnv m_env;

        public TaskProgressProxy(DumpEnv env)
        {
            m_env = env;
        }

        public void Report(string message)
        {
            m_env.addDebug(message);
        }
    }
}

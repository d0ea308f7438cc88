using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using psadumpschema;
using psadumpschema.Types;

namespace psadumpagent
{
    /// <summary>
    /// Parameters the backup program hands to the agent.
    /// </summary>
    public class DumpParams
    {
        /// <summary>
        /// Content stays on the source server; only stubs pointing at it are dumped.
        /// </summary>
        public bool m_deferredContentMode;
        public bool ForConflicts;
    }

    /// <summary>
    /// The dump's environment: the log that the host hands in, its parameters and the dump folder
    /// where content archives are stored.
    /// </summary>
    public class DumpEnv
    {
        readonly TextWriter m_log;
        readonly object m_logLock = new object();

        public DumpParams Params = new DumpParams();
        public bool ConfigurationOnly;

        public DumpEnv(TextWriter log, string dumpDir)
        {
            m_log = log;
            DumpDir = dumpDir;
        }

        public string DumpDir { get; private set; }

        #region Log
        void write(string level, string message, string details)
        {
            lock (m_logLock)
            {
                m_log.WriteLine(details == null ? "[{0}] {1}" : "[{0}] {1}: {2}", level, message, details);
                m_log.Flush();
            }
        }

        public void addDebug(string message) { write("debug", message, null); }
        public void addDebug(string message, string details) { write("debug", message, details); }
        public void addWarning(string message) { write("warning", message, null); }
        public void addWarning(string message, string details) { write("warning", message, details); }
        public void addError(string message) { write("error", message, null); }
        public void onError(string message) { write("error", message, null); }
        public void onError(string message, Exception exc) { write("error", message, exc.Message); }
        public void ignoreException(Exception exc) { write("debug", "Ignored exception", exc.ToString()); }
        #endregion

        #region Repository
        /// <summary>
        /// Zips a file, or a folder (only its top-level entries named in include, when given), into
        /// the dump folder at domDir/contentFile. Returns null when there was nothing to archive.
        /// </summary>
        public Cid AddToRepository(CidType cidType, string path, string domDir, string contentFile, string[] include)
        {
            string archive = Path.Combine(DumpDir, domDir, contentFile);
            Directory.CreateDirectory(Path.GetDirectoryName(archive));
            File.Delete(archive);
            int entries = 0;
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                if (File.Exists(path))
                {
                    zip.CreateEntryFromFile(path, Path.GetFileName(path));
                    entries++;
                }
                else if (Directory.Exists(path))
                {
                    foreach (string entry in Directory.EnumerateFileSystemEntries(path))
                    {
                        if (include != null && !include.Contains(Path.GetFileName(entry)))
                            continue;
                        string[] files = File.Exists(entry) ? new[] { entry } : Directory.GetFiles(entry, "*", SearchOption.AllDirectories);
                        foreach (string file in files)
                        {
                            zip.CreateEntryFromFile(file, Path.GetRelativePath(path, file).Replace('\\', '/'));
                            entries++;
                        }
                    }
                }
            }
            if (entries == 0)
            {
                File.Delete(archive);
                return null;
            }
            return CreateCid(cidType, domDir, contentFile);
        }

        /// <summary>
        /// The cid of a file already stored in the dump folder at domDir/contentFile.
        /// </summary>
        public Cid CreateCid(CidType cidType, string domDir, string contentFile)
        {
            Cid cid = new Cid();
            cid.type = new CidTypeEntity(cidType);
            cid.path = domDir;
            cid.ContentFile = new[] { new ContentFile { Value = contentFile, size = new FileInfo(Path.Combine(DumpDir, domDir, contentFile)).Length } };
            return cid;
        }
        #endregion
    }
}

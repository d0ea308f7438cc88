// Stand-in for the panel's server: it answers from the folder that the setting PSA_SERVER_DIR
// names, which stands for the server's disk (see README).
using System;
using System.IO;

namespace PsaFactory
{
    public static class Psafactory
    {
        public static readonly Psa psa = new Psa();

        /// <summary>
        /// The path of parts under the stand-in folder; throws when the setting is missing.
        /// </summary>
        public static string ServerPath(params string[] parts)
        {
            string root = Environment.GetEnvironmentVariable("PSA_SERVER_DIR");
            if (string.IsNullOrEmpty(root))
                throw new InvalidOperationException("PSA_SERVER_DIR is not set");
            return Path.Combine(root, Path.Combine(parts));
        }
    }

    public class Psa
    {
        /// <summary>
        /// True when the stand-in folder holds "spamassassin".
        /// </summary>
        public bool IsSpamAssassinInstalled
        {
            get
            {
                string path = Psafactory.ServerPath("spamassassin");
                return File.Exists(path) || Directory.Exists(path);
            }
        }
    }
}

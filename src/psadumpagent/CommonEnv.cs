using System.IO;

namespace psadumpagent
{
    public static class CommonEnv
    {
        /// <summary>
        /// A new path in the temporary folder; nothing is created there.
        /// </summary>
        public static string GetTempFileName()
        {
            return Path.Combine(Path.GetTempPath(), "psa9dumpagent-" + Path.GetRandomFileName());
        }

        /// <summary>
        /// A new path in the temporary folder; the caller creates the folder.
        /// </summary>
        public static string GetTempDirName()
        {
            return GetTempFileName();
        }
    }
}

namespace psadumpagent
{
    /// <summary>
    /// The agent that the backup program loads: its environment, the dump's file names and the
    /// panel's database.
    /// </summary>
    public class PsaDumpagent
    {
        public PsaDumpagent(DumpEnv dumpEnv, string connectionString)
        {
            DumpEnv = dumpEnv;
            FsCreator = new FsCreator();
            Db = new PSASQL(connectionString);
        }

        public DumpEnv DumpEnv { get; private set; }
        public FsCreator FsCreator { get; private set; }
        public PSASQL Db { get; private set; }
    }
}

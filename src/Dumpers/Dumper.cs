using psadumpagent;

namespace psa9dumpagent.Dumpers
{
    /// <summary>
    /// Base of the dumpers: the agent, its environment and database, and a content builder.
    /// </summary>
    public abstract class Dumper
    {
        protected ContentBuilder m_contentBuilder;

        protected Dumper(Psa9DumpAgent dumpAgent)
        {
            DumpAgent = dumpAgent;
            m_contentBuilder = dumpAgent.CreateContentBuilder();
        }

        public Psa9DumpAgent DumpAgent { get; private set; }

        public DumpEnv DumpEnv
        {
            get { return DumpAgent.DumpEnv; }
        }

        public PSASQL Db
        {
            get { return DumpAgent.Db; }
        }
    }
}

/*
 * Gives each test an agent bound to its own throwaway MySQL database and temp folders, and removes
 * them afterwards. The constructor creates the database from the schema script, points
 * PSA_SERVER_DIR at a temp folder, then builds the agent. Insert and ServerFile seed rows and
 * files. Dispose drops the database and deletes both folders. Parallel test runs are turned off
 * for the assembly because the environment variable is shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using MySqlConnector;
using psa9dumpagent;
using psadumpagent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace psa9dumpagent.Tests
{
    /// <summary>
    /// An agent on a new database made from stubs/psa.sql (on the server that PSA_DB names, else
    /// the one stubs/psa-db.sh starts), with a log, a dump folder and a stand-in server folder.
    /// </summary>
    public sealed class TestAgent : IDisposable
    {
        /// <summary>
        /// Goes four levels up from the test output folder to the repository root so that stubs
        /// paths resolve.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        readonly MySqlConnectionStringBuilder m_db;
        readonly StringWriter m_log = new StringWriter();

        public readonly string DumpDir = Directory.CreateTempSubdirectory("dump").FullName;
        public readonly string ServerDir = Directory.CreateTempSubdirectory("server").FullName;
        public readonly Psa9DumpAgent Agent;

        public TestAgent()
        {
            m_db = new MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("PSA_DB") ?? "Server=127.0.0.1;Port=3307;User ID=root");
            // A GUID-named database keeps each test's data apart and lets Dispose drop it without
            // touching other tests.
            m_db.Database = "psa_test_" + Guid.NewGuid().ToString("N");
            Execute("CREATE DATABASE " + m_db.Database + "; USE " + m_db.Database + ";" + File.ReadAllText(Path.Combine(Root, "stubs/psa.sql")));
            Environment.SetEnvironmentVariable("PSA_SERVER_DIR", ServerDir);
            Agent = new Psa9DumpAgent(new DumpEnv(m_log, DumpDir), m_db.ConnectionString);
        }

        public string Log
        {
            get { return m_log.ToString(); }
        }

        /// <summary>
        /// Stores a row: Insert("mail", "id", 1, "mail_name", "info").
        /// </summary>
        public void Insert(string table, params object[] columnsAndValues)
        {
            var columns = Enumerable.Range(0, columnsAndValues.Length / 2).Select(i => columnsAndValues[2 * i]);
            // For Insert("mail", "id", 1, "mail_name", "info"), the even slots give the columns id
            // and mail_name, so the SQL reads INSERT INTO ... (`id`, `mail_name`) VALUES (@p0,
            // @p1).
            Execute(string.Format("INSERT INTO `{0}`.`{1}` (`{2}`) VALUES (@p{3})", m_db.Database, table, string.Join("`, `", columns),
                string.Join(", @p", Enumerable.Range(0, columnsAndValues.Length / 2))), columnsAndValues);
        }

        /// <summary>
        /// Makes a file under the stand-in server folder.
        /// </summary>
        public string ServerFile(string path, string text)
        {
            string file = Path.Combine(ServerDir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        void Execute(string sql, object[] columnsAndValues = null)
        {
            // Connects without a default database, because the constructor calls this before the
            // test database exists.
            MySqlConnectionStringBuilder server = new MySqlConnectionStringBuilder(m_db.ConnectionString) { Database = "" };
            using (MySqlConnection connection = new MySqlConnection(server.ConnectionString))
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                // The odd slots hold the values, and i / 2 maps slot 1 to @p0 and slot 3 to @p1,
                // matching the placeholders that Insert builds.
                for (int i = 1; columnsAndValues != null && i < columnsAndValues.Length; i += 2)
                    command.Parameters.AddWithValue("@p" + i / 2, columnsAndValues[i]);
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            Execute("DROP DATABASE " + m_db.Database);
            Environment.SetEnvironmentVariable("PSA_SERVER_DIR", null);
            Directory.Delete(DumpDir, true);
            Directory.Delete(ServerDir, true);
        }
    }
}

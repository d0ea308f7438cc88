/*
 * Runs SQL against the panel's MySQL database and returns every row as strings. query fills each
 * "?" with an escaped argument, opens its own connection for the call, reads all rows into memory
 * and closes the connection before returning, so the returned PSASQLRecordSet holds no connection.
 * The record set is a cursor over those rows: next must be called before the first read, and
 * columns are read by index or by case-insensitive name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MySqlConnector;

namespace psadumpagent
{
    /// <summary>
    /// The panel's database, read with MySqlConnector.
    /// </summary>
    public class PSASQL
    {
        readonly string m_connectionString;

        public PSASQL(string connectionString)
        {
            m_connectionString = connectionString;
        }

        /// <summary>
        /// Replaces each "?" of sql, in order, by the escaped value of the next argument, adding no
        /// quotes, and reads every row at once.
        /// </summary>
        public PSASQLRecordSet query(string sql, params object[] args)
        {
            StringBuilder text = new StringBuilder();
            // Counts the placeholders used so far; more "?" than arguments throws
            // IndexOutOfRangeException, and extra arguments are ignored.
            int arg = 0;
            foreach (char c in sql)
            {
                if (c == '?')
                {
                    object value = args[arg++];
                    // The value is escaped but not quoted, so a text placeholder must sit inside
                    // quotes in sql; a null argument becomes a bare NULL.
                    text.Append(value == null ? "NULL" : MySqlHelper.EscapeString(Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
                else
                    text.Append(c);
            }

            using (MySqlConnection connection = new MySqlConnection(m_connectionString))
            {
                connection.Open();
                using (MySqlCommand command = new MySqlCommand(text.ToString(), connection))
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    Dictionary<string, int> columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    // Filled from last to first so that, with duplicate names, the first column
                    // wins: for id, name, id, i=2 maps id to 2, then i=0 maps it to 0.
                    for (int i = reader.FieldCount - 1; i >= 0; i--)
                        columns[reader.GetName(i)] = i;
                    List<string[]> rows = new List<string[]>();
                    while (reader.Read())
                    {
                        string[] row = new string[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                        rows.Add(row);
                    }
                    return new PSASQLRecordSet(columns, rows);
                }
            }
        }
    }

    /// <summary>
    /// The rows of a query, read whole; a null column value reads as null.
    /// </summary>
    public class PSASQLRecordSet : IDisposable
    {
        readonly Dictionary<string, int> m_columns;
        readonly List<string[]> m_rows;
        /// <summary>
        /// -1 stands before the first row, so the indexers throw until next has returned true.
        /// </summary>
        int m_current = -1;

        public PSASQLRecordSet(Dictionary<string, int> columns, List<string[]> rows)
        {
            m_columns = columns;
            m_rows = rows;
        }

        /// <summary>
        /// Moves to the next row; false past the last.
        /// </summary>
        public bool next()
        {
            return ++m_current < m_rows.Count;
        }

        public string this[int index]
        {
            get { return m_rows[m_current][index]; }
        }

        public string this[string name]
        {
            get { return getItemByName(name); }
        }

        public string getItemByName(string name)
        {
            // A name absent from the query's columns throws KeyNotFoundException.
            return m_rows[m_current][m_columns[name]];
        }

        /// <summary>
        /// Nothing to release: the rows are in memory and the connection closed when query
        /// returned.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

/*
 * Reads one log rotation settings row by id and maps it onto a LogRotation schema object, or
 * returns null when the id is empty or no row matches.
 */
using System;
using psadumpagent;
using psadumpschema;
using psadumpschema.Types;

namespace psa9dumpagent.Dumpers
{
    public class LogRotationDumper:Dumper
    {
        public LogRotationDumper(Psa9DumpAgent dumpAgent) : base(dumpAgent)
        {
        }

        public psadumpschema.LogRotation getLogRotation(string logRotationId)
        {
            if (string.IsNullOrEmpty(logRotationId))
                return null;

            using (PSASQLRecordSet rs = Db.query("SELECT * FROM log_rotation WHERE id = ?", logRotationId))
            {
                if (!rs.next())
                    return null;

                LogRotation result = new LogRotation();
                result.compress = new CBoolean(rs["compress_enable"], false);
                if (!String.IsNullOrEmpty(rs["email"]))
                    result.email = new CEmail(rs["email"]);
                result.enabled = new CBoolean(rs["turned_on"], false);
                result.maxNumberOfLogfiles = rs["max_number_of_logfiles"];
                // An empty or missing count column is dumped as "0" rather than left empty.
                if (string.IsNullOrEmpty(result.maxNumberOfLogfiles))
                    result.maxNumberOfLogfiles = "0";

                // The period column is read in two ways. When period_type equals "by_time",
                // ignoring case, it is parsed as a rotation period. For any other type, including
                // an empty one, the raw value is kept as the max size.
                if ( string.Compare(rs["period_type"], "by_time", true) == 0)
                {
                    result.logrotationPeriod = new LogrotationPeriod();
                    result.logrotationPeriod.period = LogrotationPeriodTypeEntity.Parse(rs["period"], true);
                }
                else
                {
                    result.logrotationMaxsize = rs["period"];
                }
                return result;
            }
        }
    }
}

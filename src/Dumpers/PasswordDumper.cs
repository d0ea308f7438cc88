/*
 * Loads all account passwords once, when the object is built, and serves them by account id. Each
 * lookup returns a plain-type Password, which stays empty and logs an error when the id is empty
 * or not found.
 */
using System.Collections.Generic;
using System.Linq;
using psadumpagent;
using psadumpschema.Types;

namespace psa9dumpagent.Dumpers
{
    public class PasswordDumper : Dumper
    {
        /// <summary>
        /// Contains passwords from account table
        /// </summary>
        private Dictionary<string, string> m_passwordsCache;
       
        public PasswordDumper(Psa9DumpAgent dumpAgent)
            :base(dumpAgent)
        {
            loadPasswordsCache();
        }

        /// <summary>
        /// Reads the whole `accounts` table in one query so later lookups need no database access.
        /// Dictionary.Add throws if an id repeats.
        /// </summary>
        private void loadPasswordsCache()
        {
            m_passwordsCache = new Dictionary<string, string>();

            using (PSASQLRecordSet rs = Db.query("select `id`, `password` from accounts"))
            {
                while (rs.next())
                    m_passwordsCache.Add(rs["id"], rs["password"]);
            }
        }

        /// <summary>
        /// Never returns null and never throws for an unknown id, so callers always get a usable
        /// plain password object.
        /// </summary>
        public virtual Password CreateAccountPassword(string accountId)
        {
            Password pass = new Password(string.Empty);
            pass.type = new PasswordTypeEntity(PasswordType.Plain);

            if (string.IsNullOrEmpty(accountId))
            {
                DumpEnv.addError("Empty account id!. Return empty password");
                return pass;
            }
            if (m_passwordsCache.ContainsKey(accountId))
                pass.Value = m_passwordsCache[accountId];
            else
                DumpEnv.addError(string.Format("Could not find password for account id '{0}'. Return empty password", accountId));

            return pass;
        }
    }
}

/*
 * Maps skin ids to names from the Skins table, read once when the dumper is constructed; later
 * lookups never query the database again.
 */
using System.Collections.Generic;
using psadumpagent;
using System.Xml.Serialization;
using psadumpschema;

namespace psa9dumpagent.Dumpers
{
    public class SkinDumper : Dumper
    {
        
        // id, name
        protected Dictionary<string, string> m_skinsCache;
        

        public SkinDumper(Psa9DumpAgent dumpAgent) : base(dumpAgent)
        {
            loadSkinsCache();
        }

        /// <summary>
        /// Unknown ids are reported through onError and yield null, so callers must handle a
        /// missing name.
        /// </summary>
        public string GetSkinById(string skinId)
        {
            string res = null;
            if (m_skinsCache.ContainsKey(skinId))
            {
                res = m_skinsCache[skinId];
            }
            else
                DumpEnv.onError(string.Format("Could not find skin with id '{0}'", skinId));
            return res;
        }
        
        

        private void loadSkinsCache()
        {
            m_skinsCache = new Dictionary<string, string>();
            using (PSASQLRecordSet rs = Db.query("SELECT `id`, `name` FROM Skins"))
            {
                while (rs.next())
                {
                    // A repeated id keeps the last row's name.
                    m_skinsCache[rs["id"]] = rs["name"];
                }
            }            
        }
    }
}

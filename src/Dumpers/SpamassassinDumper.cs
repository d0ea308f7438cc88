/*
 * Reads one mail address's SpamAssassin settings, lists and parameters from the `sa_conf`,
 * `sa_param` and `sa_list` tables and returns them as one Spamassassin object. The domain part of
 * the address is converted to ASCII (IDNA) first. Null is returned when SpamAssassin is not
 * installed or when reading fails, in which case a warning is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using psadumpschema;
using PsaFactory;
using psa.idna;

namespace psa9dumpagent.Dumpers
{
    public class SpamassassinDumper : Dumper
    {
        public SpamassassinDumper(Psa9DumpAgent dumpAgent)
            :base(dumpAgent)
        {

        }

        /// <summary>
        /// A null name throws, but an empty name or one without '@' leaves the lookup key empty.
        /// With more than one '@', only the first two parts are joined back.
        /// </summary>
        public Spamassassin GetSpamassassinSettings(string mailName)
        {
            if(mailName == null)
                throw new ArgumentNullException("mailName");

            string email = string.Empty;
            if (!string.IsNullOrEmpty(mailName))
            {
                string[] data = mailName.Split('@');
                if (data.Length > 1)
                    email = data[0] + "@" + Idn.ToAscii(data[1]);
            }
            try
            {
                // A missing SpamAssassin returns null before any query, so callers must accept a
                // null result.
                if (!Psafactory.psa.IsSpamAssassinInstalled)
                    return null;

                Spamassassin spa = new Spamassassin();

                using (psadumpagent.PSASQLRecordSet rs = Db.query("select * from `sa_conf` where `mailname`='?'", email))
                {
                    // Only the first configuration row is used. With no row, the object keeps only
                    // the black and white lists filled below.
                    if (rs.next())
                    {
                        // Only "delete", in any case, makes the action Delete; every other value,
                        // including an empty one, makes it Mark.
                        if (string.Compare(rs.getItemByName("spam_action"), "delete", true) == 0)
                            spa.action = new psadumpschema.Types.SpamassassinActionTypeEntity(psadumpschema.Types.SpamassassinActionType.Delete);
                        else
                            spa.action = new psadumpschema.Types.SpamassassinActionTypeEntity(psadumpschema.Types.SpamassassinActionType.Mark);

                        spa.hits = rs.getItemByName("hits_required");
                        spa.subjText = rs.getItemByName("rw_subject_tag");
                        string permissionRunMode = rs.getItemByName("flt_enabled");

                        // Maps the run mode: "user" gives status On with server settings off;
                        // "serv" gives Off with server settings on; "both" gives On with server
                        // settings on. Any other value, including an empty one, falls back to Off
                        // with server settings on.
                        if (string.Compare(permissionRunMode, "user", true) == 0)
                        {
                            spa.status = new psadumpschema.Types.OnOffStatusTypeEntity(psadumpschema.Types.OnOffStatusType.On);
                            spa.serverConf = new psadumpschema.Types.CBoolean(false);
                        }
                        else if (string.Compare(permissionRunMode, "serv", true) == 0)
                        {
                            spa.status = new psadumpschema.Types.OnOffStatusTypeEntity(psadumpschema.Types.OnOffStatusType.Off);
                            spa.serverConf = new psadumpschema.Types.CBoolean(true);
                        }
                        else if (string.Compare(permissionRunMode, "both", true) == 0)
                        {
                            spa.status = new psadumpschema.Types.OnOffStatusTypeEntity(psadumpschema.Types.OnOffStatusType.On);
                            spa.serverConf = new psadumpschema.Types.CBoolean(true);
                        }
                        else
                        {
                            spa.status = new psadumpschema.Types.OnOffStatusTypeEntity(psadumpschema.Types.OnOffStatusType.Off);
                            spa.serverConf = new psadumpschema.Types.CBoolean(true);
                        }

                        using (psadumpagent.PSASQLRecordSet subRs = Db.query("select * from `sa_param` where `conf_id` = ?", rs.getItemByName("id")))
                        {
                            List<string> locales = new List<string>();
                            List<string> languages = new List<string>();
                            List<string> networks = new List<string>();
                            // Sorts each parameter row by name, ignoring case. Single-valued names
                            // keep the last row read, list names collect every row, and unknown
                            // names are ignored.
                            while (subRs.next())
                            {
                                string name = subRs["name"];
                                string value = subRs["value"];
                                if (string.Compare(name, "report_text", true) == 0)
                                    spa.alertText = value;
                                else if (string.Compare(name, "max_mail", true) == 0)
                                    spa.maxMail = value;
                                else if (string.Compare(name, "max_spam_threads", true) == 0)
                                    spa.maxSpamThreads = value;
                                else if (string.Compare(name, "ok_language", true) == 0)
                                    languages.Add(value);
                                else if (string.Compare(name, "ok_locale", true) == 0)
                                    locales.Add(value);
                                else if (string.Compare(name, "trusted_network", true) == 0)
                                    networks.Add(value);
                            }
                            spa.trustedLanguage = languages;
                            spa.trustedLocale = locales;
                            spa.trustedNetwork = networks;
                        }
                    }
                }

                // The lists are read even when no configuration row exists.
                List<string> whitelist = new List<string>();
                List<string> blacklist = new List<string>();
                using (psadumpagent.PSASQLRecordSet rs = Db.query("select * from `sa_list` where `mailname` = '?'", email))
                {
                    while (rs.next())
                    {
                        // Only "black", in any case, counts as a blacklist entry; every other
                        // color, including an empty one, goes to the whitelist.
                        if (string.Compare(rs["color"], "black", true) == 0)
                            blacklist.Add(rs["pattern"]);
                        else
                            whitelist.Add(rs["pattern"]);
                    }
                }
                spa.blacklistMember = blacklist;
                spa.whitelistMember = whitelist;

                return spa;
            }catch(Exception exc)
            {
                // Any failure is logged with the name given by the caller and turned into a null
                // result instead of an exception.
                DumpEnv.addWarning(string.Format("Cannot dump spamassassin settings for mail '{0}'", mailName), exc.Message);
            }
            return null;
        }
    }
}

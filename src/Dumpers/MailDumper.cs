/*
 * Builds the mail-user records of one domain for a dump, reading each row of the `mail` table and
 * its parameter, alias, autoresponder, redirect and group tables. DumpMailUsers drives the work:
 * for each user it calls dumpMailUser, which fills properties and preferences through the
 * protected, mostly overridable helpers. While users are dumped, dumpMailNameAutoResponderAttaches
 * records each user's attachment file paths in a shared dictionary. After the loop, those files
 * are copied into a temporary tree, added as shared mailbox content, and each user's
 * autoresponders object gets a reference to its own folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using psadumpagent;
using psadumpschema;
using psadumpschema.exceptions;
using psadumpschema.Types;
using psa.idna;
using CID = psadumpschema.Types.CidType;
using System.IO;

namespace psa9dumpagent.Dumpers
{
    public class MailDumper : Dumper
    {
        /// <summary>
        /// Maps a mail user object to the full paths of its autoresponder attachment files. It is
        /// filled during dumpMailUser and read by dumpAutorespondersContent, so the user loop must
        /// finish before the content step runs. A user appears only if its listing named at least
        /// one non-empty file.
        /// </summary>
        private Dictionary<MailUser, string[]> m_autorespondersAttachments = new Dictionary<MailUser, string[]>();

        /// <summary>
        /// Keys of the `mn_param` rows that are read for each user; an absent key leaves the
        /// matching setting unset.
        /// </summary>
        const string PARAM_MAX_BUTTON_LEN = "max_button_length";
        const string PARAM_DISABLE_LOCK_SCREEN = "disable_lock_screen";
        const string PARAM_MULTIPLY_LOGIN = "multiply_login";
        const string PARAM_ANTIVIR_INCOMING = "antivir_incoming";
        const string PARAM_ANTIVIR_OUTGOING = "antivir_outgoing";

        /// <summary>
        /// Domain whose mail users are dumped; its id filters the SQL queries and its name builds
        /// addresses and log messages.
        /// </summary>
        protected readonly Site m_domain;

        public MailDumper(Psa9DumpAgent dumpAgent, Site domain)
            : base(dumpAgent)
        {
            m_domain = domain;
        }

        /// <summary>
        /// Returns one MailUser per `mail` row of the domain. A row that throws is logged as a
        /// warning and as debug output, then skipped, so the list can be shorter than the table. An
        /// empty table gives an empty list.
        /// </summary>
        public List<MailUser> DumpMailUsers(Mailsystem mailsys, Cid saContentCid)
        {
            List<MailUser> users = new List<MailUser>();
            using (PSASQLRecordSet rs = Db.query("select * from `mail` where `dom_id` = ?", m_domain.id))
            {
                while (rs.next())
                {
                    try
                    {
                        // Collects the user's `param`/`val` rows; a repeated param name keeps the
                        // last value read.
                        Dictionary<string, string> mailParams = new Dictionary<string, string>();
                        using (PSASQLRecordSet paramRs = Db.query("SELECT `param`, `val` FROM `mn_param` WHERE mn_id = ?", rs.getItemByName("id")))
                        {
                            while (paramRs.next())
                                mailParams[paramRs[0]] = paramRs[1];
                        }
                        users.Add(dumpMailUser(mailsys, saContentCid, rs, mailParams));
                    }
                    catch (Exception exc)
                    {
                        DumpEnv.addWarning(string.Format("Cannot dump mail user '{0}'@{1}", rs["mail_name"], m_domain.name), exc.Message);
                        DumpEnv.addDebug(string.Format("Cannot dump mail user '{0}'@{1}", rs["mail_name"], m_domain.name), exc.ToString());
                    }
                }
            }

            // Runs only after every user has been processed, because it reads the attachment map
            // that the user loop fills.
            if (!DumpEnv.ConfigurationOnly)
                dumpAutorespondersContent(mailsys);

            return users;
        }

        /// <summary>
        /// Copies every recorded attachment into a temporary folder per mail name, registers the
        /// whole tree as shared mailbox content under "attaches", then links each user's
        /// autoresponders object to the sub-reference named after that user. Any failure is
        /// reported as one error, and the temporary tree is deleted in every case.
        /// </summary>
        private void dumpAutorespondersContent(Mailsystem mailSystem)
        {
            // With no recorded attachments, no temporary folder is created and no content is
            // added.
            if (m_autorespondersAttachments.Count == 0)
            {
                DumpEnv.addDebug("There is no autoresponders content. Skipping dump of autoresponders content.");
                return;
            }

            string tempRoot = CommonEnv.GetTempDirName();
            Directory.CreateDirectory(tempRoot);
            try
            {
                foreach (KeyValuePair<MailUser, string[]> items in m_autorespondersAttachments)
                {
                    string mailUserName = items.Key.name;
                    // The folder name is the mail name, the same key passed to GetRefCid below, so
                    // each user's reference points at the files copied for that user.
                    string path = Path.Combine(tempRoot, mailUserName); 

                    Directory.CreateDirectory(path);

                    foreach(string attach in items.Value)
                    {
                        DumpEnv.addDebug(string.Format("Processing attachment file {0} for mailname {1}", attach, mailUserName));
                        // Only the file name is kept, so each copy lands directly in the user's
                        // folder whatever the source path was.
                        File.Copy(attach, Path.Combine(path, Path.GetFileName(attach)));
                    }
                }

                m_contentBuilder.AddDirectoryToContent(mailSystem, CID.Shared_mailbox_content, 
                    tempRoot, m_domain, "attaches");
                // The content Cid must be read after AddDirectoryToContent has added the
                // directory, since the per-user references below are derived from it.
                Cid sharedMailboxCid = m_contentBuilder.GetCidByType(mailSystem, CID.Shared_mailbox_content);

                foreach (KeyValuePair<MailUser, string[]> items in m_autorespondersAttachments)
                {
                    string mailUserName = items.Key.name;
                    m_contentBuilder.AddCidToObjectContent(items.Key.preferences.autoresponders, sharedMailboxCid.GetRefCid(CID.Shared_mailbox_content, mailUserName));
                }

            }
            catch (Exception exc)
            {
                DumpEnv.onError("Cannot dump autoresponder attachments", exc);
            }
            finally
            {
                // A failed cleanup is ignored, so it cannot hide the result of the dump or an
                // error reported above.
                try
                {
                    Directory.Delete(tempRoot, true);
                }
                catch (Exception exc)
                {
                    DumpEnv.ignoreException(exc);
                }
            }
        }
        
        /// <summary>
        /// Builds one MailUser from a `mail` row and its parameter map. Spam, virus filter, GUI and
        /// permission settings are skipped when the dump is for conflicts. Redirect, mailbox,
        /// aliases, group, mailbox content and autoresponders are always handled. The order
        /// matters: the password must exist before mailbox content is queued, and preferences must
        /// exist before any helper writes into them.
        /// </summary>
        protected virtual MailUser dumpMailUser(Mailsystem mailsys, Cid saContentCid, PSASQLRecordSet rs, Dictionary<string, string> mailParams)
        {
            string mailId = rs.getItemByName("id");
            string mailName = rs.getItemByName("mail_name");
            string accountId = rs.getItemByName("account_id");
            string permId = rs.getItemByName("perm_id");

            DumpEnv.addDebug(string.Format("Dump mail user '{0}'@'{1}", mailName, m_domain.name));
            
            MailUser mailUser = new MailUser(mailId, mailName, null);

            mailUser.properties = new MailUserProperties();
            // The password comes from PasswordDumper's cache; a missing account yields an empty
            // plain password rather than an exception.
            mailUser.properties.password = DumpAgent.DumpersFactory.PasswordDumper.CreateAccountPassword(accountId);

            string mbox_quota = rs.getItemByName("mbox_quota");
            if (!string.IsNullOrEmpty(mbox_quota))
                mailUser.mailboxQuota = mbox_quota;

            DumpEnv.addDebug("Dump mail user preferences");
            mailUser.preferences = new MailUserPreferences();

            // Full address used as the SpamAssassin key and as the name of its content reference.
            string email = string.Format("{0}@{1}", mailName, m_domain.name);

            if (!DumpEnv.Params.ForConflicts)
            {
                dumpMailUserGuiSettings(mailUser, mailParams);

                dumpMailUserPermissions(permId, mailUser, mailParams);

                // Combines the two antivirus flags. Trace: incoming "true" with outgoing "true"
                // gives Yes; incoming "true" with outgoing "false" gives Incoming; incoming absent
                // or not "true" with outgoing "true" gives Outgoing; both not "true" gives No.
                // With neither key present, no virusfilter element is written.
                VirusfilterStateType? virusfilterState = null;
                
                // Only the exact lowercase string "true" counts as enabled here; any other value
                // counts as off.
                if(mailParams.ContainsKey(PARAM_ANTIVIR_INCOMING))
                    virusfilterState = "true" == mailParams[PARAM_ANTIVIR_INCOMING] ? VirusfilterStateType.Incoming : VirusfilterStateType.No;

                if (mailParams.ContainsKey(PARAM_ANTIVIR_OUTGOING))
                {
                    if ("true" == mailParams[PARAM_ANTIVIR_OUTGOING])
                        virusfilterState = (virusfilterState.HasValue && virusfilterState.Value == VirusfilterStateType.Incoming) ? VirusfilterStateType.Yes : VirusfilterStateType.Outgoing;
                    else
                        virusfilterState = (virusfilterState.HasValue && virusfilterState.Value == VirusfilterStateType.Incoming) ? VirusfilterStateType.Incoming : VirusfilterStateType.No;
                }

                if (virusfilterState.HasValue)
                {
                    mailUser.preferences.virusfilter = new Virusfilter();
                    mailUser.preferences.virusfilter.state = new VirusfilterStateEntity(virusfilterState.Value);
                }

                DumpEnv.addDebug("Dump mail user spam settings");
                mailUser.preferences.spamassassin = DumpAgent.DumpersFactory.SpamassassinDumper.GetSpamassassinSettings(email);
                // Links the user's SpamAssassin settings to that user's entry in the shared
                // SpamAssassin content, keyed by the full address.
                if (saContentCid != null)
                {
                    DumpAgent.CreateContentBuilder().AddCidToObjectContent(mailUser.preferences.spamassassin,
                        saContentCid.GetRefCid(CID.Spamassassin_content, email));
                }
            }

            dumpMailRedirect(rs, mailUser);

            string postbox = rs.getItemByName("postbox");
            // The mailbox element is written whenever the column has a value. Its enabled flag
            // then decides below whether mailbox content is queued.
            if (!string.IsNullOrEmpty(postbox))
            {
                mailUser.preferences.mailbox = new MailBox();
                mailUser.preferences.mailbox.enabled = new CBoolean(postbox, true);
            }

            List<string> aliases = new List<string>();
            using (PSASQLRecordSet aliasesRs = Db.query("SELECT `alias` FROM `mail_aliases` WHERE `mn_id` = ?", mailId))
            {
                while (aliasesRs.next())
                    aliases.Add(aliasesRs[0]);
            }
            // The alias array stays null when the user has no aliases, so no empty element is
            // written.
            if (aliases.Count > 0)
                mailUser.preferences.alias = aliases.ToArray();

            dumpMailGroup(rs, mailUser);

            // Mailbox content is queued only for a full dump and only when the mailbox was found
            // and enabled above.
            if (!DumpEnv.ConfigurationOnly && mailUser.preferences.mailbox != null && mailUser.preferences.mailbox.enabled != null && mailUser.preferences.mailbox.enabled.Value)
            {
                DumpEnv.addDebug("Dump mail box content");
                // The domain name is passed in its ASCII (IDNA) form.
                dumpMailBoxContent(mailsys, mailUser.preferences.mailbox, mailName, mailUser.properties.password.Value, Idn.ToAscii(m_domain.name));
            }

            dumpAutoresponders(mailUser, rs);

            return mailUser;
        }

        /// <summary>
        /// Copies the optional button-length and lock-screen parameters; a missing key leaves the
        /// property unset.
        /// </summary>
        protected virtual void dumpMailUserGuiSettings(MailUser mailUser, Dictionary<string, string> mailParams)
        {
            if (mailParams.ContainsKey(PARAM_MAX_BUTTON_LEN))
                mailUser.maxButtonLength = mailParams[PARAM_MAX_BUTTON_LEN];
            if (mailParams.ContainsKey(PARAM_DISABLE_LOCK_SCREEN))
                mailUser.lockScreen = new CBoolean(mailParams[PARAM_DISABLE_LOCK_SCREEN], false);
        }

        /// <summary>
        /// Hands the mailbox to the agent's MailContentSaver, which must already exist. Otherwise a
        /// fatal exception stops the dump, because the content could not be saved.
        /// </summary>
        protected virtual void dumpMailBoxContent(Mailsystem mailSystem, MailBox mailBox, string mailName, string password, string domainName)
        {
            if(DumpAgent.MailContentSaver == null)
                throw new BUFatalException("Call BeginMailNamesDump at first!");
           
            DumpAgent.MailContentSaver.AddMailName(domainName, mailName, password, mailBox);
        }

        /// <summary>
        /// Reads the user's `mail_resp` rows into autoresponder entries, skipping and warning about
        /// any that fail. It then creates the autoresponders container with its enabled flag from
        /// the `mail` row. The container must exist before dumpMailNameAutoResponderAttaches runs,
        /// because that method writes the attach list onto it.
        /// </summary>
        protected virtual void dumpAutoresponders(MailUser mailUser, PSASQLRecordSet rs)
        {
            DumpEnv.addDebug("Dump mail user autoresponders");
            List<MailAutoresponder> autoresponders = new List<MailAutoresponder>();

            using (PSASQLRecordSet respRs = Db.query("SELECT * from `mail_resp` WHERE `mn_id` = ?", mailUser.id))
            {
                while (respRs.next())
                {
                    try
                    {
                        MailAutoresponder autoresponder = dumpAutoresponder(respRs);
                        if (autoresponder != null)
                            autoresponders.Add(autoresponder);
                    }
                    catch (Exception exc)
                    {
                        DumpEnv.addWarning(string.Format("Cannot backup autoresponder '{0}'", respRs["resp_name"]), exc.Message);
                    }
                }
            }

            mailUser.preferences.autoresponders = new MailAutoresponders();
            mailUser.preferences.autoresponders.enabled = new CBoolean(rs["autoresponder"], false);

            dumpMailNameAutoResponderAttaches(mailUser);

            // The autoresponder array stays null when no row could be read, but the container and
            // its enabled flag are still written.
            if (autoresponders.Count > 0)
                mailUser.preferences.autoresponders.autoresponder = autoresponders.ToArray();
        }

        /// <summary>
        /// Turns one `mail_resp` row into an autoresponder. Status and HTML flags are On only when
        /// the column equals "True" ignoring case. Subject and text are stored as Base64 of their
        /// UTF-8 bytes. Redirect addresses are joined by commas, for example rows "a@x" and "b@y"
        /// give "a@x,b@y". Attachment file names come from `resp_attach`.
        /// </summary>
        protected MailAutoresponder dumpAutoresponder(PSASQLRecordSet respRs)
        {
            MailAutoresponder autoresponder = new MailAutoresponder();
            if (string.Compare(respRs.getItemByName("resp_on"), true.ToString(), true) == 0)
                autoresponder.status = new OnOffStatusTypeEntity(OnOffStatusType.On);
            else
                autoresponder.status = new OnOffStatusTypeEntity(OnOffStatusType.Off);

            if (string.Compare(respRs.getItemByName("ishtml"), true.ToString(), true) == 0)
                autoresponder.contentType = "html";

            dumpAutoresponderGeneralSettings(respRs, autoresponder);

            dumpAutoresponderLimits(respRs, autoresponder);

            string tmp = respRs.getItemByName("subject");
            if (!string.IsNullOrEmpty(tmp))
                autoresponder.subject = Convert.ToBase64String(Encoding.UTF8.GetBytes(tmp));

            tmp = respRs["text"];
            if (!string.IsNullOrEmpty(tmp))
                autoresponder.text = new MailAutoresponderText(Convert.ToBase64String(Encoding.UTF8.GetBytes(tmp)));
            else
                autoresponder.text = new MailAutoresponderText(string.Empty);

            string respId = respRs["id"];

            List<string> addrObjs = new List<string>();
            using (PSASQLRecordSet redirsRs = Db.query("SELECT `address` FROM `resp_forward` WHERE `rn_id` = ?", respId))
            {
                while (redirsRs.next())
                    addrObjs.Add(redirsRs[0]);
            }
            if (addrObjs.Count > 0)
                autoresponder.redirect = string.Join(",", addrObjs.ToArray());

            List<MailAutoresponderAttach> attaches = new List<MailAutoresponderAttach>();
            using (PSASQLRecordSet attachRs = Db.query("SELECT `filename` FROM `resp_attach` WHERE `rn_id` = ?", respId))
            {
                while (attachRs.next())
                {
                    MailAutoresponderAttach attach = new MailAutoresponderAttach();
                    attach.file = attachRs[0];

                    attaches.Add(attach);
                }
            }
            if (attaches.Count > 0)
                autoresponder.attach = attaches.ToArray();
            
            return autoresponder;
        }

        /// <summary>
        /// Sets the name and optional reply-to. A trigger condition is written unless key_where is
        /// "no" in any case. It is formed as key_where, a colon and keystr, so values "A" and "B"
        /// give "A:B".
        /// </summary>
        protected virtual void dumpAutoresponderGeneralSettings(PSASQLRecordSet respRs, MailAutoresponder responder)
        {
            responder.name = respRs["resp_name"];

            string replyTo = respRs["reply_to"];
            if (!string.IsNullOrEmpty(replyTo))
                responder.replyto = replyTo;

            string keyWhere = respRs["key_where"];
            if (string.Compare(keyWhere, "no", true) != 0)
            {
                string keyStr = respRs["keystr"];

                responder.require = string.Format("{0}:{1}", keyWhere, keyStr);
            }
        }

        /// <summary>
        /// Always sets a limit list, which may be empty; ans_freq becomes the autoresponder-number
        /// limit and mem_limit the immunity limit, each only when non-empty.
        /// </summary>
        protected virtual void dumpAutoresponderLimits(PSASQLRecordSet respRs, MailAutoresponder responder)
        {
            responder.autoresponderLimit = new List<MailAutoresponderLimit>();

            string limit = respRs.getItemByName("ans_freq");
            if (!string.IsNullOrEmpty(limit))
            {
                MailAutoresponderLimit ansFreqLimit = new MailAutoresponderLimit(limit);
                ansFreqLimit.name = new MailAutoresponderLimitNameEntity(MailAutoresponderLimitName.AutoresponderNumber);
                responder.autoresponderLimit.Add(ansFreqLimit);
            }
            limit = respRs.getItemByName("mem_limit");
            if (!string.IsNullOrEmpty(limit))
            {
                MailAutoresponderLimit memLimit = new MailAutoresponderLimit(limit);
                memLimit.name = new MailAutoresponderLimitNameEntity(MailAutoresponderLimitName.Immunity);
                responder.autoresponderLimit.Add(memLimit);
            }
        }
        
        /// <summary>
        /// Takes the group flag from the `mail` row. Members come from `mail_redir` and are written
        /// only when at least one exists.
        /// </summary>
        protected virtual void dumpMailGroup(PSASQLRecordSet rs, MailUser mailUser)
        {
            mailUser.mailGroupEnabled = new CBoolean(rs["mail_group"], false);
            List<string> members = getMailGroupMembers(mailUser);
            if (members != null && members.Count > 0)
                mailUser.preferences.mailGroupMember = members.ToArray();
        }

        protected List<string> getMailGroupMembers(MailUser mailUser)
        {
            List<string> members = new List<string>();
            using (PSASQLRecordSet memberRs = Db.query("SELECT `address` FROM `mail_redir` WHERE `mn_id` = ?", mailUser.id))
            {
                while (memberRs.next())
                    members.Add(memberRs[0]);
            }
            return members;
        }

        /// <summary>
        /// A redirect is written only when an address is present; its enabled flag comes from the
        /// separate redirect column.
        /// </summary>
        protected virtual void dumpMailRedirect(PSASQLRecordSet rs, MailUser mailUser)
        {
            string address = rs["redir_addr"];
            if (!string.IsNullOrEmpty(address))
            {
                mailUser.preferences.redirect = new MailRedirect(address);
                mailUser.preferences.redirect.enabled = new CBoolean(rs.getItemByName("redirect"), false);
            }
        }
        
        /// <summary>
        /// Always sets a permissions array. Rows that fail to parse are skipped inside
        /// getMailPermissions. If anything else throws, a warning is logged and the permissions
        /// gathered before the failure are kept.
        /// </summary>
        protected virtual void dumpMailUserPermissions(string permId, MailUser mailUser, Dictionary<string, string> mailParams)
        {
            DumpEnv.addDebug("Dump mail user permissions");
            mailUser.limitsAndPermissions = new MailUserLimitsAndPermissions();

            List<MailuserPermission> permissions = new List<MailuserPermission>();

            try
            {
                permissions.AddRange(getMailPermissions(permId));

                if (mailParams.ContainsKey(PARAM_MULTIPLY_LOGIN))
                    permissions.Add(parseMailPermission(MailuserPermissionName.System_Multiple_Login.ToString(), mailParams[PARAM_MULTIPLY_LOGIN]));
            }
            catch (Exception exc)
            {
                DumpEnv.addWarning(exc.Message);
            }

            mailUser.limitsAndPermissions.permissions = permissions.ToArray();
        }

        /// <summary>
        /// Asks the mail provider for the user's autoresponder attachment files and lists their
        /// bare file names on the autoresponders container. Full paths are recorded for the later
        /// copy step. Any failure is only logged as debug output, so the user is still dumped
        /// without attachments.
        /// </summary>
        protected void dumpMailNameAutoResponderAttaches(MailUser mailUser)
        {
            if (mailUser == null)
                throw new ArgumentNullException("mailUser");

            try
            {
                string[] attachList = MailProvider.getProvider().listAttachment(Idn.ToAscii(m_domain.name), mailUser.name);

                // An empty or null listing leaves both the attach list and the shared map
                // untouched.
                if (attachList == null || attachList.Length == 0)
                    return;

                List<MailAutoresponderAttach> listAttach = new List<MailAutoresponderAttach>();
                List<string> attachFiles = new List<string>();
                foreach (string attachFileName in attachList)
                {
                    DumpEnv.addDebug("Attach found " + attachFileName);
                    // Empty names are left out of the schema list and of the files copied later.
                    if (String.IsNullOrEmpty(attachFileName))
                        continue;
                    attachFiles.Add(attachFileName);

                    MailAutoresponderAttach mailNameAutoRespAttach = new MailAutoresponderAttach();
                    mailNameAutoRespAttach.file = Path.GetFileName(attachFileName);

                    listAttach.Add(mailNameAutoRespAttach);
                }
                
                // Stored only when the listing named at least one file.
                if (attachFiles.Count > 0)
                    m_autorespondersAttachments[mailUser] = attachFiles.ToArray();

                // The container set by dumpAutoresponders must already exist here; otherwise the
                // access throws and the catch below logs it.
                mailUser.preferences.autoresponders.attach = listAttach.ToArray();
            }
            catch (Exception ex)
            {
                DumpEnv.addDebug(string.Format("Unable list autoresponder attaches for mail name '{0}@{1}'",
                    mailUser.name, m_domain.name), ex.ToString());
            }
        }

        /// <summary>
        /// Reads every permission row for the given id and returns them as an array, which is empty
        /// for an empty id. A row whose name or value cannot be parsed is warned about and skipped.
        /// </summary>
        protected MailuserPermission[] getMailPermissions(string permId)
        {
            List<MailuserPermission> permissions = new List<MailuserPermission>();

            if (!string.IsNullOrEmpty(permId))
            {
                using (PSASQLRecordSet permsRs = Db.query("SELECT `permission`, `value` FROM `Permissions` WHERE `id` = ?", permId))
                {
                    while (permsRs.next())
                    {
                        try
                        {
                            MailuserPermission perm = parseMailPermission(permsRs[0], permsRs[1]);
                            permissions.Add(perm);
                        }
                        catch (Exception ex)
                        {
                            DumpEnv.addWarning(string.Format("Could not parse permission '{0}', value '{1}'",
                                permsRs[0], permsRs[1]), ex.Message);
                        }
                    }
                }
            }
            return permissions.ToArray();
        }

        /// <summary>
        /// Maps a permission name to the enum by replacing '-' with '_' and matching
        /// case-insensitively, so "a-b" matches an enum member "A_B". An unknown name makes
        /// Enum.Parse throw, and the caller handles that.
        /// </summary>
        protected MailuserPermission parseMailPermission(string permName, string permValue)
        {
            return new MailuserPermission()
            {
                name = new MailuserPermissionNameEntity((MailuserPermissionName)Enum.Parse(typeof(MailuserPermissionName), permName.Replace('-', '_'), true)),
                value = new CBoolean(permValue),
            };
        }
    }
}

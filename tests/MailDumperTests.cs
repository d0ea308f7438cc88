/*
 * Runs MailDumper.DumpMailUsers and the agent's BeginMailNamesDump and EndMailNamesDump against
 * stored mail rows and server files. It checks how rows, parameters and permissions become a
 * MailUser, and what conflict and configuration-only modes leave out. It also checks that a
 * failing user is skipped with a warning. A user with a mailbox needs BeginMailNamesDump first.
 * All mailboxes of one Begin/End session go into a single archive that each user's mailbox cid
 * refers to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using psa9dumpagent.Dumpers;
using psadumpschema;
using psadumpschema.Types;
using Xunit;

namespace psa9dumpagent.Tests
{
    public class MailDumperTests
    {
        /// <summary>
        /// Shared by every test and never modified by them.
        /// </summary>
        static readonly Site Domain = new Site { id = "1", name = "example.com" };

        /// <summary>
        /// info: every setting, an autoresponder with an attachment; sales: few settings.
        /// </summary>
        static void StoreMailUsers(TestAgent t, string postbox)
        {
            // postbox decides whether info and sales have a mailbox. When it is "true", dumping
            // them requires BeginMailNamesDump first.
            t.Insert("mail", "id", 1, "mail_name", "info", "dom_id", 1, "account_id", 1, "perm_id", 1, "mbox_quota", 1000, "postbox", postbox,
                "redirect", "true", "redir_addr", "boss@example.org", "mail_group", "true", "autoresponder", "true");
            t.Insert("mail", "id", 2, "mail_name", "sales", "dom_id", 1, "account_id", 2, "postbox", postbox, "autoresponder", "false");
            t.Insert("accounts", "id", 1, "password", "pw1");
            // These map to maxButtonLength, lockScreen, the System_Multiple_Login permission, and
            // a virus filter state of Yes.
            foreach (string[] param in new[] { new[] { "max_button_length", "100" }, new[] { "disable_lock_screen", "true" },
                new[] { "multiply_login", "true" }, new[] { "antivir_incoming", "true" }, new[] { "antivir_outgoing", "true" } })
                t.Insert("mn_param", "mn_id", 1, "param", param[0], "val", param[1]);
            // With only antivir_outgoing set, sales gets Outgoing.
            t.Insert("mn_param", "mn_id", 2, "param", "antivir_outgoing", "val", "true");
            // Both the underscore and hyphen spellings are recognised. "bogus" is dropped with a
            // warning.
            t.Insert("Permissions", "id", 1, "permission", "manage_spamfilter", "value", "true");
            t.Insert("Permissions", "id", 1, "permission", "manage-virusfilter", "value", "false");
            t.Insert("Permissions", "id", 1, "permission", "bogus", "value", "true");
            // The alias fills alias, and the mail_redir address fills mailGroupMember.
            t.Insert("mail_aliases", "mn_id", 1, "alias", "office");
            t.Insert("mail_redir", "mn_id", 1, "address", "team@example.org");
            // resp_on "TRUE" gives On. key_where and keystr join into require as "subj:urgent".
            // ans_freq becomes AutoresponderNumber and mem_limit becomes Immunity. ishtml false
            // leaves contentType null.
            t.Insert("mail_resp", "id", 1, "mn_id", 1, "resp_name", "away", "resp_on", "TRUE", "key_where", "subj", "keystr", "urgent",
                "subject", "Re: ☃", "reply_to", "noreply@example.com", "text", "Away", "ishtml", "false", "ans_freq", 10, "mem_limit", 100);
            t.Insert("resp_forward", "rn_id", 1, "address", "fw@example.org");
            t.Insert("resp_attach", "rn_id", 1, "filename", "file.pdf");
            t.Insert("sa_conf", "id", 1, "mailname", "info@example.com", "flt_enabled", "user");
            t.ServerFile("spamassassin", "");
            // Attachments are read from attachments/<domain>/<mail name> and archived as
            // "info/file.pdf" in the shared mailbox content.
            t.ServerFile("attachments/example.com/info/file.pdf", "pdf");
        }

        [Fact]
        public void MailUsersAreDumpedWithTheirSettingsAndAttachments()
        {
            using (TestAgent t = new TestAgent())
            {
                StoreMailUsers(t, "false");
                Mailsystem mailSystem = new Mailsystem();
                // The spamassassin cid passed in; the user's spamassassin content must refer to it
                // with innerPath set to the full mail address.
                Cid saCid = new Cid { type = new CidTypeEntity(CidType.Spamassassin_content), path = "sa", ContentFile = new[] { new ContentFile { Value = "sa" } } };

                List<MailUser> users = new MailDumper(t.Agent, Domain).DumpMailUsers(mailSystem, saCid);

                MailUser info = users.Single(u => u.name == "info");
                // sales has no accounts row, so its password is empty and not an error.
                Assert.Equal(new[] { "pw1", "1000", "100" }, new[] { info.properties.password.Value, info.mailboxQuota, info.maxButtonLength });
                Assert.True(info.lockScreen.Value && info.mailGroupEnabled.Value);
                Assert.Equal(new[] { "Manage_spamfilter:True", "Manage_virusfilter:False", "System_Multiple_Login:True" },
                    info.limitsAndPermissions.permissions.Select(p => p.name.Value + ":" + p.value.Value));
                Assert.Contains("[warning] Could not parse permission 'bogus', value 'true'", t.Log);
                MailUserPreferences prefs = info.preferences;
                Assert.Equal(VirusfilterStateType.Yes, prefs.virusfilter.state.Value);
                Assert.Equal(OnOffStatusType.On, prefs.spamassassin.status.Value);
                Assert.Equal("info@example.com", prefs.spamassassin.content.cid.Single().innerPath);
                Assert.Equal("boss@example.org", prefs.redirect.Value);
                Assert.True(prefs.redirect.enabled.Value);
                Assert.False(prefs.mailbox.enabled.Value);
                Assert.Equal(new[] { "office", "team@example.org" }, prefs.alias.Concat(prefs.mailGroupMember));

                Assert.True(prefs.autoresponders.enabled.Value);
                Assert.Equal("file.pdf", prefs.autoresponders.attach.Single().file);
                MailAutoresponder away = prefs.autoresponders.autoresponder.Single();
                // The subject and text are expected in an encoded form, not as stored. The other
                // fields come back as stored.
                Assert.Equal(new[] { "away", "UmU6IOKYgw==", "QXdheQ==", "noreply@example.com", "subj:urgent", "fw@example.org", "file.pdf", null },
                    new[] { away.name, away.subject, away.text.Value, away.replyto, away.require, away.redirect, away.attach.Single().file, away.contentType });
                Assert.Equal(OnOffStatusType.On, away.status.Value);
                Assert.Equal(new[] { "AutoresponderNumber:10", "Immunity:100" }, away.autoresponderLimit.Select(l => l.name.Value + ":" + l.Value));

                // The only cid attached to the mail system holds the attachments. The
                // autoresponders refer into it with innerPath set to the mail name.
                Cid shared = mailSystem.content.cid.Single();
                Assert.Equal(CidType.Shared_mailbox_content, shared.type.Value);
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(t.DumpDir, shared.path, shared.ContentFile.Single().Value)))
                    Assert.Equal("info/file.pdf", zip.Entries.Single().FullName);
                Assert.Equal("info", prefs.autoresponders.content.cid.Single().innerPath);

                MailUser sales = users.Single(u => u.name == "sales");
                Assert.Equal(string.Empty, sales.properties.password.Value);
                Assert.Equal(VirusfilterStateType.Outgoing, sales.preferences.virusfilter.state.Value);
                // With no autoresponder and no redirect, sales gets no autoresponder list and a
                // null redirect.
                Assert.Null(sales.preferences.autoresponders.autoresponder);
                Assert.Null(sales.preferences.redirect);
            }
        }

        [Fact]
        public void ConflictsAndConfigurationOnlyLeaveOutPreferencesAndContent()
        {
            using (TestAgent t = new TestAgent())
            {
                StoreMailUsers(t, "true");
                t.Agent.DumpEnv.Params.ForConflicts = true;
                // Here postbox is "true" and BeginMailNamesDump is never called, yet info is still
                // dumped, because configuration-only mode archives no content.
                t.Agent.DumpEnv.ConfigurationOnly = true;
                Mailsystem mailSystem = new Mailsystem();

                MailUser info = new MailDumper(t.Agent, Domain).DumpMailUsers(mailSystem, null).Single(u => u.name == "info");

                // The assertions that follow expect the per-user settings and permissions to be
                // left out and no archive attached. The redirect and the attachment names are
                // still kept.
                Assert.Null(info.lockScreen);
                Assert.Null(info.limitsAndPermissions);
                Assert.Null(info.preferences.virusfilter);
                Assert.Null(info.preferences.spamassassin);
                Assert.Equal("boss@example.org", info.preferences.redirect.Value);
                Assert.Equal("file.pdf", info.preferences.autoresponders.attach.Single().file);
                Assert.Null(info.preferences.autoresponders.content);
                Assert.Null(mailSystem.content);
            }
        }

        [Fact]
        public void AMailUserThatFailsIsLeftOutWithAWarning()
        {
            using (TestAgent t = new TestAgent())
            {
                // info has a mailbox but no BeginMailNamesDump was called, so its dump fails. It
                // is left out with a warning, while sales, which has no mailbox, is kept.
                t.Insert("mail", "id", 1, "mail_name", "info", "dom_id", 1, "postbox", "true");
                t.Insert("mail", "id", 2, "mail_name", "sales", "dom_id", 1, "postbox", "false");

                List<MailUser> users = new MailDumper(t.Agent, Domain).DumpMailUsers(new Mailsystem(), null);

                Assert.Equal("sales", users.Single().name);
                Assert.Contains("[warning] Cannot dump mail user 'info'@example.com: Call BeginMailNamesDump at first!", t.Log);
            }
        }

        [Fact]
        public void MailboxesAreSavedInOneArchiveReferredByEachMailbox()
        {
            using (TestAgent t = new TestAgent())
            {
                StoreMailUsers(t, "true");
                // Only info gets a mailbox folder with one message.
                t.ServerFile("mailnames/example.com/info/cur/1.eml", "mail");
                Mailsystem mailSystem = new Mailsystem();

                t.Agent.BeginMailNamesDump(mailSystem, Domain);
                MailDumper dumper = new MailDumper(t.Agent, Domain);
                List<MailUser> users = dumper.DumpMailUsers(mailSystem, null);
                // The second dump in the same session meets info again, and an error logs that
                // info is already in the mail content backup.
                dumper.DumpMailUsers(mailSystem, null);
                t.Agent.EndMailNamesDump();
                // A new session on a fresh mail system; the archive checked below is the one from
                // the first session.
                t.Agent.BeginMailNamesDump(new Mailsystem(), Domain);
                dumper.DumpMailUsers(new Mailsystem(), null);
                t.Agent.EndMailNamesDump();

                Assert.Contains("[error] The mail name 'info@example.com' has been already added to mail content backup", t.Log);
                // Exactly two "Cannot read mailbox" warnings are expected across both sessions.
                Assert.Equal(2, Regex.Matches(t.Log, @"\[warning\] Mail content backup failed with error: Cannot read mailbox").Count);
                // The first session's archive stores each message under the full mail address
                // followed by its path in the mailbox.
                Cid archive = t.Agent.CreateContentBuilder().GetCidByType(mailSystem, CidType.MAILBOXCONTENT);
                using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(t.DumpDir, archive.path, archive.ContentFile.Single().Value)))
                    Assert.Equal("info@example.com/cur/1.eml", zip.Entries.Single().FullName);
                // Every user's mailbox is a MAILBOX cid referring into that archive by full
                // address, sales included.
                Assert.Equal(new[] { "MAILBOX info@example.com", "MAILBOX sales@example.com" },
                    users.Select(u => u.preferences.mailbox.content.cid.Single()).Select(c => c.type.Value + " " + c.innerPath));
            }
        }

        [Fact]
        public void MailboxContentEndsAtOnceWithoutMailNamesAndIsAStubWhenDeferred()
        {
            using (TestAgent t = new TestAgent())
            {
                // Ending a session with no mail names attaches no content at all.
                Mailsystem mailSystem = new Mailsystem();
                t.Agent.BeginMailNamesDump(mailSystem, Domain);
                t.Agent.EndMailNamesDump();
                Assert.Null(mailSystem.content);

                t.Insert("mail", "id", 1, "mail_name", "info", "dom_id", 1, "postbox", "true");
                // In deferred content mode the MAILBOXCONTENT cid is still attached, but no file
                // is written to the dump folder.
                t.Agent.DumpEnv.Params.m_deferredContentMode = true;
                t.Agent.BeginMailNamesDump(mailSystem, Domain);
                new MailDumper(t.Agent, Domain).DumpMailUsers(mailSystem, null);
                t.Agent.EndMailNamesDump();

                Assert.Equal(CidType.MAILBOXCONTENT, mailSystem.content.cid.Single().type.Value);
                Assert.Empty(Directory.GetFiles(t.DumpDir, "*", SearchOption.AllDirectories));
            }
        }
    }
}

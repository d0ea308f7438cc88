/*
 * Runs the database-backed dumpers against rows inserted into a test database. It checks how
 * stored text becomes schema values, and what missing rows give: null, empty values or logged
 * errors rather than exceptions. The dumpers covered are log rotation, password, skin,
 * spamassassin and template, including how conflict mode changes templates.
 */
using System.Linq;
using psadumpschema;
using psadumpschema.Types;
using Xunit;

namespace psa9dumpagent.Tests
{
    public class DatabaseDumperTests
    {
        [Fact]
        public void LogRotationIsReadByTimeOrBySize()
        {
            using (TestAgent t = new TestAgent())
            {
                // A by_time row: the period name is matched without regard to case, and the flags
                // are stored as "true".
                t.Insert("log_rotation", "id", 1, "period_type", "by_time", "period", "weekly", "max_number_of_logfiles", 3,
                    "compress_enable", "true", "email", "admin@example.com", "turned_on", "true");
                // A by_size row keeps the maximum size in the period column. "yes" is not a
                // boolean here, so compress reads as false.
                t.Insert("log_rotation", "id", 2, "period_type", "by_size", "period", "1048576", "compress_enable", "yes");

                LogRotation byTime = t.Agent.DumpersFactory.LogRotationDumper.getLogRotation("1");
                Assert.Equal(LogrotationPeriodType.Weekly, byTime.logrotationPeriod.period.Value);
                Assert.True(byTime.compress.Value && byTime.enabled.Value);
                Assert.Equal("admin@example.com", byTime.email.Value);
                Assert.Equal("3", byTime.maxNumberOfLogfiles);

                LogRotation bySize = t.Agent.DumpersFactory.LogRotationDumper.getLogRotation("2");
                Assert.Equal("1048576", bySize.logrotationMaxsize);
                // By size there is no period. The missing email gives null, and the missing log
                // file count reads as "0".
                Assert.Null(bySize.logrotationPeriod);
                Assert.False(bySize.compress.Value);
                Assert.Null(bySize.email);
                Assert.Equal("0", bySize.maxNumberOfLogfiles);

                // An id with no row gives null rather than an exception.
                Assert.Null(t.Agent.DumpersFactory.LogRotationDumper.getLogRotation("3"));
            }
        }

        [Fact]
        public void AccountPasswordIsPlainAndEmptyForAnUnknownAccount()
        {
            using (TestAgent t = new TestAgent())
            {
                t.Insert("accounts", "id", 5, "password", "secret");

                Password stored = t.Agent.DumpersFactory.PasswordDumper.CreateAccountPassword("5");
                Assert.Equal("secret", stored.Value);
                Assert.Equal(PasswordType.Plain, stored.type.Value);

                // A missing account still yields a Plain password with an empty value, and an
                // error line is logged.
                Password unknown = t.Agent.DumpersFactory.PasswordDumper.CreateAccountPassword("6");
                Assert.Equal(string.Empty, unknown.Value);
                Assert.Equal(PasswordType.Plain, unknown.type.Value);
                Assert.Contains("[error] Could not find password for account id '6'", t.Log);
            }
        }

        [Fact]
        public void SkinIsFoundByIdAndAnUnknownIdIsAnError()
        {
            using (TestAgent t = new TestAgent())
            {
                t.Insert("Skins", "id", 1, "name", "WinXP Blue");
                // Built directly on the agent, because the factory does not hand out this dumper.
                Dumpers.SkinDumper skins = new Dumpers.SkinDumper(t.Agent);

                Assert.Equal("WinXP Blue", skins.GetSkinById("1"));
                // An unknown skin id gives null and logs an error.
                Assert.Null(skins.GetSkinById("2"));
                Assert.Contains("[error] Could not find skin with id '2'", t.Log);
            }
        }

        /// <summary>
        /// flt_enabled "user" or "both" turns the status On. serverConf is true for every mode
        /// except "user", the empty value included.
        /// </summary>
        [Theory]
        [InlineData("user", OnOffStatusType.On, false)]
        [InlineData("both", OnOffStatusType.On, true)]
        [InlineData("serv", OnOffStatusType.Off, true)]
        [InlineData("", OnOffStatusType.Off, true)]
        public void SpamassassinSettingsFollowTheFilterMode(string fltEnabled, OnOffStatusType status, bool serverConf)
        {
            using (TestAgent t = new TestAgent())
            {
                // The spamassassin file must exist on the server for any settings to be dumped;
                // the next test leaves it out.
                t.ServerFile("spamassassin", "");
                // Rows are stored under the ASCII (IDNA) form of the domain, while the lookup
                // below passes the Unicode name. The dumper must convert between them.
                t.Insert("sa_conf", "id", 7, "mailname", "info@xn--bcher-kva.example", "flt_enabled", fltEnabled,
                    "hits_required", "5", "spam_action", "DELETE", "rw_subject_tag", "*SPAM*");
                // sa_param names map to fields: report_text to alertText, ok_locale to
                // trustedLocale, ok_language to trustedLanguage, trusted_network to
                // trustedNetwork.
                t.Insert("sa_param", "conf_id", 7, "name", "report_text", "value", "Spam found");
                t.Insert("sa_param", "conf_id", 7, "name", "ok_locale", "value", "en");
                t.Insert("sa_param", "conf_id", 7, "name", "ok_language", "value", "de");
                t.Insert("sa_param", "conf_id", 7, "name", "trusted_network", "value", "10.0.0.0/8");
                // color "black" fills blacklistMember and "white" fills whitelistMember.
                t.Insert("sa_list", "mailname", "info@xn--bcher-kva.example", "color", "black", "pattern", "*@spam.example");
                t.Insert("sa_list", "mailname", "info@xn--bcher-kva.example", "color", "white", "pattern", "*@friend.example");

                Spamassassin sa = t.Agent.DumpersFactory.SpamassassinDumper.GetSpamassassinSettings("info@bücher.example");

                Assert.Equal(status, sa.status.Value);
                Assert.Equal(serverConf, sa.serverConf.Value);
                // The stored "DELETE" maps to Delete regardless of case.
                Assert.Equal(SpamassassinActionType.Delete, sa.action.Value);
                Assert.Equal(new[] { "5", "*SPAM*", "Spam found" }, new[] { sa.hits, sa.subjText, sa.alertText });
                Assert.Equal(new[] { "en", "de", "10.0.0.0/8" }, new[] { sa.trustedLocale.Single(), sa.trustedLanguage.Single(), sa.trustedNetwork.Single() });
                Assert.Equal("*@spam.example", sa.blacklistMember.Single());
                Assert.Equal("*@friend.example", sa.whitelistMember.Single());
            }
        }

        [Fact]
        public void SpamassassinSettingsAreNullWithoutSpamassassin()
        {
            using (TestAgent t = new TestAgent())
            {
                t.Insert("sa_conf", "id", 7, "mailname", "info@example.com", "flt_enabled", "user");
                // A stored sa_conf row is not enough: without the spamassassin file the result is
                // null.
                Assert.Null(t.Agent.DumpersFactory.SpamassassinDumper.GetSpamassassinSettings("info@example.com"));
            }
        }

        [Fact]
        public void TemplatesOfARepositoryAreDumpedWithTheirItems()
        {
            using (TestAgent t = new TestAgent())
            {
                t.Insert("log_rotation", "id", 4, "period_type", "by_time", "period", "daily");
                t.Insert("ip_addresses", "id", 1, "ip_address", "192.0.2.10");
                t.Insert("ip_pool", "id", 3, "ip_address_id", 1, "type", "shared");
                t.Insert("Templates", "id", 10, "name", "Default");
                t.Insert("Templates", "id", 11, "name", "Other");
                t.Insert("Repository", "rep_id", 2, "component_id", 10);
                t.Insert("Repository", "rep_id", 2, "component_id", 11);
                // Expected mapping: an empty storage engine becomes "none" and "1" becomes "true".
                // Empty cache_quotas and fpm_max_requests are dropped. overuse_block false with
                // overuse_notify true gives OVERUSE_POLICY=notify. unknown_item is skipped. The
                // last three items resolve to the IP pool, shared and log rotation.
                foreach (string[] item in new[] {
                    new[] { "mysql_default_storage_engine", "" }, new[] { "MYSQL_STRICT_MODE", "1" }, new[] { "cache_quotas", "" },
                    new[] { "overuse_block", "false" }, new[] { "overuse_notify", "true" }, new[] { "unknown_item", "x" },
                    new[] { "fpm_max_requests", "" }, new[] { "fpm_process_idle_timeout", "60" }, new[] { "tmpl_pool_id", "3" },
                    new[] { "shared_template", "true" }, new[] { "logrotation_id", "4" } })
                    t.Insert("TmplData", "tmpl_id", 10, "element", item[0], "value", item[1]);
                t.Insert("TmplData", "tmpl_id", 11, "element", "cache_quotas", "value", "yes");

                // Templates are found through Repository rows whose rep_id is the given id and
                // whose component_id is the template id.
                Template[] templates = new Dumpers.TemplateDumper(t.Agent).getDomainTemplates("2");

                Template first = templates.Single(x => x.id == "10");
                Assert.Equal("Default", first.name);
                Assert.Equal(TemplateType.Domain, first.type);
                // OrderBy is stable and puts false keys first, so the expected order also fixes
                // the dumper's own order within the non-MYSQL group and within the MYSQL group.
                Assert.Equal(new[] { "OVERUSE_POLICY=notify", "FPM_PROCESS_IDLE_TIMEOUT=60", "MYSQL_DEFAULT_STORAGE_ENGINE=none", "MYSQL_STRICT_MODE=true" },
                    first.templateItem.Select(i => i.name.Value + "=" + i.Value).OrderBy(s => s.StartsWith("MYSQL")));
                Assert.Equal("192.0.2.10", first.ip_pool.ip.Single().ipAddress.Value);
                Assert.Equal("shared", first.ip_pool.ip.Single().ipType.Value);
                Assert.True(first.shared.Value);
                Assert.Equal(LogrotationPeriodType.Daily, first.logrotation.logrotationPeriod.period.Value);
                // A non-empty cache_quotas is kept as it stands.
                Assert.Equal("CACHE_QUOTAS=yes", templates.Single(x => x.id == "11").templateItem.Select(i => i.name.Value + "=" + i.Value).Single());

                // The client and reseller variants read the same repository but set their own
                // template type.
                Assert.Equal(TemplateType.Client, new Dumpers.TemplateDumper(t.Agent).getClientTemplates("2")[0].type);
                Assert.Equal(TemplateType.Reseller, new Dumpers.TemplateDumper(t.Agent).getResellerTemplates("2")[0].type);
                // An empty repository id yields an empty array, not null.
                Assert.Empty(new Dumpers.TemplateDumper(t.Agent).getDomainTemplates(""));
            }
        }

        [Fact]
        public void TemplatesInConflictModeLeaveSharedAndLogRotationAsItems()
        {
            using (TestAgent t = new TestAgent())
            {
                t.Insert("Templates", "id", 10, "name", "Default");
                t.Insert("Repository", "rep_id", 2, "component_id", 10);
                t.Insert("TmplData", "tmpl_id", 10, "element", "shared_template", "value", "true");
                t.Insert("TmplData", "tmpl_id", 10, "element", "logrotation_id", "value", "4");
                // ForConflicts turns shared_template and logrotation_id into unsupported items.
                // They are skipped with a log line, so shared and logrotation stay null.
                t.Agent.DumpEnv.Params.ForConflicts = true;

                Template template = new Dumpers.TemplateDumper(t.Agent).getDomainTemplates("2").Single();

                Assert.Null(template.shared);
                Assert.Null(template.logrotation);
                Assert.Contains("Skip template item with unsupported name shared_template", t.Log);
            }
        }
    }
}

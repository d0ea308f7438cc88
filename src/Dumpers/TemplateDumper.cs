/*
 * Reads hosting templates from the database and turns them into schema Template objects with their
 * item lists. Each public getter passes its template kind and a repository id to getTemplates.
 * getTemplates lists the templates with createTemplates and then fills each one through
 * fillTemplate. fillTemplate loads every element/value row into one dictionary that several
 * helpers consume in turn. The IP pool, shared flag, log rotation, overuse and PHP handler helpers
 * each remove their keys, so the keys left over are parsed as generic items. A failure on one
 * template or item is logged as a warning or debug message and skipped, so the rest of the dump
 * goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using psadumpagent;
using psadumpschema.Types;
using psadumpschema;

namespace psa9dumpagent.Dumpers
{
    public class TemplateDumper : Dumper
    {
        public TemplateDumper(Psa9DumpAgent dumpAgent) : base(dumpAgent) { }


        public virtual Template[] getDomainTemplates(string templatesId)
        {
            return getTemplates(TemplateType.Domain, templatesId).ToArray();
        }

        public Template[] getClientTemplates(string templatesId)
        {
            return getTemplates(TemplateType.Client, templatesId).ToArray();
        }

        public Template[] getResellerTemplates(string templatesId)
        {
            return getTemplates(TemplateType.Reseller, templatesId).ToArray();
        }

        protected virtual List<Template> getTemplates(TemplateType templateType, string templatesId)
        {
            // A null or empty repository id returns an empty list without any database query.
            if (string.IsNullOrEmpty(templatesId))
                return new List<Template>();

            List<Template> templates = createTemplates(templateType, templatesId);

            // Templates are created in full first and filled afterwards, so a template whose fill
            // fails is still returned, with whatever fields were set before the failure.
            fillTemplateData(templates);
            return templates;
        }

        /// <summary>
        /// Any exception from fillTemplate for one template, such as an unparsable pool address, is
        /// logged here and the loop moves on to the next template. That template then has no
        /// templateItem list, because fillTemplate assigns it only at its very end.
        /// </summary>
        private void fillTemplateData(List<Template> templates)
        {
            foreach (Template template in templates)
            {
                try
                {
                    DumpEnv.addDebug("Filling template data " + template.name);
                    fillTemplate(template);
                }
                catch (Exception e)
                {
                    // Format placeholders are reordered: {2} is the template type, {0} the name
                    // and {1} the id.
                    DumpEnv.addWarning(String.Format("Could no backup {2} template '{0}' data with id '{1}'", template.name, template.id, template.type), e.Message);
                }
            }
        }

        protected virtual List<Template> createTemplates(TemplateType templateType, string templatesId)
        {
            List<Template> templates = new List<Template>();

            // Each Repository row with the given rep_id is joined to its template through
            // component_id, giving one Template per matching row.
            using (PSASQLRecordSet rsTemplate = Db.query("SELECT t.`id`, t.`name` FROM `Templates` t, `Repository` r WHERE r.`rep_id`=? AND r.`component_id` = t.`id`",
                templatesId))
            {
                while (rsTemplate.next())
                {
                    try
                    {
                        // If constructing a Template from a row throws, the row is logged and
                        // skipped while the remaining rows are still read.
                        Template template = new Template(rsTemplate["id"], templateType);
                        template.name = rsTemplate["name"];
                        templates.Add(template);
                    }
                    catch (Exception e)
                    {
                        DumpEnv.addWarning(String.Format("Could no backup {2} template '{0}' with id '{1}'", rsTemplate["name"], rsTemplate["id"],templateType), e.Message);
                    }
                } // while
            }

            return templates;
        }

        protected void fillTemplate(Template template)
        {
            List<TemplateItem> templateItems = new List<TemplateItem>();

            // выполним запрос для получения списка тэгов шаблона
            Dictionary<string, string> templateItemsData = new Dictionary<string, string>();
            // Rows go into a dictionary keyed by element name, so if an element appears twice, the
            // later row's value replaces the earlier one.
            using (PSASQLRecordSet rsTemplateItem = Db.query("SELECT `element`, `value` FROM `TmplData` WHERE `tmpl_id` = ?", template.id))
            {

                while (rsTemplateItem.next())
                    templateItemsData[rsTemplateItem["element"]] = rsTemplateItem["value"];
            }

            // This has to run before the generic loop below, because the helpers remove their
            // keys, for example tmpl_pool_id, from the dictionary and those keys must not be
            // parsed again as plain items.
            fillObjectsByReferencesFromTemplate(template, templateItemsData);

            // The overuse item and the PHP handler items are added to the list first, so they come
            // before the generic items in the result.
            TemplateItem overuseItem = getOveruseItem(template.type, templateItemsData);
            if (overuseItem != null)
                templateItems.Add(overuseItem);

            addPhpHandlerSettings(template.type, templateItems, templateItemsData);

            // заполняем сам шаблон
            foreach (string templateItemName in templateItemsData.Keys)
            {
                string value = templateItemsData[templateItemName];
                try
                {
                    TemplateItemName name;
                    try
                    {
                        // Parsing ignores case, so a stored element such as "mysql_strict_mode"
                        // maps to its upper-case enum member. A name with no member throws
                        // ArgumentException and is skipped at debug level.
                        name = (TemplateItemName)Enum.Parse(typeof(TemplateItemName), templateItemName, true);
                    }
                    catch (ArgumentException)
                    {
                        DumpEnv.addDebug(String.Format("Skip template item with unsupported name {0}", templateItemName));
                        continue;
                    }
                    TemplateItem item = new TemplateItem(value);
                    item.name = new TemplateItemNameEntity(name);

                    // An empty default storage engine is written out as the text "none" rather
                    // than left blank.
                    if (item.name.Value == TemplateItemName.MYSQL_DEFAULT_STORAGE_ENGINE && string.IsNullOrEmpty(item.Value))
                        item.Value = "none";

                    // The stored flag becomes "true" only for "1"; every other value, for example
                    // "0" or an empty string, becomes "false".
                    if (item.name.Value == TemplateItemName.MYSQL_STRICT_MODE)
                        item.Value = string.Compare(item.Value, "1", true) == 0 ? "true":"false";

                    if (item.name.Value == TemplateItemName.CACHE_QUOTAS && string.IsNullOrEmpty(item.Value))
                        continue; // empty cache_quotas will be discarded

                    // This runs after the value conversions, so a name that is not allowed is
                    // dropped through SilentException even after its value has been rewritten.
                    checkTemplateItemNameAllowed(template.type,item.name.Value);
                    templateItems.Add(item);
                }
                catch (SilentException e)
                {
                    DumpEnv.addDebug(e.Message);
                }
                catch (Exception e)
                {
                    // The warning includes the raw name and value, and the exception is passed to
                    // ignoreException instead of ending the loop.
                    DumpEnv.addWarning(String.Format("Could no backup template item '{0}' with value '{1}' from templateId '{2}'", templateItemName, value, template.id));
                    DumpEnv.ignoreException(e);
                }
            }
            template.templateItem = templateItems;
        }

        protected virtual void fillObjectsByReferencesFromTemplate(Template template, Dictionary<string, string> templateItemsData)
        {
            template.ip_pool = getIpPool(templateItemsData);
            // In conflict mode only the IP pool is resolved. The shared_template and
            // logrotation_id keys then stay in the dictionary and go on to the generic item loop.
            if (!DumpEnv.Params.ForConflicts)
            {
                template.shared = getSharedValue(templateItemsData);
                template.logrotation = getLogRotation(templateItemsData);
            }

        }

        protected virtual TemplateItem getOveruseItem(TemplateType type, Dictionary<string, string> templateItemsData)
        {
            // With neither key present no overuse item is produced and the dictionary is left
            // unchanged.
            if (! templateItemsData.ContainsKey("overuse_block") && ! templateItemsData.ContainsKey("overuse_notify"))
                return null;
            try
            {
                checkTemplateItemNameAllowed(type, TemplateItemName.OVERUSE_POLICY);

                TemplateItem overuseItem = new TemplateItem(string.Empty);
                overuseItem.name = new TemplateItemNameEntity(TemplateItemName.OVERUSE_POLICY);

                // true.ToString() is "True" and the compare ignores case, so "true" also matches.
                // Block wins over notify: with both set to "true" the value is "block", and with
                // neither true it is "normal".
                if (templateItemsData.ContainsKey("overuse_block") && string.Compare(templateItemsData["overuse_block"],true.ToString(),true) == 0)
                    overuseItem.Value = "block";
                else if (templateItemsData.ContainsKey("overuse_notify") && string.Compare(templateItemsData["overuse_notify"], true.ToString(), true) == 0)
                    overuseItem.Value = "notify";
                else
                    overuseItem.Value = "normal";

                // The keys are removed only on success. If the name check or any other step
                // throws, both keys stay and reach the generic loop.
                templateItemsData.Remove("overuse_block");
                templateItemsData.Remove("overuse_notify");

                return overuseItem;

            }
            catch (SilentException e)
            {
                DumpEnv.addDebug(e.Message);
                return null;
            }
            catch (Exception e)
            {
                DumpEnv.addWarning("Could no backup overuse template item'");
                DumpEnv.ignoreException(e);
                return null;
            }
        }

        private LogRotation getLogRotation(Dictionary<string, string> templateItems)
        {
            // A missing key gives null, and the dictionary is left unchanged.
            if (!templateItems.ContainsKey("logrotation_id")) return null;
            string id = templateItems["logrotation_id"];
            LogRotation logrotation = null;
            // An empty id or "0" means no log rotation: null is returned, but the key is still
            // removed.
            if (!string.IsNullOrEmpty(id) && id != "0")
                logrotation = DumpAgent.DumpersFactory.LogRotationDumper.getLogRotation(id);

            templateItems.Remove("logrotation_id");
            return logrotation;
        }

        private IpPool getIpPool(Dictionary<string, string> templateItems)
        {
            // Without tmpl_pool_id the template gets no pool and the dictionary is left unchanged.
            if (! templateItems.ContainsKey("tmpl_pool_id"))
                return null;

            List<Ip> ips = new List<Ip>();
            String query = @"SELECT ip_addresses.`ip_address`, ip_pool.`type` FROM ip_pool   LEFT JOIN ip_addresses ON ip_pool.`ip_address_id` = ip_addresses.`id`   WHERE ip_pool.`id` = ?";
            using (PSASQLRecordSet rsIpPool = Db.query(query, templateItems["tmpl_pool_id"]))
            {
                while (rsIpPool.next())
                {
                    Ip ip = new Ip();
                    // Column 0 is the address from the left join and column 1 is the pool type. An
                    // exception here leaves getIpPool, and fillTemplateData logs it for the whole
                    // template.
                    ip.ipAddress = new CIpAddress(IPAddress.Parse(rsIpPool[0]));
                    ip.ipType = new IpTypeEntity(rsIpPool[1]);
                    ips.Add(ip);
                }
            }

            IpPool ipPool = null;
            // A pool id that matches no rows gives a null pool rather than an empty one, and the
            // key is removed either way.
            if (ips.Count > 0)
                ipPool = new IpPool { ip = ips.ToArray() };

            templateItems.Remove("tmpl_pool_id");

            return ipPool;
        }

        private CBoolean getSharedValue(Dictionary<string, string> templateItems)
        {
            CBoolean shared = null;
            if (templateItems.ContainsKey("shared_template"))
            {
                // The raw stored text is handed to CBoolean unchanged, and the key is removed so
                // it is not also emitted as an item.
                shared = new CBoolean(templateItems["shared_template"], false);
                templateItems.Remove("shared_template");
            }
            return shared;
        }

        //Checks if specified name of TemplateItem is allowed to add to a template in PSA 9
        protected virtual void checkTemplateItemNameAllowed(TemplateType type, TemplateItemName name)
        { }

        /// <summary>
        /// Adds, if supported, PHP handler settings ( 'fpm_process_idle_timeout' and 'fpm_max_requests' ) to report about corresponding
        /// errors, when restoring this template.
        /// </summary>
        /// <param name="type">Type of processed template (Reseller/Client/Domain).</param>
        /// <param name="templateItems">List of recovered template items.</param>
        /// <param name="templateItemsData">List of the settings of processed template read from the database.</param>
        protected virtual void addPhpHandlerSettings(TemplateType type,
            List<TemplateItem> templateItems,
            Dictionary<string, string> templateItemsData)
        {
            // Both settings are handled here rather than in the generic loop. Their keys are taken
            // out of the dictionary whether or not an item is produced.
            TemplateItemName[] phpHandlerNameGroup = {TemplateItemName.FPM_MAX_REQUESTS, TemplateItemName.FPM_PROCESS_IDLE_TIMEOUT};

            foreach (TemplateItemName itemName in phpHandlerNameGroup)
            {
                // The settings are stored under the lower-case form of the enum name.
                string storedName = itemName.ToString().ToLowerInvariant();
                if (templateItemsData.ContainsKey(storedName))
                {
                    string itemValue = templateItemsData[storedName];
                    // The key is removed before the empty check, so an empty stored value yields
                    // no item here and no duplicate from the generic loop either.
                    templateItemsData.Remove(storedName);

                    if(! String.IsNullOrEmpty(itemValue))
                    {
                        try
                        {
                            // Only a SilentException is caught here. Any other exception goes up
                            // through fillTemplate to fillTemplateData, which logs it for the
                            // whole template.
                            checkTemplateItemNameAllowed(type, itemName);

                            TemplateItem item = new TemplateItem(itemValue);
                            item.name = new TemplateItemNameEntity(itemName);
                            templateItems.Add(item);
                        }
                        catch (SilentException e)
                        {
                            DumpEnv.addDebug(e.Message);
                        }
                    }
                }   // if (templateItemsData.ContainsKey)
            }   // foreach (TemplateItemName itemName in phpHandlerNameGroup)
        }   // protected virtual void addPhpHandlerSettings ( TemplateType type, ...
    }   // public class TemplateDumper
}   

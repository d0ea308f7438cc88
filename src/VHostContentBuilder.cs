/*
 * Adds a domain's virtual host directory to the backup content and reuses it for later
 * subdirectories. AddDomainVhost adds the whole vhost directory once and records its root path and
 * content id in a static map keyed by domain name. AddDomainVhostDir then attaches a reference
 * into that recorded content for any directory at or under the root, instead of adding the
 * directory again; other directories are added in full. The map is shared by every instance until
 * ResetCache replaces it. In deferred content mode AddDomainVhost does nothing and
 * AddDomainVhostDir adds directories remotely without using the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using psadumpagent;
using psadumpschema;
using System.IO;

namespace psa9dumpagent
{
    public class VHostContentBuilder : ContentBuilder
    {
        public VHostContentBuilder(PsaDumpagent dumpAgent) : base(dumpAgent.DumpEnv, dumpAgent.FsCreator) { }

        public static void ResetCache()
        {
            // Replacing the static map drops every recorded root, so later AddDomainVhostDir calls
            // add directories in full until AddDomainVhost records roots again.
            s_domainVhost = new Dictionary<string, DomainContent>();
        }
        protected static Dictionary<string,DomainContent> s_domainVhost = new Dictionary<string,DomainContent>();

        protected class DomainContent
        {
            public DomainContent(String RootPath, Cid domainVhost)
            {
                this.RootPath = RootPath;
                this.domainVhost = domainVhost;
            }
            public String RootPath;
            public Cid domainVhost;
        }

        public virtual void AddDomainVhost(Site domain, Phosting phosting, string vhostPath)
        {
            m_dumpEnv.addDebug("Add virtual host content");
            if (m_dumpEnv.Params.m_deferredContentMode)
                return;

            // GetFiles returns full paths, and the loop below reduces them to bare file names.
            // Those names, plus "statistics", are passed as the last argument of
            // AddDirectoryToContent.
            var protectedDirs = new List<String>(Directory.GetFiles(vhostPath, "*.Security"));
            for (int i = 0; i < protectedDirs.Count; i++)
                protectedDirs[i] = Path.GetFileName(protectedDirs[i]);

            protectedDirs.Add("statistics");

            AddDirectoryToContent(phosting, Types.CidType.DomainVhost, vhostPath,
                                       phosting, "vhost", null, protectedDirs.ToArray());
            try
            {
                // Dictionary.Add throws on a domain name already present. That is caught below, so
                // the first recorded root and content id stay in effect for that domain.
                s_domainVhost.Add(domain.name, new DomainContent(vhostPath, GetCidByType(phosting, Types.CidType.DomainVhost)));
            }
            catch (ArgumentException)
            {
                m_dumpEnv.addDebug(String.Format("Directory '{0}' already added to domain Vhosts", vhostPath));
            }
        }

        public virtual void AddDomainVhostDir(Site domain, object Object, Types.CidType cidType, string directoryToBackup, object Owner, string filePrefix)
        {
            if (m_dumpEnv.Params.m_deferredContentMode)
            {
                // In deferred mode the map is never consulted and the Owner and filePrefix
                // arguments are not passed on.
                AddDirectoryToContentRemote(Object, cidType, directoryToBackup, null, null);
                return;
            }

            if (s_domainVhost.ContainsKey(domain.name))
            {
                DomainContent domainVhost = s_domainVhost[domain.name];

                // Only the root itself or a path inside it matches, so "/v/ab" is not under root "/v/a".
                if (domainVhost.domainVhost != null && domainVhost.RootPath != null && (directoryToBackup == domainVhost.RootPath
                    || directoryToBackup.StartsWith(domainVhost.RootPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)))
                {
                    m_dumpEnv.addDebug(String.Format("Add reffed Cid '{0}'", cidType), directoryToBackup);
                    // The root prefix is cut off to form the relative path. For example, with root
                    // "/v/a" the directory "/v/a/httpdocs" becomes "/httpdocs", and the root
                    // itself becomes "".
                    AddCidToObjectContent(Object, domainVhost.domainVhost.GetRefCid(cidType, directoryToBackup.Substring(domainVhost.RootPath.Length)
                                                                                 ));
                    return;
                }
            }

            // Reached when the domain has no recorded root, when the recorded entry lacks a root
            // or content id, or when the directory lies outside the root.
            AddDirectoryToContent(Object, cidType, directoryToBackup, Owner, filePrefix);
        }
    }
}

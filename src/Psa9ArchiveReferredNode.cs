/*
 * Archive node for content that may already be in the dump under another owner. Before appending a
 * file or directory it asks the owner's ArchiveNodeWithHistory for an already added path. On a hit
 * it attaches a reference cid to the referred owner instead of archiving again; otherwise it falls
 * back to the normal append. Appending with ignored directories is not available.
 */
using System;
using psadumpschema;
using psadumpschema.Types;
using psadumpagent;

namespace psa9dumpagent
{
    /// <summary>
    /// Appends some objects been already archived 
    /// </summary>
    public class Psa9ArchiveReferredNode : Psa9ArchiveNode
    {
        ArchiveNodeWithHistory m_ownerContentNode;
        EmptyDumpObject        m_referredContentOwner;

        public Psa9ArchiveReferredNode(ArchiveNodeWithHistory ownerContentNode, EmptyDumpObject referredContentOwner,
            CidType cidType, DumpEnv env, bool cacheFiles, bool saveXml)
            : base(referredContentOwner, cidType, env, cacheFiles, saveXml)
        {
            DumpEnv.addDebug("Psa9ArchiveReferredNode.ctor");
            m_referredContentOwner = referredContentOwner;
            m_ownerContentNode = ownerContentNode;
        }


        protected override void doAppendDir(string arcName, string dirName)
        {
            DumpEnv.addDebug("Psa9ArchiveReferredNode.doAppendDir", dirName);
            // A null result means the path was not archived before.
            string alreadyAddedName = m_ownerContentNode.GetAlreadyAddedOwner(dirName);
            if (alreadyAddedName != null)
            {
                DumpEnv.addDebug("Get CID from cache", alreadyAddedName);
                Cid cid = m_ownerContentNode.GetCidByPath(alreadyAddedName);
                // The remainder after alreadyAddedName's length, with trailing separators trimmed,
                // is passed to GetRefCid; for alreadyAddedName "/data/site" and dirName
                // "/data/site/img/" that is "/img".
                m_referredContentOwner.addCidToObjectContent(m_referredContentOwner.ContentOwner,
                cid.GetRefCid(m_cidType, dirName.Substring(alreadyAddedName.Length).TrimEnd(
                System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar)));
            }
            else
            {
                DumpEnv.addDebug("CID was not found in cache", alreadyAddedName);
                base.appendDir(arcName, dirName);
            }

        }

        protected override void doAppendFile(string arcName, string fileName)
        {
            DumpEnv.addDebug("Psa9ArchiveReferredNode.doAppendFile", fileName);
            string alreadyAddedName = m_ownerContentNode.GetAlreadyAddedOwner(fileName);
            if (alreadyAddedName != null)
            {
                DumpEnv.addDebug("Get CID from cache", alreadyAddedName);
                Cid cid = m_ownerContentNode.GetCidByPath(alreadyAddedName);
                // Same lookup as doAppendDir, with the file path's remainder passed to GetRefCid.
                m_referredContentOwner.addCidToObjectContent(m_referredContentOwner.ContentOwner,
                cid.GetRefCid(m_cidType, fileName.Substring(alreadyAddedName.Length).TrimEnd(
                System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar)));
            }
            else
            {
                DumpEnv.addDebug("CID was not found in cache", alreadyAddedName);
                base.appendFile(arcName, fileName);
            }
        }

        protected override void doAppendDirEx(string arcName, string dirName, string[] ignoreDirs)
        {
            // Always throws, so callers that pass ignored directories cannot use this node.
            throw new NotSupportedException();
        }
    }
}

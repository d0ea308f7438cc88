/*
 * Attaches content ids (Cid) to dump objects through a public field named content, found by
 * reflection, so it works on any object type that declares that field. Each Add*ToContent path
 * asks the agent's FsCreator for a directory and content file name and hands the source to
 * DumpEnv.AddToRepository or CreateCid. It then merges the returned Cid into the object's content
 * with AddCidToObjectContent. The Add*Cid variants stop after the repository step and return the
 * Cid unattached. Merging keeps one entry per content file name within a cid type, updating sizes
 * instead of duplicating files.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using psadumpschema;
using psadumpschema.Types; 
using psadumpagent;

namespace psa9dumpagent
{
    public class ContentBuilder
    {
        /// <summary>
        /// Agent whose FsCreator supplies dump paths and whose DumpEnv stores content and receives
        /// error reports; set once in the constructor.
        /// </summary>
        protected readonly PsaDumpagent m_dumpAgent;

        public ContentBuilder(PsaDumpagent dumpAgent)
        {
            m_dumpAgent = dumpAgent;
        }

        /// <summary>
        /// Returns the first cid in the object's content whose type equals cidType, or null when
        /// there is no content, no cid array or no match; a type without a content field is
        /// reported through onError rather than thrown.
        /// </summary>
        public Cid GetCidByType(object Object, CidType cidType) 
        {
            if (Object == null)
            {
                throw new ArgumentNullException("Object");
            }
            FieldInfo objectContentField = Object.GetType().GetField("content");
            if (objectContentField == null)
            {
                m_dumpAgent.DumpEnv.onError(string.Format("Could not backup content. Object '{0}' has no content field",
                    Object.GetType().ToString()));                
                return null;
            }
            Content content = objectContentField.GetValue(Object) as Content;
            if (content == null || content.cid == null)
            {
                return null;
            }
            foreach (Cid cid in content.cid)
            {
                if (cidType == cid.type.Value)
                {
                    return cid;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false only when the object's type has no content field; otherwise the cid is
        /// merged in and true is returned.
        /// </summary>
        public bool AddCidToObjectContent(object Object, Cid cidToAdd)
        {
            if (Object == null)
            {
                throw new ArgumentNullException("Object");
            }
            if (cidToAdd == null)
            {
                throw new ArgumentNullException("cidToAdd");
            }
            FieldInfo objectContentField = Object.GetType().GetField("content");
            if (objectContentField == null)
            {
                m_dumpAgent.DumpEnv.onError(string.Format("Could not backup content. Object '{0}' has no content field",
                    Object.GetType().ToString()));                
                return false;
            }
            Content content = objectContentField.GetValue(Object) as Content;
            // A null content is replaced by a new Content written back into the field, so the
            // merged array is stored on the object itself.
            if (content == null)
            {
                content = new Content();
                objectContentField.SetValue(Object, content);
            }
            content.cid = mergeExistentCidsWithCidToAdd(cidToAdd, content).ToArray();
            return true;
        }

        /// <summary>
        /// Builds the new cid list by keeping every existing cid in order. In existing cids of
        /// cidToAdd's type, a file whose Value matches one of cidToAdd's files takes the new size
        /// and leaves the pending set. Example: cidToAdd of type T with files a and b, and an
        /// existing T cid with a, gives a the new size and appends cidToAdd holding only b. If
        /// every file matched, cidToAdd is not appended at all.
        /// </summary>
        static List<Cid> mergeExistentCidsWithCidToAdd(Cid cidToAdd, Content content)
        {
            if (cidToAdd == null)
            {
                throw new ArgumentNullException("cidToAdd");
            }            
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            // Keyed by file Value; if cidToAdd names the same file twice, the later entry wins.
            Dictionary<string, ContentFile> newCidDumps = new Dictionary<string, ContentFile>(cidToAdd.ContentFile.Length);
            foreach (ContentFile contentFile in cidToAdd.ContentFile)
            {
                newCidDumps[contentFile.Value] = contentFile;
            }
            List<Cid> newContentValue = new List<Cid>();
            if (content.cid != null)
            {
                foreach (Cid newContentCid in content.cid)
                {
                    if (cidToAdd.type.Value == newContentCid.type.Value)
                    {
                        foreach (ContentFile newContentContentFile in newContentCid.ContentFile)
                        {
                            if (newCidDumps.ContainsKey(newContentContentFile.Value))
                            {
                                newContentContentFile.size = newCidDumps[newContentContentFile.Value].size;
                                newCidDumps.Remove(newContentContentFile.Value);
                            }
                        }
                    }
                    newContentValue.Add(newContentCid);
                }
            }
            if (newCidDumps.Count > 0)
            {
                // cidToAdd is modified in place so that it carries only the files not already
                // present.
                cidToAdd.ContentFile = new List<ContentFile>(newCidDumps.Values).ToArray();
                newContentValue.Add(cidToAdd);
            }
            return newContentValue;
        }

        public bool AddDirectoryToContent(object Object, CidType cidType, string directoryToBackup, 
            object Owner, string filePrefix)
        {
            return AddDirectoryToContent(Object, cidType, directoryToBackup, Owner, filePrefix, null);
        }

        /// <summary>
        /// Stores the directory under the Owner's dump path and content file name, but attaches the
        /// resulting cid to Object, so one object's content can live beside its owner. Returns
        /// false when the repository returns no cid or Object has no content field. include is
        /// passed straight to AddToRepository.
        /// </summary>
        public bool AddDirectoryToContent(object Object, CidType cidType, string directoryToBackup, 
            object Owner, string filePrefix, string[] include)
        {
            if (Object == null)
            {
                throw new ArgumentNullException("Object");
            }
            if (directoryToBackup == null)
            {
                throw new ArgumentNullException("directoryToBackup");
            }            
            if (Owner == null)
            {
                throw new ArgumentNullException("Owner");
            }
            if (filePrefix == null)
            {
                throw new ArgumentNullException("filePrefix");
            }
            string domDir = m_dumpAgent.FsCreator.GetObjectPath(Owner);
            string contentFile = m_dumpAgent.FsCreator.GetObjectContentFileName(Owner, filePrefix, string.Empty, false);
            Cid cid = m_dumpAgent.DumpEnv.AddToRepository(cidType, directoryToBackup, domDir, contentFile, include);
            if (cid != null)
            {
                return AddCidToObjectContent(Object, cid);
            }
            return false;
        }

        public Cid AddDirectoryCid(object Object, CidType cidType, string directoryToBackup, string filePrefix)
        {
            return AddDirectoryCid(Object, cidType, directoryToBackup, filePrefix, null);
        }

        /// <summary>
        /// Unlike AddDirectoryToContent, both the path and the file name come from Object, and the
        /// cid is returned without being attached, so the caller decides where it goes. A null
        /// return from the repository is passed through.
        /// </summary>
        public Cid AddDirectoryCid(object Object, CidType cidType, string directoryToBackup, string filePrefix, string[] include)
        {
            if (Object == null)
            {
                throw new ArgumentNullException("Object");
            }
            if (directoryToBackup == null)
            {
                throw new ArgumentNullException("directoryToBackup");
            }            
            if (filePrefix == null)
            {
                throw new ArgumentNullException("filePrefix");
            }
            string domDir = m_dumpAgent.FsCreator.GetObjectPath(Object);
            string contentFile = m_dumpAgent.FsCreator.GetObjectContentFileName(Object, filePrefix, string.Empty, false);
            return m_dumpAgent.DumpEnv.AddToRepository(cidType, directoryToBackup, domDir, contentFile, include);            
        }

        /// <summary>
        /// File counterpart of AddDirectoryCid, with no include filter.
        /// </summary>
        public Cid AddFileCid(object Object, CidType cidType, string fileToBackup, string filePrefix)
        {
            if (Object == null)
            {
                throw new ArgumentNullException("Object");
            }
            if (fileToBackup == null)
            {
                throw new ArgumentNullException("fileToBackup");
            }
            if (filePrefix == null)
            {
                throw new ArgumentNullException("filePrefix");
            }
            string domDir = m_dumpAgent.FsCreator.GetObjectPath(Object);
            string contentFile = m_dumpAgent.FsCreator.GetObjectContentFileName(Object, filePrefix, string.Empty, false);
            return m_dumpAgent.DumpEnv.AddToRepository(cidType, fileToBackup, domDir, contentFile, null);
        }

        /// <summary>
        /// File counterpart of AddDirectoryToContent: stored under Owner's path, attached to
        /// Object.
        /// </summary>
        public bool AddFileToContent(object Object, CidType cidType, string fileToBackup, object Owner, string filePrefix)
        {
            if (Object == null)
            {
                throw new ArgumentNullException("Object");
            }
            if (fileToBackup == null)
            {
                throw new ArgumentNullException("fileToBackup");
            }
            if (Owner == null)
            {
                throw new ArgumentNullException("Owner");
            }
            if (filePrefix == null)
            {
                throw new ArgumentNullException("filePrefix");
            }
            string domDir = m_dumpAgent.FsCreator.GetObjectPath(Owner);
            string contentFile = m_dumpAgent.FsCreator.GetObjectContentFileName(Owner, filePrefix, string.Empty, false);
            Cid cid = m_dumpAgent.DumpEnv.AddToRepository(cidType, fileToBackup, domDir, contentFile, null);
            if (cid != null)
            {
                return AddCidToObjectContent(Object, cid);
            }
            return false;
        }

        /// <summary>
        /// Writes each string as a line to a temporary file, stores that file through
        /// AddFileToContent and deletes it afterwards, even if storing throws. Owner and filePrefix
        /// are checked only inside AddFileToContent, so a null there throws after the temp file is
        /// written; the finally block still removes it.
        /// </summary>
        public bool AddStringDataToContent(object Object, CidType cidType, string[] data, object Owner, string filePrefix)
        {
            if (Object == null)
            {
                throw new ArgumentNullException("Object");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            bool res;
            string fileToBackup = CommonEnv.GetTempFileName();
            try
            {
                using (StreamWriter sw = new StreamWriter(fileToBackup))
                {
                    foreach (string line in data)
                    {
                        sw.WriteLine(line);
                    }
                }
                res = AddFileToContent(Object, cidType, fileToBackup, Owner, filePrefix);
            }
            finally
            {                
                // A failed delete is handed to ignoreException so it cannot replace the result or
                // an exception already in flight.
                try
                {
                    File.Delete(fileToBackup);
                }
                catch (Exception ex)
                {
                    m_dumpAgent.DumpEnv.ignoreException(ex);
                }
            }
            return res;            
        }

        /// <summary>
        /// Copies an archive into the dump as it is, under the owner's path and content file name
        /// with the given extension, and attaches its cid to Object.
        /// </summary>
        public Cid PutFile(object Object, CidType cidType, string file, string extension, object Owner, string filePrefix)
        {
            string domDir = m_dumpAgent.FsCreator.GetObjectPath(Owner);
            string contentFile = m_dumpAgent.FsCreator.GetObjectContentFileName(Owner, filePrefix, extension, false);
            // Creates the target directory first so the copy does not fail on a missing folder;
            // the copy overwrites an existing file of the same name.
            Directory.CreateDirectory(Path.Combine(m_dumpAgent.DumpEnv.DumpDir, domDir));
            File.Copy(file, Path.Combine(m_dumpAgent.DumpEnv.DumpDir, domDir, contentFile), true);
            Cid cid = m_dumpAgent.DumpEnv.CreateCid(cidType, domDir, contentFile);
            // The bool result is not checked: the cid is returned even if Object has no content
            // field.
            AddCidToObjectContent(Object, cid);
            return cid;
        }

        /// <summary>
        /// Attaches a cid for content left on the source server (deferred content mode): it names
        /// the object's content file, with size 0, and nothing is stored in the dump.
        /// </summary>
        public bool AddRemoteStub(object Object, CidType cidType)
        {
            Cid cid = new Cid();
            cid.type = new CidTypeEntity(cidType);
            cid.path = m_dumpAgent.FsCreator.GetObjectPath(Object);
            // The cidType name is used as the file prefix, Object supplies both path and name, and
            // no repository call is made.
            cid.ContentFile = new ContentFile[] { new ContentFile { Value = m_dumpAgent.FsCreator.GetObjectContentFileName(Object, cidType.ToString(), string.Empty, false) } };
            // If Object already holds a cid of this type naming the same file, no second cid is
            // added.
            return AddCidToObjectContent(Object, cid);
        }
    }
}

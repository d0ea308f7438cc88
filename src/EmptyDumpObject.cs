/*
 * Provides a dump object whose dump step does nothing and which only attaches files, directories
 * and content ids to backup content under a fixed file prefix. Content is stored against
 * ContentOwner, which falls back to Owner when no separate content owner was given. The ids
 * created by AddDirectoryCid are also linked into Owner's object content.
 */
using System;
using psadumpagent;
using psadumpschema;
using psadumpschema.Types;

namespace psa9dumpagent
{
    public sealed class EmptyDumpObject : PSADumpObject
    {
        #region Properties
		string m_filePrefix;
		object m_contentOwner;
		public string FilePrefix
		{
			get { return m_filePrefix; }
		}
		#endregion

        #region constructor
		public EmptyDumpObject(Psa9DumpAgent dumpAgent, object owner, string filePrefix) : base(dumpAgent, owner)
		{
			m_filePrefix = filePrefix;
		}

        /// <summary>
        /// Passing null as contentOwner behaves like the three-argument constructor, because
        /// ContentOwner then resolves to Owner.
        /// </summary>
        public EmptyDumpObject(Psa9DumpAgent dumpAgent, object owner, object contentOwner, string filePrefix)
            : base(dumpAgent, owner)
		{
            m_filePrefix = filePrefix;
            m_contentOwner = contentOwner;
		}
        #endregion

        #region content filling
        public void AddFileToContent(CidType cidType, String fileToBackup)
		{
            addFileToContent(ContentOwner, cidType, fileToBackup, Owner, m_filePrefix);
		}

		public void AddFileToContent(CidType cidType, String arcName, String fileToBackup)
		{
		    addFileToContent(ContentOwner, cidType, fileToBackup, Owner, m_filePrefix);
		}

		public void AddDirectoryToContent(CidType cidType, String directoryToBackup)
		{
			addDirectoryToContent(ContentOwner, cidType, directoryToBackup, Owner, m_filePrefix);
		}

		public void AddDirectoryToContent(CidType cidType, String directoryToBackup, String[] includeDirs, String[] excludeDirs)
		{
			addDirectoryToContent(ContentOwner, cidType, directoryToBackup, Owner, m_filePrefix, includeDirs, excludeDirs);
		}

		/// <summary>
		/// Builds the directory id under ContentOwner and then records it in Owner's object
		/// content, so with a separate content owner the data and the reference sit on different
		/// objects.
		/// </summary>
		public Cid AddDirectoryCid(CidType cidType, String directoryToBackup)
		{
            Cid resultCid = addDirectoryCid(ContentOwner, cidType, directoryToBackup, m_filePrefix);
			addCidToObjectContent(Owner, resultCid);
			return resultCid;
		}

		public Cid AddDirectoryCid(CidType cidType, String directoryToBackup, String[] includeDirs, String[] excludeDirs)
		{
            Cid resultCid = addDirectoryCid(ContentOwner, cidType, directoryToBackup, m_filePrefix, includeDirs, excludeDirs);
			addCidToObjectContent(Owner, resultCid);
			return resultCid;
		}
        #endregion
        #region Content owner
        /// <summary>
        /// The fallback is evaluated on every read, so every Add method targets Owner unless a
        /// non-null content owner was passed in.
        /// </summary>
        public object ContentOwner
        {
            get
            {
                if (m_contentOwner == null)
                    return Owner;
                return m_contentOwner;
            }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Left empty, because this object contributes content only through the Add methods.
        /// </summary>
        public override void dump()
		{
		}
        #endregion

    }
}

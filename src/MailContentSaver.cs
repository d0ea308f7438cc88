/*
 * Collects mailbox names for one mail system and backs up their mail content on a background
 * thread. In deferred mode it only adds a remote stub; otherwise it runs the external mail backup
 * into a temporary zip. The zip is stored as one content id on the mail system, and each mailbox
 * gets a reference id into it. Callers add names, call Run, then WaitFor, which blocks on an
 * auto-reset event until Run or the worker releases it. Failures are logged as warnings, not
 * thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;

using psadumpschema;
using psadumpschema.Types;

using psadumpagent;

namespace psa9dumpagent
{
	public sealed class MailContentSaver : MailContentCommon
	{
        #region Fields
        DumpEnv m_dumpEnv;
        ContentBuilder m_contentBuilder;
        AutoResetEvent m_waitObject = new AutoResetEvent(false);
        Mailsystem m_mailSystem;
        Site m_domain;
        bool m_runCalled;
        bool m_runned;
        #endregion

		#region Constructors
		public MailContentSaver(string logDir, DumpEnv env, ContentBuilder contentBuilder, 
            Mailsystem mailSystem, Site domain)
            : base(logDir, env)
		{
            m_dumpEnv = env;
            m_contentBuilder = contentBuilder;
            m_mailSystem = mailSystem;
            m_domain = domain;
		}
		#endregion

        #region Methods
		protected override void WriteDomainElementAttributes(string domainName, XmlWriter writer)
		{
			writer.WriteAttributeString("Name", GetRealDomainName(domainName));
			writer.WriteAttributeString("Storedname", domainName);
		}

		/// <summary>
		/// A name that compares equal to one already added is reported as an error and is not added
		/// again.
		/// </summary>
		public void AddMailName(string domainName, string mailName, string password, MailBox mailBox)
		{
			MailNameArc mn = new MailNameArc(domainName, mailName, password, mailBox);
			if (!m_mailNames.Contains(mn))
			{
				m_mailNames.Add(mn);
				m_env.addDebug(String.Format("Mailname '{0}' added to mail content backuping config", mn));
			}
			else
				m_env.addError(String.Format("The mail name '{0}' has been already added to mail content backup", mn));
		}

        /// <summary>
        /// With no mail names, no thread is started and the event is set at once, so a following
        /// WaitFor returns immediately.
        /// </summary>
        public void Run()
        {
            m_runCalled = true;
            if (m_mailNames.Count == 0) {
                m_waitObject.Set();
                return;
            }

            new Thread(new ThreadStart(WorkingTask)) { IsBackground = true }.Start();
        }
        /// <summary>
        /// Each run sets the auto-reset event once, so only one WaitFor call is released; a second
        /// call after that would block.
        /// </summary>
        public void WaitFor()
        {
            m_waitObject.WaitOne();
        }

        public bool Runned
        {
            get { return m_runned; }
        }
        public bool RunCalled
        {
            get { return m_runCalled;}
        }
        #endregion

        #region Implementation

        void WorkingTask()
        {
            // Runned is true only while this method runs, and the outer finally clears it even
            // when the backup fails and returns early.
            m_runned = true;
            try
            {
                m_env.addDebug("Mail content backup started");

                // In deferred mode only a stub is added, then waiters are released.
                if (m_dumpEnv.Params.m_deferredContentMode)
                {
                    m_env.addDebug("Adding stub for remote mail content");
                    m_contentBuilder.AddRemoteStub(m_mailSystem, CidType.MAILBOXCONTENT);
                    m_waitObject.Set();
                }
                else
                {
                    m_waitObject.Reset();
                    string archName = CommonEnv.GetTempFileName();
                    try
                    {
                        m_env.addDebug(String.Format("Backuping mail content to file: {0}", archName));
                        // The handler is attached to a static event before the backup starts and
                        // detached in finally. Removing it with a new delegate works because
                        // delegates to the same method and instance compare equal.
                        PSAMailBackupRestoreStarter.OnReadingStreamError += new PSAMailBackupRestoreStarter.ErrorEventHandler(PSAMailBackupRestoreStarter_OnReadingStreamError);
                        PSAMailBackupRestoreStarter.StartMailContentBackup("Mail content saving", GetAccountsStr(), LogDir, archName);

                        PSAMailBackupRestoreStarter.WaitForTerminate(new TaskProgressProxy(m_env));

                        // The temporary archive handed to PutFile is deleted in finally, whether
                        // or not this block succeeds.
                        Cid mailSystemCid = m_contentBuilder.PutFile(m_mailSystem, CidType.MAILBOXCONTENT, archName, ".zip", m_domain, "domainmail");
                        string mailName;
                        foreach (MailNameArc mn in m_mailNames)
                        {
                            mailName = String.Format("{0}@{1}", mn.UserName, mn.DomainName);
                            m_contentBuilder.AddCidToObjectContent(mn.MailBox, mailSystemCid.GetRefCid(CidType.MAILBOX, mailName));
                        }
                    }
                    catch (Exception e)
                    {
                        // On failure, mailboxes after the point of error get no reference and
                        // "finished" is not logged. The finally block still deletes the file,
                        // detaches the handler and releases waiters.
                        riseOnError(e);
                        return;
                    }
                    finally
                    {
                        if (File.Exists(archName))
                            File.Delete(archName);
                        PSAMailBackupRestoreStarter.OnReadingStreamError -= new PSAMailBackupRestoreStarter.ErrorEventHandler(PSAMailBackupRestoreStarter_OnReadingStreamError);
                        m_waitObject.Set();
                    }
                }
                m_env.addDebug("Mail content backup finished");
            }
            finally
            {
                m_runned = false;
            }
        }

        /// <summary>
        /// Writes the full exception text at debug level and only the message as a warning.
        /// </summary>
        void riseOnError(Exception ex)
        {
            m_env.addDebug("Mail content backup failed with error", ex.ToString());
            m_env.addWarning("Mail content backup failed with error", ex.Message);
        }

        void PSAMailBackupRestoreStarter_OnReadingStreamError(Exception ex)
        {
            riseOnError(ex);
        }

        public override void Clean()
        {
            m_mailSystem = null;
            base.Clean();
        }
        #endregion

        #region MailNameArc
        class MailNameArc : MailName
        {
            #region Fields
            MailBox m_mailBox;
            #endregion
            #region Properties
            public MailBox MailBox
            {
                get { return m_mailBox; }
            }
            #endregion
            #region Constructors
            public MailNameArc(string domainName, string userName, string password, MailBox mailBox)
                : base(domainName, userName, password)
            {
                // A mailbox is required because the worker adds each reference id to it.
                if (mailBox == null)
                    throw new ArgumentNullException("mailBox");
                m_mailBox = mailBox;
            }
            #endregion
        }
        #endregion
    }
}

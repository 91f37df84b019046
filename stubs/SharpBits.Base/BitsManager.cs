/******************************************************************************
    Stand-in for the SharpBits.Base library, a wrapper over the Windows
    Background Intelligent Transfer Service (BITS), which no package
    registry serves and which this machine does not have.

    It holds only the types and members that LiveUpdate, StatCheck and
    BG_AUTH_CREDENTIALS use, and really downloads: the jobs are one list
    shared by every BitsManager (BITS is one service for the machine), and a
    resumed job fetches its file over HTTP with HttpWebRequest (so the proxy
    setting applies) into a temporary file beside the destination.

    State: Suspended -> Connecting -> Transferring -> Transferred,
           or Error on an HTTP or network failure;
           Canceled after Cancel, Acknowledged after Complete.
******************************************************************************/
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace SharpBits.Base
{
    public enum JobType
    {
        Download
    }

    public enum JobPriority
    {
        ForeGround
    }

    public enum JobState
    {
        Connecting,
        Transferring,
        Suspended,
        Error,
        TransientError,
        Transferred,
        Acknowledged,
        Canceled
    }

    /* BG_AUTH_CREDENTIALS (UpgradeTool) holds these: nothing reads them */
    public enum BG_AUTH_TARGET
    {
    }

    public enum BG_AUTH_SCHEME
    {
    }

    public struct BG_BASIC_CREDENTIALS
    {
    }

    public class BitsJobs : Dictionary<Guid, BitsJob>
    {
    }

    public class BitsManager
    {
        /// <summary>
        /// One static list per process, so jobs vanish when the process ends; real BITS keeps jobs
        /// across processes and restarts.
        /// </summary>
        private static readonly BitsJobs g_Jobs = new BitsJobs();

        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            BitsJob oJob = new BitsJob(displayName);
            lock (g_Jobs)
            {
                g_Jobs.Add(oJob.JobId, oJob);
            }
            return oJob;
        }

        public BitsJobs EnumJobs()
        {
            BitsJobs oJobs = new BitsJobs();
            lock (g_Jobs)
            {
                foreach (KeyValuePair<Guid, BitsJob> oPair in g_Jobs)
                {
                    oJobs.Add(oPair.Key, oPair.Value);
                }
            }
            return oJobs;
        }

        internal static void RemoveJob(BitsJob oJob)
        {
            lock (g_Jobs)
            {
                g_Jobs.Remove(oJob.JobId);
            }
        }
    }

    public class JobProgress
    {
        internal ulong m_BytesTotal;
        internal ulong m_BytesTransferred;

        public ulong BytesTotal
        {
            get { return this.m_BytesTotal; }
        }

        public ulong BytesTransferred
        {
            get { return this.m_BytesTransferred; }
        }
    }

    public class BitsJob
    {
        internal readonly Guid JobId = Guid.NewGuid();
        private readonly string m_szDisplayName;
        private readonly JobProgress m_Progress = new JobProgress();
        private readonly ManualResetEvent m_Resumed = new ManualResetEvent(false);
        private JobState m_State = JobState.Suspended;
        private bool m_bConnected = false;
        private string m_szRemoteName = string.Empty;
        private string m_szLocalName = string.Empty;
        private HttpWebRequest m_Request = null;
        private Thread m_Thread = null;

        internal BitsJob(string szDisplayName)
        {
            this.m_szDisplayName = szDisplayName;
        }

        public string DisplayName
        {
            get { return this.m_szDisplayName; }
        }

        /// <summary>
        /// Stored only; the transfer never reads it, unlike BITS, which schedules by priority.
        /// </summary>
        public JobPriority Priority { get; set; }

        public JobState State
        {
            get { return this.m_State; }
        }

        public JobProgress Progress
        {
            get { return this.m_Progress; }
        }

        private string TempName
        {
            get { return this.m_szLocalName + ".tmp"; }
        }

        public void AddFile(string remoteName, string localName)
        {
            // A second call replaces the first file, whereas a real BITS download job can hold
            // several files.
            this.m_szRemoteName = remoteName;
            this.m_szLocalName = localName;
        }

        /// <summary>
        /// Start the transfer, or go on with a suspended one
        /// </summary>
        public void Resume()
        {
            lock (this)
            {
                // Only a suspended job starts here; real BITS Resume also restarts a job that is
                // in the Error state.
                if (this.m_State != JobState.Suspended)
                {
                    return;
                }
                this.m_State = this.m_bConnected ? JobState.Transferring : JobState.Connecting;
                this.m_Resumed.Set();
                if (this.m_Thread == null)
                {
                    this.m_Request = (HttpWebRequest)WebRequest.Create(this.m_szRemoteName);
                    this.m_Thread = new Thread(this.Transfer);
                    this.m_Thread.IsBackground = true;
                    this.m_Thread.Start();
                }
            }
        }

        public void Suspend()
        {
            lock (this)
            {
                if (this.m_State == JobState.Connecting || this.m_State == JobState.Transferring)
                {
                    this.m_State = JobState.Suspended;
                    this.m_Resumed.Reset();
                }
            }
        }

        /// <summary>
        /// Stop the transfer and delete the temporary file
        /// </summary>
        public void Cancel()
        {
            lock (this)
            {
                if (this.m_State == JobState.Acknowledged || this.m_State == JobState.Canceled)
                {
                    return;
                }
                this.m_State = JobState.Canceled;
                this.m_Resumed.Set();
            }
            if (this.m_Thread != null)
            {
                this.m_Request.Abort();
                this.m_Thread.Join();
            }
            File.Delete(this.TempName);
            BitsManager.RemoveJob(this);
        }

        /// <summary>
        /// Move the transferred file to its destination; an unfinished one is dropped
        /// </summary>
        public void Complete()
        {
            lock (this)
            {
                if (this.m_State == JobState.Acknowledged || this.m_State == JobState.Canceled)
                {
                    return;
                }
                if (this.m_State == JobState.Transferred)
                {
                    File.Delete(this.m_szLocalName);
                    File.Move(this.TempName, this.m_szLocalName);
                }
                else
                {
                    File.Delete(this.TempName);
                }
                this.m_State = JobState.Acknowledged;
            }
            BitsManager.RemoveJob(this);
        }

        private void Transfer()
        {
            try
            {
                using (HttpWebResponse oResponse = (HttpWebResponse)this.m_Request.GetResponse())
                using (Stream oInput = oResponse.GetResponseStream())
                using (FileStream oOutput = new FileStream(this.TempName, FileMode.Create, FileAccess.Write))
                {
                    lock (this)
                    {
                        this.m_Progress.m_BytesTotal = (ulong)oResponse.ContentLength;
                        this.m_bConnected = true;
                        if (this.m_State == JobState.Connecting)
                        {
                            this.m_State = JobState.Transferring;
                        }
                    }

                    byte[] aBuffer = new byte[8192];
                    int iRead = 0;
                    while (this.m_Resumed.WaitOne() && this.m_State != JobState.Canceled
                           && (iRead = oInput.Read(aBuffer, 0, aBuffer.Length)) > 0)
                    {
                        oOutput.Write(aBuffer, 0, iRead);
                        this.m_Progress.m_BytesTransferred += (ulong)iRead;
                    }
                }
                this.m_Resumed.WaitOne();
                this.SetFinalState(JobState.Transferred);
            }
            catch (Exception)
            {
                // Any failure goes straight to Error; real BITS moves network failures to
                // TransientError and retries them.
                this.SetFinalState(JobState.Error);
            }
        }

        private void SetFinalState(JobState eState)
        {
            lock (this)
            {
                if (this.m_State != JobState.Canceled)
                {
                    this.m_State = eState;
                }
            }
        }
    }
}

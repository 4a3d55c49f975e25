// Stand-in for Windows' Background Intelligent Transfer Service (BITS) and its .NET wrapper:
// a job copies its files itself on a background thread, in throttled 64 KiB blocks, and its
// manager raises OnModfication after each change, as BITS does.
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace System.Net.BITS
{
    public enum JobState { Suspended, Transferring, Transferred, Error, Acknowledged, Cancelled }

    public class JobProgress
    {
        public ulong BytesTotal { get; set; } = UInt64.MaxValue;
        public ulong BytesTransferred { get; set; }
        public uint FilesTotal { get; set; }
        public uint FilesTransferred { get; set; }
    }

    public class JobTimes
    {
        public DateTime CreationTime { get; set; }
        public DateTime ModificationTime { get; set; }
    }

    public class JobModificationEventArgs : EventArgs
    {
        public JobModificationEventArgs(Job job) { Job = job; }
        public Job Job { get; }
    }

    public class Manager
    {
        public event EventHandler<JobModificationEventArgs> OnModfication;

        /// <summary>
        /// The display name is ignored here, whereas BITS keeps it as the job's display name.
        /// </summary>
        public Job CreateJob(string displayName) { return new Job(this); }

        internal void RaiseModification(Job job)
        {
            OnModfication?.Invoke(this, new JobModificationEventArgs(job));
        }
    }

    public class Job
    {
        readonly List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();

        internal Job(Manager parent)
        {
            Parent = parent;
            Times.CreationTime = Times.ModificationTime = DateTime.Now;
        }

        public Manager Parent { get; }
        public JobProgress Progress { get; } = new JobProgress();
        public JobTimes Times { get; } = new JobTimes();
        public JobState State { get; internal set; } = JobState.Suspended;
        public bool CanCancel => State != JobState.Acknowledged && State != JobState.Cancelled;

        public void AddFile(string remoteName, string localName)
        {
            files.Add(new KeyValuePair<string, string>(remoteName, localName));
            Progress.FilesTotal++;
        }

        public void Resume()
        {
            State = JobState.Transferring;
            new Thread(Transfer) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Remote names are read here as local paths or file: URIs, where BITS downloads them from
        /// a server.
        /// </summary>
        static string LocalPath(string name) => name.StartsWith("file:") ? new Uri(name).LocalPath : name;

        void Transfer()
        {
            try
            {
                ulong total = 0;
                foreach (var file in files) { total += (ulong)new FileInfo(LocalPath(file.Key)).Length; }
                Progress.BytesTotal = total;

                byte[] block = new byte[65536];
                foreach (var file in files)
                {
                    // The target is written in place as blocks arrive, whereas BITS makes a job's
                    // local files available only after the job is completed.
                    using (FileStream source = File.OpenRead(LocalPath(file.Key)), target = File.Create(file.Value))
                    {
                        for (int count; (count = source.Read(block, 0, block.Length)) > 0;)
                        {
                            target.Write(block, 0, count);
                            Thread.Sleep(100);
                            Progress.BytesTransferred += (ulong)count;
                            Modified();
                        }
                    }
                    Progress.FilesTransferred++;
                }
                State = JobState.Transferred;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                State = JobState.Error;
            }
            Modified();
        }

        void Modified()
        {
            Times.ModificationTime = DateTime.Now;
            Parent.RaiseModification(this);
        }
    }
}

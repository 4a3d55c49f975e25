/*
 * Estimates a BITS job's transfer speed and remaining time by sampling its byte count each time
 * the job's parent raises a modification event. Up to 10 recent (seconds, bytes) deltas are kept.
 * TimeRemaining averages those deltas once there are at least 5 of them, and otherwise falls back
 * to bytes over time since creation. The Shell helpers turn sizes and intervals into display text.
 */
using System;
using System.Text;
using System.Net.BITS;
using System.Collections.Generic;

namespace BITS
{
    class LinearInterp
    {
        Job job;
        DateTime lastTime; //when we last sampled the BytesTransferred property
        /// <summary>
        /// MaxValue means no sample has been taken yet; the first AddSample call replaces it with
        /// 0.
        /// </summary>
        ulong lastBytes = UInt64.MaxValue; //last value of the BytesTransferred property
        /// <summary>
        /// Key is the seconds elapsed and Value the bytes gained between two accepted samples,
        /// oldest first.
        /// </summary>
        List<KeyValuePair<double, UInt64>> interp = new List<KeyValuePair<double, UInt64>>();

        public LinearInterp(Job job)
        {
            this.job = job;
            // Samples are taken only when this event fires, so how recent TimeRemaining's speed is
            // depends on how often the parent reports changes.
            job.Parent.OnModfication += OnModfication;
        }

        void OnModfication(object sender, JobModificationEventArgs e)
        {
            AddSample();
        }

        void AddSample()
        {
            JobProgress progress = job.Progress;

            JobTimes times = job.Times;

            // The first call only seeds the baseline at creation time with zero bytes, and its
            // progress reading is discarded.
            if (lastBytes == UInt64.MaxValue)
            {
                lastTime = times.CreationTime;
                lastBytes = 0;
                return;
            }


            // Only forward movement in both time and bytes is recorded, which keeps every Key
            // positive for the division in TimeRemaining; moving 4 s and 2000 bytes ahead adds
            // (4.0, 2000).
            if (times.ModificationTime > lastTime && progress.BytesTransferred > lastBytes)
            {
                interp.Add(new KeyValuePair<double, ulong>((times.ModificationTime - lastTime).TotalSeconds, progress.BytesTransferred - lastBytes));

                //limit to last 10 samples
                if (interp.Count > 10) { interp.RemoveAt(0); }

                // The baseline moves only when a sample is accepted, so after a skipped call the
                // next delta spans the whole gap.
                lastTime = times.ModificationTime;
                lastBytes = progress.BytesTransferred;
            }
        }

        public string FilesRemaining
        {
            get {
                JobProgress progress = job.Progress;

                if (progress.FilesTotal == 0)
                { return "N/A"; }

                return String.Format("{0} of {1}", progress.FilesTransferred, progress.FilesTotal);
            }
        }

        public string ElapsedTime
        {
            get {
                JobTimes times = job.Times;

                if (times.CreationTime == DateTime.MinValue)
                { return "N/A"; }

                double elapsed = (times.ModificationTime - times.CreationTime).TotalSeconds; //this is wrong when suspended

                StringBuilder builder = new StringBuilder(256);
                // Seconds become whole milliseconds with 8 significant digits; 90.4 s is passed as
                // 90400.
                Shell.StrFromTimeInterval(builder, 256, (uint)Math.Round(1000.0 * elapsed), 8);

                return builder.ToString();
            }
        }

        public string TimeRemaining
        {
            get
            {
                JobProgress progress = job.Progress;
                JobTimes times = job.Times;

                // Returns "N/A" when the total size is 0 or MaxValue, or when job.CanCancel is
                // false.
                if (progress.BytesTotal == 0 || progress.BytesTotal == UInt64.MaxValue || !job.CanCancel)
                { return "N/A"; }

                ulong bytes = progress.BytesTotal - progress.BytesTransferred;

                StringBuilder builder = new StringBuilder(256);
                StringBuilder bitsSize = new StringBuilder(256);

                double avgSpeed = 0;
                double remaining = 0;

                // This is an unweighted mean of per-sample rates: entries (2 s, 1000) and (4 s,
                // 1000) give (500+250)/2 = 375 B/s, not 2000/6.
                if (interp.Count >= 5)
                {
                    //average the speed over the recent samples
                    for (int idx = 0; idx < interp.Count; idx++)
                    {
                        avgSpeed += interp[idx].Value / interp[idx].Key;
                    }

                    avgSpeed /= interp.Count;
                }
                else
                {
                    //not enough samples yet; use the overall average

                    if (progress.BytesTransferred == 0)
                    { return String.Empty; }

                    avgSpeed = progress.BytesTransferred / (times.ModificationTime - times.CreationTime).TotalSeconds;
                }

                // For example, 6000 bytes left at 375 B/s gives 16 s.
                remaining = bytes / avgSpeed;
                Shell.StrFromTimeInterval(builder, 256, (uint)Math.Round(1000.0*remaining), 8);

                // All three sizes share bitsSize, but each call returns its string before the next
                // call overwrites the buffer.
                return String.Format("{0} of {1} at {2}/s; {3} remain"

                    , Shell.StrFormatByteSizeW((long)progress.BytesTransferred, bitsSize, 256)
                    , Shell.StrFormatByteSizeW((long)progress.BytesTotal, bitsSize, 256)
                    , Shell.StrFormatByteSizeW((long)Math.Round(avgSpeed), bitsSize, 256)
                    , builder);

            }
        }

    }
}

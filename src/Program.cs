/*
 * Copies each remote and local pair named on the command line through one BITS job and prints the
 * file count, elapsed time and remaining time after each modification event. Main blocks until the
 * handler, running on whatever thread raises OnModfication, sees a final state, then returns 0 on
 * success or 1 on an error.
 */
using System;
using System.Net.BITS;
using System.Threading;

namespace BITS
{
    class Program
    {
        internal static int Main(string[] args)
        {
            // Zero arguments or an odd count cannot form pairs, so usage is printed and no job is
            // made.
            if (args.Length == 0 || args.Length % 2 != 0)
            {
                Console.WriteLine("usage: BITS <remote> <local> [<remote> <local> ...]");
                return 1;
            }

            Manager manager = new Manager();
            Job job = manager.CreateJob("BITS");
            for (int idx = 0; idx < args.Length; idx += 2)
            { job.AddFile(args[idx], args[idx + 1]); }

            // Created before Program's handler, so each sample is taken before its line is printed.
            LinearInterp interp = new LinearInterp(job);
            ManualResetEventSlim done = new ManualResetEventSlim();
            manager.OnModfication += (sender, e) =>
            {
                Console.WriteLine("Files: {0}  Elapsed:{1}  Remaining: {2}", interp.FilesRemaining, interp.ElapsedTime, interp.TimeRemaining);
                // Only Transferred and Error release Main; any other state keeps it waiting.
                if (e.Job.State == JobState.Transferred || e.Job.State == JobState.Error) { done.Set(); }
            };

            job.Resume();
            done.Wait();

            if (job.State == JobState.Error)
            {
                Console.WriteLine("The transfer failed.");
                return 1;
            }
            return 0;
        }
    }
}

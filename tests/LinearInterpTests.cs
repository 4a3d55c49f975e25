/*
 * xUnit tests drive a LinearInterp through a real Manager and Job. Step stamps the job's
 * modification time and byte count and raises the manager's event, which produces the samples
 * LinearInterp reads, and each test checks its formatted strings. The last test runs Program.Main
 * end to end on a temporary file, with console output captured.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.BITS;
using Xunit;

namespace BITS.Tests
{
    public class LinearInterpTests
    {
        readonly Manager manager = new Manager();
        readonly Job job;
        readonly LinearInterp interp;

        public LinearInterpTests()
        {
            job = manager.CreateJob("test");
            interp = new LinearInterp(job);
        }

        // Sets the job's values, seconds counted from its creation, and has the manager raise OnModfication.
        void Step(double seconds, ulong bytes)
        {
            job.Times.ModificationTime = job.Times.CreationTime.AddSeconds(seconds);
            job.Progress.BytesTransferred = bytes;
            manager.RaiseModification(job);
        }

        [Fact]
        public void FilesRemaining()
        {
            Assert.Equal("N/A", interp.FilesRemaining);
            job.AddFile("a", "b");
            job.AddFile("c", "d");
            job.Progress.FilesTransferred = 1;
            Assert.Equal("1 of 2", interp.FilesRemaining);
        }

        [Fact]
        public void ElapsedTime()
        {
            // The test expects 74 seconds after creation to show as " 1 min 14 sec", with a
            // leading space.
            Step(74, 0);
            Assert.Equal(" 1 min 14 sec", interp.ElapsedTime);
            job.Times.CreationTime = DateTime.MinValue;
            Assert.Equal("N/A", interp.ElapsedTime);
        }

        [Fact]
        public void TimeRemaining()
        {
            // Before any step, the default BytesTotal of UInt64.MaxValue and then a zero total are
            // both expected to give N/A.
            Assert.Equal("N/A", interp.TimeRemaining);
            job.Progress.BytesTotal = 0;
            Assert.Equal("N/A", interp.TimeRemaining);
            job.Progress.BytesTotal = 1370;
            Step(0, 0);
            Assert.Equal("", interp.TimeRemaining);

            // Four samples: the overall average, 400 bytes in 20 s.
            Step(2, 100); Step(10, 200); Step(12, 300); Step(20, 400);
            // 1370 − 400 = 970 bytes are left, and at 20 bytes/s that is 48.5 s, shown as 48 sec.
            Assert.Equal("400 bytes of 1.33 KB at 20 bytes/s;  48 sec remain", interp.TimeRemaining);

            // No bytes moved: no sample. Then a fifth, (5 s, 100): the mean of 50, 12.5, 50, 12.5 and 20.
            Step(25, 400); Step(25, 500);
            // The five rates sum to 145, giving 29 bytes/s, and the 870 bytes left at that rate
            // take 30 s.
            Assert.Equal("500 bytes of 1.33 KB at 29 bytes/s;  30 sec remain", interp.TimeRemaining);

            job.State = JobState.Acknowledged;
            Assert.Equal("N/A", interp.TimeRemaining);
        }

        [Fact]
        public void MainCopiesTheFiles()
        {
            string source = Path.GetTempFileName(), target = source + ".copy";
            // 300000 bytes span five 64 KiB blocks, so the job raises several modification events
            // before it finishes.
            byte[] data = new byte[300000];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(source, data);
            StringWriter output = new StringWriter();
            Console.SetOut(output);

            Assert.Equal(0, Program.Main(new[] { source, target }));
            Assert.Equal(data, File.ReadAllBytes(target));
            // Only the last printed line, written after the final event, must show the finished
            // count.
            Assert.Contains("Files: 1 of 1", output.ToString().TrimEnd().Split('\n').Last());

            // A missing source makes FileInfo.Length throw a FileNotFoundException, an
            // IOException, so the job ends in Error. A single argument fails the pairing check.
            Assert.Equal(1, Program.Main(new[] { source + ".missing", target }));
            Assert.Equal(1, Program.Main(new[] { source }));
            File.Delete(source);
            File.Delete(target);
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IxdaVex;
using Xunit;

namespace Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Starts the command in the background of a shell, since Mono does not find a process
        /// that it started itself by its name; and, since Mono keeps the first name it reads for a
        /// process, looks at it only once the command has replaced the shell.
        /// </summary>
        private static Process Start(string command)
        {
            var shell = Process.Start(new ProcessStartInfo("sh", "-c \"" + command + " > /dev/null & echo $!\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            var id = shell.StandardOutput.ReadLine();
            while (File.ReadAllText("/proc/" + id + "/comm") == "sh\n")
                Thread.Sleep(50);
            return Process.GetProcessById(int.Parse(id));
        }

        [Fact]
        public void TrueOnceTheProcessIsIdle()
        {
            using (var sleep = Start("sleep 30"))
            {
                try
                {
                    Assert.True(Utils.WaitForProcessIdle("sleep", 5, 1000, 5000));
                }
                finally
                {
                    sleep.Kill();
                }
            }
        }

        [Fact]
        public void FalseWhileTheProcessStaysBusyUnlessTheCompletionFileIsGone()
        {
            using (var busy = Start("yes"))
            {
                try
                {
                    Assert.False(Utils.WaitForProcessIdle("yes", 5, 1000, 2000));

                    var completionFile = Path.GetTempFileName();
                    Assert.False(Utils.WaitForProcessIdle("yes", 5, 1000, 2000, completionFile));
                    File.Delete(completionFile);
                    Assert.True(Utils.WaitForProcessIdle("yes", 5, 1000, 2000, completionFile));
                }
                finally
                {
                    busy.Kill();
                }
            }
        }

        [Fact]
        public void ThrowsTimeoutExceptionWhenNoSuchProcessAppears()
        {
            Assert.Throws<TimeoutException>(() => Utils.WaitForProcessIdle("no-such-process", 5, 1000, 500));
        }
    }
}

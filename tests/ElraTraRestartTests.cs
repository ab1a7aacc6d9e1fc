/*
 * Checks the restart helper end to end. A copy of ElraTra is started from a new folder, and
 * ElraTra_Restart is run beside it with arguments that hold a quoted path. The test expects the
 * helper to wait while ElraTra runs, then exit, leave exactly one new ElraTra with the same
 * arguments, and report the launch on stdout.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class ElraTraRestartTests
    {
        [Fact]
        public void WaitsWhileElraTraRunsThenRelaunchesItWithTheSameArguments()
        {
            var folder = Built.NewFolder();
            File.Copy(Path.Combine(Built.Folder, "ElraTra.exe"), Path.Combine(folder, "ElraTra.exe"));
            var running = Process.Start(new ProcessStartInfo(Path.Combine(folder, "ElraTra.exe"), "old") { UseShellExecute = false });
            var helper = Built.Start("ElraTra_Restart.exe", "-open \"my file.txt\"", folder);
            try
            {
                Assert.False(helper.WaitForExit(2500));
                running.Kill();
                Assert.True(helper.WaitForExit(5000));

                var relaunched = Process.GetProcessesByName("ElraTra").Single();
                // /proc/PID/cmdline ends each argument with a NUL, so splitting leaves an empty
                // last entry; Skip(1) drops the first entry, which comes before the arguments.
                var arguments = File.ReadAllText("/proc/" + relaunched.Id + "/cmdline").Split('\0');
                relaunched.Kill();
                Assert.Equal(new[] { "-open", "my file.txt", "" }, arguments.Skip(1));
                Assert.Contains("Launching ElraTra", helper.StandardOutput.ReadToEnd());
            }
            finally
            {
                foreach (var process in Process.GetProcessesByName("ElraTra"))
                    process.Kill();
            }
        }
    }
}

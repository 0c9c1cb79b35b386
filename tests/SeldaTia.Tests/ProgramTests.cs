/*
 * Starts the built program in separate processes, the way an installer would, and checks how each
 * run ends. versionLines counts the "SeldaTia version" lines in the shared log, so the INSTALLER
 * test can see that the fresh copy wrote exactly one more start line. The uninstall test gives
 * installutil 30 seconds and fails if it has to be killed or prints that it cannot create the
 * installer.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace SeldaTia.Tests
{
    public class ProgramTests
    {
        private static int versionLines()
        {
            return Regex.Matches(TestEnvironment.ReadShared(Settings.LogFile), "SeldaTia version").Count;
        }

        [Fact]
        public void InstallerStartsAFreshCopyAndExits()
        {
            // Makes sure the log file exists, because ReadShared opens it with FileMode.Open.
            Logging.Entry("before the INSTALLER start");
            int before = versionLines();
            var start = new ProcessStartInfo("mono", "SeldaTia.exe INSTALLER")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(typeof(Program).Assembly.Location),
            };
            // The fresh copy finds no display and ends after its first log line.
            start.EnvironmentVariables.Remove("DISPLAY");

            using (var installer = Process.Start(start))
            {
                Assert.True(installer.WaitForExit(30000));
                Assert.Equal(0, installer.ExitCode);
            }
            // The fresh copy may write its line after the installer process has exited, so the
            // count is polled.
            TestEnvironment.WaitFor(() => versionLines() == before + 1);
        }

        [Fact]
        public void UninstallRunsWithNobodyToAnswer()
        {
            // installutil is looked up next to the runtime's core library.
            string installUtil = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "installutil.exe");
            var uninstall = new ProcessStartInfo("mono", "\"" + installUtil + "\" /u SeldaTia.exe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(typeof(Program).Assembly.Location),
            };

            using (var installer = Process.Start(uninstall))
            {
                bool exited = installer.WaitForExit(30000);
                // A process that hangs waiting for an answer is killed, so it does not outlive the
                // test before the assert fails.
                if (!exited)
                {
                    installer.Kill();
                }
                Assert.True(exited);
                Assert.DoesNotContain("Can not create installer", installer.StandardOutput.ReadToEnd());
            }
        }
    }
}

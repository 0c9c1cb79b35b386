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
            TestEnvironment.WaitFor(() => versionLines() == before + 1);
        }
    }
}

/*
 * Opens frmSettings, fills its controls through TestEnvironment.Find, and checks what Apply stores
 * in Settings and does to the folders and the service timer. Before opening the dialog, each test
 * sets the sync type, which decides which tab the dialog keeps. Settings that a test switches on,
 * such as the proxy, are switched off again at its end. The last test starts the service itself
 * and stops it afterwards, so it can see whether Apply restarted the timer.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SeldaTia.Tests
{
    public class SettingsDialogTests
    {
        [Theory]
        [InlineData(SyncType.QuickBooks3x, "tabQB")]
        [InlineData(SyncType.ASCII, "tabASCII")]
        [InlineData(SyncType.BusinessCentral, "tabBC")]
        [InlineData(SyncType.Sage100, "tabSage")]
        public void OnlyTheTabOfTheSyncTypeRemains(SyncType syncType, string tab)
        {
            Settings.SyncTypeID = (int)syncType;
            using (var dialog = new frmSettings())
            {
                // Show runs the form's load code, which removes the tabs of the other sync types.
                dialog.Show();
                var tabs = TestEnvironment.Find<TabControl>(dialog, "tabs");
                Assert.Single(tabs.TabPages);
                Assert.Equal(tab, tabs.TabPages[0].Name);
            }
        }

        [Fact]
        public void ApplyStoresTheTypedValuesAndMakesTheBackupFolders()
        {
            string folder = TestEnvironment.NewFolder();
            Settings.SyncTypeID = (int)SyncType.ASCII;
            using (var dialog = new frmSettings())
            {
                dialog.Show();
                foreach (string name in new[] { "Import", "Export", "Pdf" })
                {
                    // The folders are created before their paths are typed in, so Apply can accept
                    // them.
                    Directory.CreateDirectory(Path.Combine(folder, name));
                    TestEnvironment.Find<TextBox>(dialog, "txt" + name).Text = Path.Combine(folder, name);
                }
                Assert.True(TestEnvironment.Find<TextBox>(dialog, "txtImport").Visible);
                Assert.True(TestEnvironment.Find<TextBox>(dialog, "txtExport").Visible);
                TestEnvironment.Find<CheckBox>(dialog, "chkNotifyOnEverySync").Checked = true;
                TestEnvironment.Find<CheckBox>(dialog, "chkProxy").Checked = true;
                TestEnvironment.Find<TextBox>(dialog, "txtProxyServer").Text = "proxy.invalid";
                TestEnvironment.Find<NumericUpDown>(dialog, "numericProxyPort").Value = 3128;

                TestEnvironment.Find<Button>(dialog, "btnApply").PerformClick();
            }

            Assert.Equal(Path.Combine(folder, "Import"), Settings.ImportFolder);
            Assert.Equal(Path.Combine(folder, "Export"), Settings.ExportFolder);
            Assert.Equal(Path.Combine(folder, "Pdf"), Settings.PdfFolder);
            Assert.True(Settings.NotifyOnSync);
            Assert.True(Settings.ProxyEnabled);
            Assert.Equal("proxy.invalid", Settings.ProxyServer);
            Assert.Equal(3128, Settings.ProxyPort);
            // Apply creates a Bak folder under both Import and Export.
            Assert.True(Directory.Exists(Path.Combine(folder, "Import", "Bak")));
            Assert.True(Directory.Exists(Path.Combine(folder, "Export", "Bak")));
            // Switched off again so that later syncs do not go through this proxy.
            Settings.ProxyEnabled = false;
        }

        [Fact]
        public void SavesWithTheHiddenPdfFolderEmptyWhenThePdfExportIsOff()
        {
            // QuickBooks with the PDF export off leaves the Pdf folder field hidden and empty.
            Settings.SyncTypeID = (int)SyncType.QuickBooks3x;
            Settings.AutomaticFusionPdfExport = false;
            Settings.PdfFolder = "";
            Settings.NotifyOnSync = false;
            using (var dialog = new frmSettings())
            using (var dismiss = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // A message box that would stop the save is closed, so the test ends either way.
                dismiss.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(form => form != dialog).ToList().ForEach(form => form.Close());
                // Every 100 ms, the timer closes any open form other than the dialog.
                dismiss.Start();
                dialog.Show();
                TestEnvironment.Find<CheckBox>(dialog, "chkNotifyOnEverySync").Checked = true;

                TestEnvironment.Find<Button>(dialog, "btnApply").PerformClick();
            }

            // The saved notify flag shows that Apply completed with the empty Pdf folder.
            Assert.True(Settings.NotifyOnSync);
        }

        [Fact]
        public void AChangedScheduleRestartsTheTimerWithAFullInterval()
        {
            string folder = TestEnvironment.NewFolder();
            // An empty GMBIL.DBF is placed in the folder that is typed into txtBC.
            File.WriteAllText(Path.Combine(folder, "GMBIL.DBF"), "");
            Settings.SyncTypeID = (int)SyncType.BusinessCentral;
            Settings.ScheduleMinutes = Settings.ScheduleMinutesDefault;
            Settings.PdfFolder = folder;
            // Cleared so that any sync that runs during the wait would leave its mark here.
            Settings.SyncStatus = "";
            using (var dialog = new frmSettings())
            {
                dialog.Show();
                TestEnvironment.Find<TextBox>(dialog, "txtBC").Text = folder;
                TestEnvironment.Find<NumericUpDown>(dialog, "txtSchedMinutes").Value = 45;

                // Start corrects a stored schedule out of range and would sync after 500 ms.
                Settings.ScheduleMinutes = 5;
                Service.Start();
                // Start has put the out-of-range schedule back to the default.
                Assert.Equal(Settings.ScheduleMinutesDefault, Settings.ScheduleMinutes);
                // The dialog still holds 45 minutes, so applying it changes the schedule.
                TestEnvironment.Find<Button>(dialog, "btnApply").PerformClick();
            }
            // Waits longer than the 500 ms start delay. If the timer had kept that delay, a sync
            // would have run and set SyncStatus.
            Thread.Sleep(1500);
            Service.Stop();

            Assert.Equal(45, Settings.ScheduleMinutes);
            Assert.Equal("", Settings.SyncStatus);
        }
    }
}

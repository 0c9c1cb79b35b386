/*
 * Opens frmMain through the MainWindow helper and checks the status line, hiding to the tray, the
 * message filter and progress updates sent from worker threads. Most tests first call NoServer,
 * which points the program at a loopback port where nothing listens. The helper's Dispose allows
 * exit and closes the form. It then waits until Service.Start has put the default schedule back,
 * and only after that stops the service, so no test leaves a service running.
 */
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SeldaTia.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartsWithNoWebServiceAndSaysWhyInTheStatusLine()
        {
            TestEnvironment.NoServer();
            // Cleared so that the text awaited below comes from this start and not from an earlier
            // test.
            Settings.SyncStatus = "";
            using (var window = new MainWindow(true))
            {
                var status = TestEnvironment.Find<Label>(window.Form, "lblStatus");
                // The refresh runs asynchronously, so the status text is polled while window
                // messages are handled.
                TestEnvironment.WaitFor(() => status.Text == "Unable to connect to the server!");
                Assert.True(window.Form.Visible);
                // The access code is shown in its text box even when no connection can be made.
                Assert.Equal(Settings.AccessCode, TestEnvironment.Find<TextBox>(window.Form, "txtAccessCode").Text);
            }
        }

        [Fact]
        public void TheCloseBoxHidesToTheTrayWhileExitCloses()
        {
            TestEnvironment.NoServer();
            using (var window = new MainWindow(true))
            {
                // Without allowExit, closing the form hides it to the tray instead of disposing
                // it.
                window.Form.Close();
                Assert.False(window.Form.Visible);
                Assert.False(window.Form.IsDisposed);

                var file = (ToolStripMenuItem)TestEnvironment.Find<MenuStrip>(window.Form, "menuStrip").Items["mnuFile"];
                // The Exit menu item closes the form for good.
                file.DropDownItems["mnuExit"].PerformClick();
                Assert.True(window.Form.IsDisposed);
            }
        }

        [Fact]
        public void SystrayOnlyKeepsTheWindowHidden()
        {
            TestEnvironment.NoServer();
            using (var window = new MainWindow(false))
            {
                // Lets pending window messages run, so a show queued by the start would already
                // have taken effect.
                Application.DoEvents();
                Assert.False(window.Form.Visible);
                // The window exists and has a handle while it stays hidden.
                Assert.True(window.Form.IsHandleCreated);
            }
        }

        [Fact]
        public void MessageFilterShowsTheWindowOnShowMeAndClosesItOnExit()
        {
            TestEnvironment.NoServer();
            using (var window = new MainWindow(false))
            {
                var filter = new MessageFilter(window.Form);
                var showMe = Message.Create(window.Form.Handle, NativeMethods.WM_SHOWME, System.IntPtr.Zero, System.IntPtr.Zero);
                // A return of true means the filter has handled the message and it goes no
                // further.
                Assert.True(filter.PreFilterMessage(ref showMe));
                Assert.True(window.Form.Visible);

                var exit = Message.Create(window.Form.Handle, NativeMethods.WM_EXIT, System.IntPtr.Zero, System.IntPtr.Zero);
                // WM_EXIT disposes the form, which is hidden in the tray form.
                Assert.True(filter.PreFilterMessage(ref exit));
                Assert.True(window.Form.IsDisposed);
            }
        }

        [Fact]
        public void ProgressAndValuesReachTheWindowFromAWorkerThreadAndNeedNoWindow()
        {
            // With no main form set, both static calls must return without doing anything.
            Program.frmMain = null;
            frmMain.updateProgressBar(1, 2);
            frmMain.UpdateValuesStatic();

            TestEnvironment.NoServer();
            using (var window = new MainWindow(true))
            {
                var bar = TestEnvironment.Find<ProgressBar>(window.Form, "progressBar");
                var status = TestEnvironment.Find<Label>(window.Form, "lblStatus");
                // Each call comes from a new thread, so it has to reach the controls on this
                // thread.
                new Thread(() => frmMain.updateProgressBar(3, 10)).Start();
                TestEnvironment.WaitFor(() => bar.Visible && bar.Value == 3 && bar.Maximum == 10);
                // A minus two switches the bar to marquee style.
                new Thread(() => frmMain.updateProgressBar(-2, -2)).Start();
                TestEnvironment.WaitFor(() => bar.Style == ProgressBarStyle.Marquee);
                // A minus one hides the bar.
                new Thread(() => frmMain.updateProgressBar(-1, -1)).Start();
                TestEnvironment.WaitFor(() => !bar.Visible);

                // The account refresh sets the status too, so it is waited for first.
                TestEnvironment.WaitFor(() => status.Text == "Unable to connect to the server!");
                // Written after the refresh has set its own status, so the text awaited next can
                // only come from this update.
                Settings.SyncStatus = "Status from a worker";
                new Thread(frmMain.UpdateValuesStatic).Start();
                TestEnvironment.WaitFor(() => status.Text == "Status from a worker");
            }
        }
    }
}

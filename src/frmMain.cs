using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SeldaTia
{
    public partial class frmMain : Form
    {
        public delegate void StartSyncDelegate();
        public delegate void SystrayPopupDelegate(int timeout, string text, ToolTipIcon icon);

        /// <summary>
        /// Set before Close by Exit, so that closing ends the program instead of hiding the
        /// window to the tray.
        /// </summary>
        public bool allowExit = false;

        private bool showWindow;
        private string license = "";
        private string newVersion = "";

        public frmMain(bool showWindow)
        {
            InitializeComponent();
            this.showWindow = showWindow;
            notifyIcon.Icon = this.Icon;
            picLogo.Image = Properties.Resources.Fusion48;
        }

        /// <summary>
        /// A window kept in the tray never gets its Load event, so the program is set going on
        /// the first change of visibility (Program's Hide, or Application.Run showing it). The
        /// window shows only when it was asked for.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
                start();
            }
            base.SetVisibleCore(value && showWindow);
        }

        private void start()
        {
            Application.AddMessageFilter(new MessageFilter(this));
            Settings.Setup();
            Database.Setup();
            Logging.PruneLog();
            UpdateValues();
            ThreadPool.QueueUserWorkItem(delegate
            {
                refreshAccount();
                Service.Start();
            });
        }

        /// <summary>
        /// Reads the company, the sync type, the newest version and the licence from the web
        /// service. The sync type decides what a sync does.
        /// </summary>
        private void refreshAccount()
        {
            try
            {
                using (var site = new WebSite(Settings.AccessCode))
                {
                    Settings.CompanyName = site.GetCompanyName();
                    int syncTypeID;
                    Settings.SyncType = site.GetSyncType(out syncTypeID);
                    Settings.SyncTypeID = syncTypeID;
                    string latest = site.GetLatestFusionVersion();
                    Version latestVersion;
                    newVersion = Version.TryParse(latest, out latestVersion) && latestVersion > new Version(Program.GetVersion())
                        ? string.Format("Version {0} is available.", latest) : "";
                    try
                    {
                        license = string.Join(", ", site.GetLicense().Select(entry => entry.Key + ": " + entry.Value));
                    }
                    catch (WebSite.WebSiteException e)
                    {
                        license = e.Message;
                    }
                }
                UpdateValuesStatic();
            }
            catch (WebSite.WebSiteException e)
            {
                Logging.EntryAndStatus(e.Message);
            }
        }

        private void UpdateValues()
        {
            lblCompany.Text = Settings.CompanyName;
            notifyIcon.Text = Settings.CompanyName ?? Text;
            lblSyncType.Text = Settings.SyncType;
            txtAccessCode.Text = Settings.AccessCode;
            DateTime lastSync = Settings.LastSync;
            lblLastSync.Text = lastSync == DateTime.MinValue ? "Never" : lastSync.ToString();
            lblStatus.Text = Settings.SyncStatus;
            lblLicense.Text = license;
            lblVersion.Text = string.Format("Version {0} ({1:d})  {2}", Program.GetVersion(), Utils.CurrentVersionCompileDate, newVersion);
        }

        /// <summary>
        /// Runs action on the main window's thread; with no window, or none yet, nothing is done.
        /// </summary>
        private static void invokeOnMain(Action<frmMain> action)
        {
            frmMain form = Program.frmMain;
            if (form != null && form.IsHandleCreated)
            {
                try
                {
                    form.BeginInvoke(action, form);
                }
                catch (InvalidOperationException)
                {
                    // The window closed meanwhile.
                }
            }
        }

        public static void UpdateValuesStatic()
        {
            invokeOnMain(form => form.UpdateValues());
        }

        /// <summary>
        /// (-1, -1) hides the bar at the end of a sync and shows the values it stored, (-2, -2)
        /// shows it running with no known end, anything else shows value of max.
        /// </summary>
        public static void updateProgressBar(int value, int max)
        {
            invokeOnMain(form => form.setProgress(value, max));
        }

        private void setProgress(int value, int max)
        {
            progressBar.Visible = value != -1;
            if (value == -1)
            {
                UpdateValues();
            }
            progressBar.Style = value == -2 ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
            if (value >= 0)
            {
                progressBar.Maximum = max;
                progressBar.Value = Math.Min(value, max);
            }
        }

        public void StartSync()
        {
            lblStatus.Text = "Sync has begun ...";
            setProgress(-2, -2);
        }

        public void SystrayPopup(int timeout, string text, ToolTipIcon icon)
        {
            notifyIcon.ShowBalloonTip(timeout, this.Text, text, icon);
        }

        public void ShowMe()
        {
            showWindow = true;
            Show();
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            BringToFront();
            Activate();
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The close box keeps the program running in the tray.
            if (!allowExit && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void mnuSettings_Click(object sender, EventArgs e)
        {
            using (var settings = new frmSettings())
            {
                settings.ShowDialog(this);
            }
            UpdateValues();
        }

        private void mnuSyncNow_Click(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                refreshAccount();
                Service.RunNow();
            });
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            allowExit = true;
            Close();
        }

        private void mnuOpen_Click(object sender, EventArgs e)
        {
            ShowMe();
        }
    }
}

/*
 * Shows the program-wide Settings values in a dialog and writes them back after checking them. On
 * load, LoadSettings fills the controls, then every tab except the one for the current sync type
 * is removed. Ok and Apply both call SaveSettings. It checks folders for the active sync type and
 * returns false at the first failed check, before any setting is stored. Ok closes the dialog only
 * on success. Changing the sync interval also restarts the service on a thread-pool thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace SeldaTia
{
    public partial class frmSettings : Form
    {
        public frmSettings()
        {
            InitializeComponent();
        }

        private void frmSettings_Load(object sender, EventArgs e)
        {
            // LoadSettings runs before the proxy fields' ReadOnly state is set below, so that
            // state follows the stored ProxyEnabled value rather than the designer default.
            LoadSettings();

            // Leaves one tab for each known sync type, and ASCII and Custom share the File tab.
            // For any other type the whole tab control is hidden.
            switch(Settings.SyncTypeID)
            {
                case SyncTypes.QuickBooks:
                    tabs.TabPages.RemoveByKey("tabBC");
                    tabs.TabPages.RemoveByKey("tabSage");
                    tabs.TabPages.RemoveByKey("tabASCII");
                    break;
                case SyncTypes.ASCII:
                case SyncTypes.Custom:
                    tabs.TabPages.RemoveByKey("tabQB");
                    tabs.TabPages.RemoveByKey("tabBC");
                    tabs.TabPages.RemoveByKey("tabSage");
                    break;
                case SyncTypes.BusinessCentral:
                    tabs.TabPages.RemoveByKey("tabQB");
                    tabs.TabPages.RemoveByKey("tabSage");
                    tabs.TabPages.RemoveByKey("tabASCII");
                    break;
                case SyncTypes.Sage:
                    tabs.TabPages.RemoveByKey("tabQB");
                    tabs.TabPages.RemoveByKey("tabBC");
                    tabs.TabPages.RemoveByKey("tabASCII");
                    break;
                default:
                    tabs.Visible = false;
                    break;
            }
            // Mono does not show the page that moves into the selected place when the selected
            // one is removed.
            tabs.SelectedTab.Show();

            // The pdf label, box and button start hidden in the designer and appear only when
            // automatic pdf export is on.
            if(Settings.AutomaticFusionPdfExport)
            {
                this.lblPdf.Visible = true;
                this.txtPdf.Visible = true;
                this.btnPdf.Visible = true;
            }

            // Setting chkProxy.Checked in LoadSettings raises CheckedChanged only if the value
            // changes, so these lines also cover the case where it stays unchecked.
            txtProxyServer.ReadOnly = !chkProxy.Checked;
            numericProxyPort.ReadOnly = !chkProxy.Checked;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// When SaveSettings returns false the dialog stays open, so the user can correct the field
        /// it complained about.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if(SaveSettings())
            {
                this.Close();
            }
        }

        private void btnApply_Click(object sender, EventArgs e)
        {
            // Apply saves but ignores the result and never closes. A failed check has already
            // shown its own message.
            SaveSettings();
        }

        /// <summary>
        /// Setting a NumericUpDown Value outside its Minimum and Maximum throws. A stored schedule
        /// must lie within 30..1440 and a proxy port within 1..65535.
        /// </summary>
        private void LoadSettings()
        {
            chkLockCompanyFile.Checked = Settings.LockCompanyFile;
            chkStartAutomatically.Checked = Settings.AutoStart;
            txtSchedMinutes.Value = Settings.ScheduleMinutes;
            chkPopupMessageOnNewTrans.Checked = Settings.NotifyOnTrans;
            chkPopupOnError.Checked = Settings.NotifyOnError;
            chkNotifyOnEverySync.Checked = Settings.NotifyOnSync;
            txtImport.Text = Settings.ImportFolder;
            txtExport.Text = Settings.ExportFolder;
            txtPdf.Text = Settings.PdfFolder;
            txtBC.Text = Settings.BCFolder;
            txtSageFolder.Text = Settings.SageFolder;

            chkProxy.Checked = Settings.ProxyEnabled;
            txtProxyServer.Text = Settings.ProxyServer;
            numericProxyPort.Value = Settings.ProxyPort;
        }

        /// <summary>
        /// Each folder prompt means Yes creates the folder and continues, No continues with the
        /// folder missing, and Cancel aborts the save. A folder created here stays even if a later
        /// check fails and returns false.
        /// </summary>
        private bool SaveSettings()
        {
            if (Settings.SyncTypeID == SyncTypes.ASCII || Settings.SyncTypeID == SyncTypes.Custom)
            {
                // The trimmed text is used only for this emptiness test. A blank entry like "   "
                // is rejected, but the untrimmed text is what gets checked and stored later.
                if(string.IsNullOrEmpty(txtExport.Text.Trim()))
                {
                    MessageBox.Show("The export folder cannot be empty!", this.Text);
                    return false;
                }
                
                if(!Directory.Exists(txtExport.Text))
                {
                    DialogResult dr = MessageBox.Show("The export folder \"" + txtExport.Text + "\" doesn't exist.\n\nDo you want to create it?", "Folder doesn't exist!", MessageBoxButtons.YesNoCancel);
                    if(dr == DialogResult.Yes)
                    {
                        Directory.CreateDirectory(txtExport.Text);
                    }
                    else if(dr == DialogResult.Cancel)
                    {
                        return false;
                    }
                }

                // Import is checked after export, so if both are empty only the export message
                // appears.
                if(string.IsNullOrEmpty(txtImport.Text.Trim()))
                {
                    MessageBox.Show("The import folder cannot be empty!", this.Text);
                    return false;
                }

                if(!Directory.Exists(txtImport.Text))
                {
                    DialogResult dr = MessageBox.Show("The import folder \"" + txtImport.Text + "\" doesn't exist.\n\nDo you want to create it?", "Folder doesn't exist!", MessageBoxButtons.YesNoCancel);
                    if(dr == DialogResult.Yes)
                    {
                        Directory.CreateDirectory(txtImport.Text);
                    }
                    else if(dr == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            // The pdf folder is checked only when automatic pdf export shows its controls.
            if(Settings.AutomaticFusionPdfExport && string.IsNullOrEmpty(txtPdf.Text.Trim()))
            {
                MessageBox.Show("The pdf folder cannot be empty!", this.Text);
                return false;
            }

            if(Settings.AutomaticFusionPdfExport && !Directory.Exists(txtPdf.Text))
            {
                DialogResult dr = MessageBox.Show("The pdf folder \"" + txtPdf.Text + "\" doesn't exist.\n\nDo you want to create it?", "Folder doesn't exist!", MessageBoxButtons.YesNoCancel);
                if(dr == DialogResult.Yes)
                {
                    Directory.CreateDirectory(txtPdf.Text);
                }
                else if(dr == DialogResult.Cancel)
                {
                    return false;
                }
            }

            // A Business Central folder counts as valid only if it holds GMBIL.DBF, the same test
            // btnBC_Click uses. A typed path is checked here because the browse button is not the
            // only way to fill the box.
            if(Settings.SyncTypeID == SyncTypes.BusinessCentral && !File.Exists(Path.Combine(txtBC.Text, "GMBIL.DBF")))
            {
                MessageBox.Show("The Business Central folder is invalid!");
                return false;
            }

            // A Sage 100 Home folder counts as valid only if it holds Pvxwin32.DLL, matching
            // btnSage_Click.
            if(Settings.SyncTypeID == SyncTypes.Sage && !File.Exists(Path.Combine(txtSageFolder.Text, "Pvxwin32.DLL")))
            {
                MessageBox.Show("The Sage 100 Home folder is invalid!");
                return false;
            }

            // Values are written only after every check above has passed, so a failed save changes
            // no setting.
            Settings.AutoStart          = chkStartAutomatically.Checked;
            Settings.NotifyOnTrans      = chkPopupMessageOnNewTrans.Checked;
            Settings.NotifyOnError      = chkPopupOnError.Checked;
            Settings.NotifyOnSync       = chkNotifyOnEverySync.Checked;
            Settings.ImportFolder       = txtImport.Text;
            // The backup folder sits inside the import folder. For example, "C:\Sync\In" gives
            // "C:\Sync\In\Bak". It is created if missing, whatever the sync type; an empty folder
            // gives an empty backup folder.
            Settings.ImportBakFolder    = Settings.ImportFolder == "" ? "" : Path.Combine(Settings.ImportFolder, "Bak");
            if(Settings.ImportBakFolder != "" && !Directory.Exists(Settings.ImportBakFolder)) { Directory.CreateDirectory(Settings.ImportBakFolder); }
            Settings.ExportFolder       = txtExport.Text;
            // The export backup folder follows the same rule as the import one, for example
            // "C:\Sync\Out" gives "C:\Sync\Out\Bak".
            Settings.ExportBakFolder    = Settings.ExportFolder == "" ? "" : Path.Combine(Settings.ExportFolder, "Bak");
            if(Settings.ExportBakFolder != "" && !Directory.Exists(Settings.ExportBakFolder)) { Directory.CreateDirectory(Settings.ExportBakFolder); }
            Settings.PdfFolder          = txtPdf.Text;
            Settings.BCFolder           = txtBC.Text;
            Settings.SageFolder         = txtSageFolder.Text;
            Settings.LockCompanyFile    = chkLockCompanyFile.Checked;
            Settings.ProxyEnabled       = chkProxy.Checked;
            Settings.ProxyServer        = txtProxyServer.Text;
            // The decimal cast cannot overflow because the control limits the port to 1..65535.
            Settings.ProxyPort          = (int)numericProxyPort.Value;

            // Only a changed interval restarts the service. Going from 30 to 60 minutes restarts
            // it, while saving 60 again does not. The restart is queued to the thread pool, so the
            // dialog is not blocked. QueueUserWorkItem takes a WaitCallback, so Service.Restart
            // accepts one object argument.
            if(Settings.ScheduleMinutes != (int)txtSchedMinutes.Value)
            {
                Settings.ScheduleMinutes = (int)txtSchedMinutes.Value;
                ThreadPool.QueueUserWorkItem(Service.Restart);
            }

            return true;
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            // Each browse button opens the picker at the current text. Cancelling leaves the text
            // as it was, and the dialog is disposed in both cases.
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = txtImport.Text;
            if(fbd.ShowDialog() == DialogResult.OK)
            {
                txtImport.Text = fbd.SelectedPath;
            }
            fbd.Dispose();
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = txtExport.Text;
            if(fbd.ShowDialog() == DialogResult.OK)
            {
                txtExport.Text = fbd.SelectedPath;
            }
            fbd.Dispose();
        }

        private void btnPdf_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = txtPdf.Text;
            if(fbd.ShowDialog() == DialogResult.OK)
            {
                txtPdf.Text = fbd.SelectedPath;
            }
            fbd.Dispose();
        }

        private void btnBC_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = txtBC.Text;
            if(fbd.ShowDialog() == DialogResult.OK)
            {
                // A picked folder without GMBIL.DBF is rejected with a message, and the box keeps
                // its previous path.
                if(File.Exists(Path.Combine(fbd.SelectedPath, "GMBIL.DBF")))
                {
                    txtBC.Text = fbd.SelectedPath;
                }
                else
                {
                    MessageBox.Show("That Business Central folder is invalid!");
                }
            }
            fbd.Dispose();
        }

        private void btnSage_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = txtSageFolder.Text;
            if(fbd.ShowDialog() == DialogResult.OK)
            {
                // A picked folder without Pvxwin32.DLL is rejected, and the previous Sage path is
                // kept.
                if(File.Exists(Path.Combine(fbd.SelectedPath, "Pvxwin32.DLL")))
                {
                    txtSageFolder.Text = fbd.SelectedPath;
                }
                else
                {
                    MessageBox.Show("That Sage 100 Home folder is invalid!");
                }
            }
            fbd.Dispose();
        }

        /// <summary>
        /// The proxy server and port stay visible but can be edited only while the checkbox is
        /// checked. Their values are still saved when it is unchecked.
        /// </summary>
        private void chkProxy_CheckedChanged(object sender, EventArgs e)
        {
            txtProxyServer.ReadOnly = !chkProxy.Checked;
            numericProxyPort.ReadOnly = !chkProxy.Checked;
        }
    }
}

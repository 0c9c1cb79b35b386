namespace SeldaTia
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem mnuFile;
        private System.Windows.Forms.ToolStripMenuItem mnuSettings;
        private System.Windows.Forms.ToolStripMenuItem mnuSyncNow;
        private System.Windows.Forms.ToolStripMenuItem mnuExit;
        private System.Windows.Forms.PictureBox picLogo;
        private System.Windows.Forms.Label lblCompanyCaption;
        private System.Windows.Forms.Label lblCompany;
        private System.Windows.Forms.Label lblSyncTypeCaption;
        private System.Windows.Forms.Label lblSyncType;
        private System.Windows.Forms.Label lblAccessCodeCaption;
        private System.Windows.Forms.TextBox txtAccessCode;
        private System.Windows.Forms.Label lblLastSyncCaption;
        private System.Windows.Forms.Label lblLastSync;
        private System.Windows.Forms.Label lblStatusCaption;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblLicenseCaption;
        private System.Windows.Forms.Label lblLicense;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip trayMenu;
        private System.Windows.Forms.ToolStripMenuItem mnuOpen;
        private System.Windows.Forms.ToolStripMenuItem mnuTraySyncNow;
        private System.Windows.Forms.ToolStripMenuItem mnuTrayExit;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSyncNow = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblCompanyCaption = new System.Windows.Forms.Label();
            this.lblCompany = new System.Windows.Forms.Label();
            this.lblSyncTypeCaption = new System.Windows.Forms.Label();
            this.lblSyncType = new System.Windows.Forms.Label();
            this.lblAccessCodeCaption = new System.Windows.Forms.Label();
            this.txtAccessCode = new System.Windows.Forms.TextBox();
            this.lblLastSyncCaption = new System.Windows.Forms.Label();
            this.lblLastSync = new System.Windows.Forms.Label();
            this.lblStatusCaption = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblLicenseCaption = new System.Windows.Forms.Label();
            this.lblLicense = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.trayMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTraySyncNow = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTrayExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.trayMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(464, 24);
            this.menuStrip.TabIndex = 0;
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSettings,
            this.mnuSyncNow,
            this.mnuExit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Text = "&File";
            // 
            // mnuSettings
            // 
            this.mnuSettings.Name = "mnuSettings";
            this.mnuSettings.Text = "&Settings...";
            this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
            // 
            // mnuSyncNow
            // 
            this.mnuSyncNow.Name = "mnuSyncNow";
            this.mnuSyncNow.Text = "Sync &Now";
            this.mnuSyncNow.Click += new System.EventHandler(this.mnuSyncNow_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Text = "E&xit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // picLogo
            // 
            this.picLogo.Location = new System.Drawing.Point(12, 36);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(48, 48);
            this.picLogo.TabIndex = 1;
            this.picLogo.TabStop = false;
            // 
            // lblCompanyCaption
            // 
            this.lblCompanyCaption.AutoSize = true;
            this.lblCompanyCaption.Location = new System.Drawing.Point(72, 39);
            this.lblCompanyCaption.Name = "lblCompanyCaption";
            this.lblCompanyCaption.Size = new System.Drawing.Size(80, 13);
            this.lblCompanyCaption.TabIndex = 2;
            this.lblCompanyCaption.Text = "Company:";
            // 
            // lblCompany
            // 
            this.lblCompany.AutoEllipsis = true;
            this.lblCompany.Location = new System.Drawing.Point(160, 39);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Size = new System.Drawing.Size(292, 13);
            this.lblCompany.TabIndex = 3;
            // 
            // lblSyncTypeCaption
            // 
            this.lblSyncTypeCaption.AutoSize = true;
            this.lblSyncTypeCaption.Location = new System.Drawing.Point(72, 65);
            this.lblSyncTypeCaption.Name = "lblSyncTypeCaption";
            this.lblSyncTypeCaption.Size = new System.Drawing.Size(80, 13);
            this.lblSyncTypeCaption.TabIndex = 4;
            this.lblSyncTypeCaption.Text = "Sync type:";
            // 
            // lblSyncType
            // 
            this.lblSyncType.AutoEllipsis = true;
            this.lblSyncType.Location = new System.Drawing.Point(160, 65);
            this.lblSyncType.Name = "lblSyncType";
            this.lblSyncType.Size = new System.Drawing.Size(292, 13);
            this.lblSyncType.TabIndex = 5;
            // 
            // lblAccessCodeCaption
            // 
            this.lblAccessCodeCaption.AutoSize = true;
            this.lblAccessCodeCaption.Location = new System.Drawing.Point(72, 91);
            this.lblAccessCodeCaption.Name = "lblAccessCodeCaption";
            this.lblAccessCodeCaption.Size = new System.Drawing.Size(80, 13);
            this.lblAccessCodeCaption.TabIndex = 6;
            this.lblAccessCodeCaption.Text = "Access code:";
            // 
            // txtAccessCode
            // 
            this.txtAccessCode.Location = new System.Drawing.Point(160, 88);
            this.txtAccessCode.Name = "txtAccessCode";
            this.txtAccessCode.ReadOnly = true;
            this.txtAccessCode.Size = new System.Drawing.Size(292, 20);
            this.txtAccessCode.TabIndex = 7;
            // 
            // lblLastSyncCaption
            // 
            this.lblLastSyncCaption.AutoSize = true;
            this.lblLastSyncCaption.Location = new System.Drawing.Point(72, 117);
            this.lblLastSyncCaption.Name = "lblLastSyncCaption";
            this.lblLastSyncCaption.Size = new System.Drawing.Size(80, 13);
            this.lblLastSyncCaption.TabIndex = 8;
            this.lblLastSyncCaption.Text = "Last sync:";
            // 
            // lblLastSync
            // 
            this.lblLastSync.AutoEllipsis = true;
            this.lblLastSync.Location = new System.Drawing.Point(160, 117);
            this.lblLastSync.Name = "lblLastSync";
            this.lblLastSync.Size = new System.Drawing.Size(292, 13);
            this.lblLastSync.TabIndex = 9;
            // 
            // lblStatusCaption
            // 
            this.lblStatusCaption.AutoSize = true;
            this.lblStatusCaption.Location = new System.Drawing.Point(72, 143);
            this.lblStatusCaption.Name = "lblStatusCaption";
            this.lblStatusCaption.Size = new System.Drawing.Size(80, 13);
            this.lblStatusCaption.TabIndex = 10;
            this.lblStatusCaption.Text = "Status:";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.Location = new System.Drawing.Point(160, 143);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(292, 39);
            this.lblStatus.TabIndex = 11;
            // 
            // lblLicenseCaption
            // 
            this.lblLicenseCaption.AutoSize = true;
            this.lblLicenseCaption.Location = new System.Drawing.Point(72, 195);
            this.lblLicenseCaption.Name = "lblLicenseCaption";
            this.lblLicenseCaption.Size = new System.Drawing.Size(80, 13);
            this.lblLicenseCaption.TabIndex = 12;
            this.lblLicenseCaption.Text = "Licence:";
            // 
            // lblLicense
            // 
            this.lblLicense.AutoEllipsis = true;
            this.lblLicense.Location = new System.Drawing.Point(160, 195);
            this.lblLicense.Name = "lblLicense";
            this.lblLicense.Size = new System.Drawing.Size(292, 13);
            this.lblLicense.TabIndex = 13;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(12, 221);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(440, 13);
            this.lblVersion.TabIndex = 14;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 244);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(440, 20);
            this.progressBar.TabIndex = 15;
            this.progressBar.Visible = false;
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.trayMenu;
            this.notifyIcon.Text = "SeldaTia";
            this.notifyIcon.Visible = true;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.mnuOpen_Click);
            // 
            // trayMenu
            // 
            this.trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpen,
            this.mnuTraySyncNow,
            this.mnuTrayExit});
            this.trayMenu.Name = "trayMenu";
            this.trayMenu.Size = new System.Drawing.Size(125, 70);
            // 
            // mnuOpen
            // 
            this.mnuOpen.Name = "mnuOpen";
            this.mnuOpen.Text = "&Open";
            this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
            // 
            // mnuTraySyncNow
            // 
            this.mnuTraySyncNow.Name = "mnuTraySyncNow";
            this.mnuTraySyncNow.Text = "Sync &Now";
            this.mnuTraySyncNow.Click += new System.EventHandler(this.mnuSyncNow_Click);
            // 
            // mnuTrayExit
            // 
            this.mnuTrayExit.Name = "mnuTrayExit";
            this.mnuTrayExit.Text = "E&xit";
            this.mnuTrayExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(464, 276);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblLicense);
            this.Controls.Add(this.lblLicenseCaption);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblStatusCaption);
            this.Controls.Add(this.lblLastSync);
            this.Controls.Add(this.lblLastSyncCaption);
            this.Controls.Add(this.txtAccessCode);
            this.Controls.Add(this.lblAccessCodeCaption);
            this.Controls.Add(this.lblSyncType);
            this.Controls.Add(this.lblSyncTypeCaption);
            this.Controls.Add(this.lblCompany);
            this.Controls.Add(this.lblCompanyCaption);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.menuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.Text = "SeldaTia";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.trayMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}

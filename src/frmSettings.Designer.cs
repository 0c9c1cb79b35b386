namespace SeldaTia
{
    partial class frmSettings
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblSchedule;
        private System.Windows.Forms.Label lblMinutes;
        private System.Windows.Forms.CheckBox chkPopupMessageOnNewTrans;
        private System.Windows.Forms.CheckBox chkPopupOnError;
        private System.Windows.Forms.NumericUpDown txtSchedMinutes;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.CheckBox chkNotifyOnEverySync;
        private System.Windows.Forms.CheckBox chkStartAutomatically;
        private System.Windows.Forms.Label lblImport;
        private System.Windows.Forms.TextBox txtImport;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.TextBox txtExport;
        private System.Windows.Forms.Label lblExport;
        private System.Windows.Forms.Button btnPdf;
        private System.Windows.Forms.TextBox txtPdf;
        private System.Windows.Forms.Label lblPdf;
        private System.Windows.Forms.CheckBox chkLockCompanyFile;
        private System.Windows.Forms.Label lblSageExample;
        private System.Windows.Forms.Button btnSage;
        private System.Windows.Forms.TextBox txtSageFolder;
        private System.Windows.Forms.Label lblSage;
        private System.Windows.Forms.Label lblBC;
        private System.Windows.Forms.Button btnBC;
        private System.Windows.Forms.TextBox txtBC;
        private System.Windows.Forms.TabControl tabs;
        private System.Windows.Forms.TabPage tabQB;
        private System.Windows.Forms.TabPage tabBC;
        private System.Windows.Forms.TabPage tabSage;
        private System.Windows.Forms.TabPage tabASCII;
        private System.Windows.Forms.CheckBox chkProxy;
        private System.Windows.Forms.Label lblProxyServer;
        private System.Windows.Forms.TextBox txtProxyServer;
        private System.Windows.Forms.Label lblProxyPort;
        private System.Windows.Forms.NumericUpDown numericProxyPort;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSettings));
            this.lblSchedule = new System.Windows.Forms.Label();
            this.lblMinutes = new System.Windows.Forms.Label();
            this.chkPopupMessageOnNewTrans = new System.Windows.Forms.CheckBox();
            this.chkPopupOnError = new System.Windows.Forms.CheckBox();
            this.txtSchedMinutes = new System.Windows.Forms.NumericUpDown();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.chkNotifyOnEverySync = new System.Windows.Forms.CheckBox();
            this.chkStartAutomatically = new System.Windows.Forms.CheckBox();
            this.lblImport = new System.Windows.Forms.Label();
            this.txtImport = new System.Windows.Forms.TextBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnExport = new System.Windows.Forms.Button();
            this.txtExport = new System.Windows.Forms.TextBox();
            this.lblExport = new System.Windows.Forms.Label();
            this.btnPdf = new System.Windows.Forms.Button();
            this.txtPdf = new System.Windows.Forms.TextBox();
            this.lblPdf = new System.Windows.Forms.Label();
            this.chkLockCompanyFile = new System.Windows.Forms.CheckBox();
            this.lblSageExample = new System.Windows.Forms.Label();
            this.btnSage = new System.Windows.Forms.Button();
            this.txtSageFolder = new System.Windows.Forms.TextBox();
            this.lblSage = new System.Windows.Forms.Label();
            this.lblBC = new System.Windows.Forms.Label();
            this.btnBC = new System.Windows.Forms.Button();
            this.txtBC = new System.Windows.Forms.TextBox();
            this.tabs = new System.Windows.Forms.TabControl();
            this.tabQB = new System.Windows.Forms.TabPage();
            this.tabBC = new System.Windows.Forms.TabPage();
            this.tabSage = new System.Windows.Forms.TabPage();
            this.tabASCII = new System.Windows.Forms.TabPage();
            this.chkProxy = new System.Windows.Forms.CheckBox();
            this.lblProxyServer = new System.Windows.Forms.Label();
            this.txtProxyServer = new System.Windows.Forms.TextBox();
            this.lblProxyPort = new System.Windows.Forms.Label();
            this.numericProxyPort = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.txtSchedMinutes)).BeginInit();
            this.tabs.SuspendLayout();
            this.tabQB.SuspendLayout();
            this.tabBC.SuspendLayout();
            this.tabSage.SuspendLayout();
            this.tabASCII.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericProxyPort)).BeginInit();
            this.SuspendLayout();
            // 
            // lblSchedule
            // 
            this.lblSchedule.AutoSize = true;
            this.lblSchedule.Location = new System.Drawing.Point(9, 37);
            this.lblSchedule.Name = "lblSchedule";
            this.lblSchedule.Size = new System.Drawing.Size(63, 13);
            this.lblSchedule.TabIndex = 2;
            this.lblSchedule.Text = "Sync every ";
            // 
            // lblMinutes
            // 
            this.lblMinutes.AutoSize = true;
            this.lblMinutes.Location = new System.Drawing.Point(152, 37);
            this.lblMinutes.Name = "lblMinutes";
            this.lblMinutes.Size = new System.Drawing.Size(46, 13);
            this.lblMinutes.TabIndex = 4;
            this.lblMinutes.Text = "minutes.";
            // 
            // chkPopupMessageOnNewTrans
            // 
            this.chkPopupMessageOnNewTrans.AutoSize = true;
            this.chkPopupMessageOnNewTrans.Location = new System.Drawing.Point(12, 294);
            this.chkPopupMessageOnNewTrans.Name = "chkPopupMessageOnNewTrans";
            this.chkPopupMessageOnNewTrans.Size = new System.Drawing.Size(276, 17);
            this.chkPopupMessageOnNewTrans.TabIndex = 13;
            this.chkPopupMessageOnNewTrans.Text = "Popup a message when receiving a new transaction.";
            this.chkPopupMessageOnNewTrans.UseVisualStyleBackColor = true;
            this.chkPopupMessageOnNewTrans.Visible = false;
            // 
            // chkPopupOnError
            // 
            this.chkPopupOnError.AutoSize = true;
            this.chkPopupOnError.Location = new System.Drawing.Point(12, 61);
            this.chkPopupOnError.Name = "chkPopupOnError";
            this.chkPopupOnError.Size = new System.Drawing.Size(219, 17);
            this.chkPopupOnError.TabIndex = 5;
            this.chkPopupOnError.Text = "Popup a message when there is an error.";
            this.chkPopupOnError.UseVisualStyleBackColor = true;
            // 
            // txtSchedMinutes
            // 
            this.txtSchedMinutes.Location = new System.Drawing.Point(78, 35);
            this.txtSchedMinutes.Maximum = new decimal(new int[] {
            1440,
            0,
            0,
            0});
            this.txtSchedMinutes.Minimum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.txtSchedMinutes.Name = "txtSchedMinutes";
            this.txtSchedMinutes.Size = new System.Drawing.Size(68, 20);
            this.txtSchedMinutes.TabIndex = 3;
            this.txtSchedMinutes.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(343, 278);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(262, 278);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 14;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnApply.Location = new System.Drawing.Point(424, 278);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 16;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // chkNotifyOnEverySync
            // 
            this.chkNotifyOnEverySync.AutoSize = true;
            this.chkNotifyOnEverySync.Location = new System.Drawing.Point(12, 84);
            this.chkNotifyOnEverySync.Name = "chkNotifyOnEverySync";
            this.chkNotifyOnEverySync.Size = new System.Drawing.Size(239, 17);
            this.chkNotifyOnEverySync.TabIndex = 6;
            this.chkNotifyOnEverySync.Text = "Popup a message when any sync completes.";
            this.chkNotifyOnEverySync.UseVisualStyleBackColor = true;
            // 
            // chkStartAutomatically
            // 
            this.chkStartAutomatically.AutoSize = true;
            this.chkStartAutomatically.Location = new System.Drawing.Point(12, 12);
            this.chkStartAutomatically.Name = "chkStartAutomatically";
            this.chkStartAutomatically.Size = new System.Drawing.Size(193, 17);
            this.chkStartAutomatically.TabIndex = 1;
            this.chkStartAutomatically.Text = "Start Automatically when logging in.";
            this.chkStartAutomatically.UseVisualStyleBackColor = true;
            // 
            // lblImport
            // 
            this.lblImport.AutoSize = true;
            this.lblImport.Location = new System.Drawing.Point(4, 35);
            this.lblImport.Name = "lblImport";
            this.lblImport.Size = new System.Drawing.Size(68, 13);
            this.lblImport.TabIndex = 10;
            this.lblImport.Text = "Import folder:";
            // 
            // txtImport
            // 
            this.txtImport.Location = new System.Drawing.Point(82, 32);
            this.txtImport.Name = "txtImport";
            this.txtImport.Size = new System.Drawing.Size(250, 20);
            this.txtImport.TabIndex = 11;
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(338, 30);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(30, 23);
            this.btnImport.TabIndex = 12;
            this.btnImport.Text = "...";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(338, 4);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(30, 23);
            this.btnExport.TabIndex = 9;
            this.btnExport.Text = "...";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // txtExport
            // 
            this.txtExport.Location = new System.Drawing.Point(83, 6);
            this.txtExport.Name = "txtExport";
            this.txtExport.Size = new System.Drawing.Size(249, 20);
            this.txtExport.TabIndex = 8;
            // 
            // lblExport
            // 
            this.lblExport.AutoSize = true;
            this.lblExport.Location = new System.Drawing.Point(4, 9);
            this.lblExport.Name = "lblExport";
            this.lblExport.Size = new System.Drawing.Size(69, 13);
            this.lblExport.TabIndex = 7;
            this.lblExport.Text = "Export folder:";
            // 
            // btnPdf
            // 
            this.btnPdf.Location = new System.Drawing.Point(353, 246);
            this.btnPdf.Name = "btnPdf";
            this.btnPdf.Size = new System.Drawing.Size(30, 23);
            this.btnPdf.TabIndex = 19;
            this.btnPdf.Text = "...";
            this.btnPdf.UseVisualStyleBackColor = true;
            this.btnPdf.Visible = false;
            this.btnPdf.Click += new System.EventHandler(this.btnPdf_Click);
            // 
            // txtPdf
            // 
            this.txtPdf.Location = new System.Drawing.Point(98, 248);
            this.txtPdf.Name = "txtPdf";
            this.txtPdf.Size = new System.Drawing.Size(249, 20);
            this.txtPdf.TabIndex = 18;
            this.txtPdf.Visible = false;
            // 
            // lblPdf
            // 
            this.lblPdf.AutoSize = true;
            this.lblPdf.Location = new System.Drawing.Point(19, 251);
            this.lblPdf.Name = "lblPdf";
            this.lblPdf.Size = new System.Drawing.Size(55, 13);
            this.lblPdf.TabIndex = 17;
            this.lblPdf.Text = "Pdf folder:";
            this.lblPdf.Visible = false;
            // 
            // chkLockCompanyFile
            // 
            this.chkLockCompanyFile.AutoSize = true;
            this.chkLockCompanyFile.Location = new System.Drawing.Point(6, 6);
            this.chkLockCompanyFile.Name = "chkLockCompanyFile";
            this.chkLockCompanyFile.Size = new System.Drawing.Size(116, 17);
            this.chkLockCompanyFile.TabIndex = 23;
            this.chkLockCompanyFile.Text = "Lock Company File";
            this.chkLockCompanyFile.UseVisualStyleBackColor = true;
            // 
            // lblSageExample
            // 
            this.lblSageExample.AutoSize = true;
            this.lblSageExample.Location = new System.Drawing.Point(6, 32);
            this.lblSageExample.Name = "lblSageExample";
            this.lblSageExample.Size = new System.Drawing.Size(283, 13);
            this.lblSageExample.TabIndex = 27;
            this.lblSageExample.Text = "For example:  C:\\Sage\\Sage 100 Standard\\MAS90\\Home";
            // 
            // btnSage
            // 
            this.btnSage.Location = new System.Drawing.Point(340, 7);
            this.btnSage.Name = "btnSage";
            this.btnSage.Size = new System.Drawing.Size(30, 23);
            this.btnSage.TabIndex = 26;
            this.btnSage.Text = "...";
            this.btnSage.UseVisualStyleBackColor = true;
            this.btnSage.Click += new System.EventHandler(this.btnSage_Click);
            // 
            // txtSageFolder
            // 
            this.txtSageFolder.Location = new System.Drawing.Point(128, 9);
            this.txtSageFolder.Name = "txtSageFolder";
            this.txtSageFolder.Size = new System.Drawing.Size(206, 20);
            this.txtSageFolder.TabIndex = 25;
            // 
            // lblSage
            // 
            this.lblSage.AutoSize = true;
            this.lblSage.Location = new System.Drawing.Point(6, 12);
            this.lblSage.Name = "lblSage";
            this.lblSage.Size = new System.Drawing.Size(116, 13);
            this.lblSage.TabIndex = 24;
            this.lblSage.Text = "Sage 100 Home folder:";
            // 
            // lblBC
            // 
            this.lblBC.AutoSize = true;
            this.lblBC.Location = new System.Drawing.Point(6, 12);
            this.lblBC.Name = "lblBC";
            this.lblBC.Size = new System.Drawing.Size(53, 13);
            this.lblBC.TabIndex = 20;
            this.lblBC.Text = "BC folder:";
            // 
            // btnBC
            // 
            this.btnBC.Location = new System.Drawing.Point(340, 8);
            this.btnBC.Name = "btnBC";
            this.btnBC.Size = new System.Drawing.Size(30, 23);
            this.btnBC.TabIndex = 22;
            this.btnBC.Text = "...";
            this.btnBC.UseVisualStyleBackColor = true;
            this.btnBC.Click += new System.EventHandler(this.btnBC_Click);
            // 
            // txtBC
            // 
            this.txtBC.Location = new System.Drawing.Point(84, 9);
            this.txtBC.Name = "txtBC";
            this.txtBC.Size = new System.Drawing.Size(250, 20);
            this.txtBC.TabIndex = 21;
            // 
            // tabs
            // 
            this.tabs.Controls.Add(this.tabQB);
            this.tabs.Controls.Add(this.tabBC);
            this.tabs.Controls.Add(this.tabSage);
            this.tabs.Controls.Add(this.tabASCII);
            this.tabs.Location = new System.Drawing.Point(12, 134);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            this.tabs.Size = new System.Drawing.Size(487, 108);
            this.tabs.TabIndex = 28;
            // 
            // tabQB
            // 
            this.tabQB.Controls.Add(this.chkLockCompanyFile);
            this.tabQB.Location = new System.Drawing.Point(4, 22);
            this.tabQB.Name = "tabQB";
            this.tabQB.Padding = new System.Windows.Forms.Padding(3);
            this.tabQB.Size = new System.Drawing.Size(479, 82);
            this.tabQB.TabIndex = 0;
            this.tabQB.Text = "QuickBooks";
            this.tabQB.UseVisualStyleBackColor = true;
            // 
            // tabBC
            // 
            this.tabBC.Controls.Add(this.txtBC);
            this.tabBC.Controls.Add(this.lblBC);
            this.tabBC.Controls.Add(this.btnBC);
            this.tabBC.Location = new System.Drawing.Point(4, 22);
            this.tabBC.Name = "tabBC";
            this.tabBC.Padding = new System.Windows.Forms.Padding(3);
            this.tabBC.Size = new System.Drawing.Size(479, 82);
            this.tabBC.TabIndex = 1;
            this.tabBC.Text = "Business Central";
            this.tabBC.UseVisualStyleBackColor = true;
            // 
            // tabSage
            // 
            this.tabSage.Controls.Add(this.btnSage);
            this.tabSage.Controls.Add(this.lblSage);
            this.tabSage.Controls.Add(this.lblSageExample);
            this.tabSage.Controls.Add(this.txtSageFolder);
            this.tabSage.Location = new System.Drawing.Point(4, 22);
            this.tabSage.Name = "tabSage";
            this.tabSage.Padding = new System.Windows.Forms.Padding(3);
            this.tabSage.Size = new System.Drawing.Size(479, 82);
            this.tabSage.TabIndex = 2;
            this.tabSage.Text = "Sage";
            this.tabSage.UseVisualStyleBackColor = true;
            // 
            // tabASCII
            // 
            this.tabASCII.Controls.Add(this.txtExport);
            this.tabASCII.Controls.Add(this.lblImport);
            this.tabASCII.Controls.Add(this.txtImport);
            this.tabASCII.Controls.Add(this.btnImport);
            this.tabASCII.Controls.Add(this.btnExport);
            this.tabASCII.Controls.Add(this.lblExport);
            this.tabASCII.Location = new System.Drawing.Point(4, 22);
            this.tabASCII.Name = "tabASCII";
            this.tabASCII.Padding = new System.Windows.Forms.Padding(3);
            this.tabASCII.Size = new System.Drawing.Size(479, 82);
            this.tabASCII.TabIndex = 3;
            this.tabASCII.Text = "File";
            this.tabASCII.UseVisualStyleBackColor = true;
            // 
            // chkProxy
            // 
            this.chkProxy.AutoSize = true;
            this.chkProxy.Location = new System.Drawing.Point(12, 107);
            this.chkProxy.Name = "chkProxy";
            this.chkProxy.Size = new System.Drawing.Size(111, 17);
            this.chkProxy.TabIndex = 29;
            this.chkProxy.Text = "Use Proxy Server:";
            this.chkProxy.UseVisualStyleBackColor = true;
            this.chkProxy.CheckedChanged += new System.EventHandler(this.chkProxy_CheckedChanged);
            // 
            // lblProxyServer
            // 
            this.lblProxyServer.AutoSize = true;
            this.lblProxyServer.Location = new System.Drawing.Point(129, 108);
            this.lblProxyServer.Name = "lblProxyServer";
            this.lblProxyServer.Size = new System.Drawing.Size(41, 13);
            this.lblProxyServer.TabIndex = 30;
            this.lblProxyServer.Text = "Server:";
            // 
            // txtProxyServer
            // 
            this.txtProxyServer.Location = new System.Drawing.Point(176, 105);
            this.txtProxyServer.Name = "txtProxyServer";
            this.txtProxyServer.ReadOnly = true;
            this.txtProxyServer.Size = new System.Drawing.Size(116, 20);
            this.txtProxyServer.TabIndex = 31;
            // 
            // lblProxyPort
            // 
            this.lblProxyPort.AutoSize = true;
            this.lblProxyPort.Location = new System.Drawing.Point(298, 108);
            this.lblProxyPort.Name = "lblProxyPort";
            this.lblProxyPort.Size = new System.Drawing.Size(29, 13);
            this.lblProxyPort.TabIndex = 32;
            this.lblProxyPort.Text = "Port:";
            // 
            // numericProxyPort
            // 
            this.numericProxyPort.Location = new System.Drawing.Point(333, 105);
            this.numericProxyPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericProxyPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericProxyPort.Name = "numericProxyPort";
            this.numericProxyPort.ReadOnly = true;
            this.numericProxyPort.Size = new System.Drawing.Size(68, 20);
            this.numericProxyPort.TabIndex = 34;
            this.numericProxyPort.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // frmSettings
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(511, 313);
            this.Controls.Add(this.numericProxyPort);
            this.Controls.Add(this.lblProxyPort);
            this.Controls.Add(this.txtProxyServer);
            this.Controls.Add(this.lblProxyServer);
            this.Controls.Add(this.chkProxy);
            this.Controls.Add(this.tabs);
            this.Controls.Add(this.btnPdf);
            this.Controls.Add(this.txtPdf);
            this.Controls.Add(this.lblPdf);
            this.Controls.Add(this.chkStartAutomatically);
            this.Controls.Add(this.chkNotifyOnEverySync);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtSchedMinutes);
            this.Controls.Add(this.chkPopupOnError);
            this.Controls.Add(this.chkPopupMessageOnNewTrans);
            this.Controls.Add(this.lblMinutes);
            this.Controls.Add(this.lblSchedule);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.Load += new System.EventHandler(this.frmSettings_Load);
            ((System.ComponentModel.ISupportInitialize)(this.txtSchedMinutes)).EndInit();
            this.tabs.ResumeLayout(false);
            this.tabQB.ResumeLayout(false);
            this.tabQB.PerformLayout();
            this.tabBC.ResumeLayout(false);
            this.tabBC.PerformLayout();
            this.tabSage.ResumeLayout(false);
            this.tabSage.PerformLayout();
            this.tabASCII.ResumeLayout(false);
            this.tabASCII.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericProxyPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}

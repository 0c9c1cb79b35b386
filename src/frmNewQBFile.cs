using System;
using System.Windows.Forms;

namespace SeldaTia
{
    /// <summary>
    /// Asks whether to sync with the company file that QuickBooks has open from now on, when it
    /// is not the stored one.
    /// </summary>
    public partial class frmNewQBFile : Form
    {
        public DialogResult ReturnValue = DialogResult.None;

        public frmNewQBFile(string oldFileName, string newFileName, string companyName, Form owner)
        {
            InitializeComponent();
            Owner = owner;
            lblMessage.Text = string.Format(
                "QuickBooks has another company file open than the one that syncs with {0}.\r\n\r\n" +
                "Old file: {1}\r\nNew file: {2}\r\n\r\nDo you want to sync with the new file from now on?",
                companyName, oldFileName, newFileName);
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            ReturnValue = DialogResult.Yes;
            Close();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            ReturnValue = DialogResult.No;
            Close();
        }
    }
}

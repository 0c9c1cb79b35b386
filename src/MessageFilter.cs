/*
 * Application-wide hook for the two registered broadcast messages. Show-me brings up the main
 * form, and exit permits and performs shutdown. Any other message returns false and is passed on.
 */
using System.Windows.Forms;

namespace SeldaTia
{
	public class MessageFilter : IMessageFilter
	{
		private frmMain form;

		public MessageFilter(frmMain form)
		{
			this.form = form;
		}

		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg == NativeMethods.WM_SHOWME)
			{
				form.ShowMe();
				return true;
			}
			else if (m.Msg == NativeMethods.WM_EXIT)
			{
				form.allowExit = true;
				form.Close();
				Application.Exit();
				
				return true;
			}

			return false;
		}
	}
}

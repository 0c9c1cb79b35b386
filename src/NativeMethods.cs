/*
 * Win32 declarations shared by the program. PostMessage and two names registered with
 * RegisterWindowMessage carry cross-process messages that a running instance filters for.
 * ShellExecute takes a ShowCommands value, and GetShortPathName fills a caller-supplied buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SeldaTia
{
	class NativeMethods
	{
		[DllImport("user32")]
		public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
		[DllImport("user32")]
		public static extern int RegisterWindowMessage(string message);
		/// <summary>
		/// RegisterWindowMessage returns the same number for the same string in every process, so
		/// other instances and the installer reach the running copy without knowing its window
		/// handle.
		/// </summary>
		public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SELDATIA_SHOWME");
		public static readonly int WM_EXIT = RegisterWindowMessage("WM_SELDATIA_EXIT");

		/// <summary>
		/// Posting to this handle sends the message to every top-level window.
		/// </summary>
		public const int HWND_BROADCAST = 0xffff;
		public const int WM_CLOSE = 0x0010;

		[DllImport("shell32.dll")]
		public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation,
			string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern int GetShortPathName(
			string pathName,
			StringBuilder shortName,
			int cbShortName);

		public enum ShowCommands : int
		{
			SW_HIDE = 0,
			SW_SHOWNORMAL = 1,
			SW_NORMAL = 1,
			SW_SHOWMINIMIZED = 2,
			SW_SHOWMAXIMIZED = 3,
			SW_MAXIMIZE = 3,
			SW_SHOWNOACTIVATE = 4,
			SW_SHOW = 5,
			SW_MINIMIZE = 6,
			SW_SHOWMINNOACTIVE = 7,
			SW_SHOWNA = 8,
			SW_RESTORE = 9,
			SW_SHOWDEFAULT = 10,
			SW_FORCEMINIMIZE = 11,
			/// <summary>
			/// SW_MAX is an alias for the highest value, 11.
			/// </summary>
			SW_MAX = 11
		}
	}
}

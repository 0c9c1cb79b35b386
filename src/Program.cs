using System;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

namespace SeldaTia
{
	static class Program
	{
		public const string MutexName = "{EAA0D5D3-45C6-4AAE-8C7B-40A057BD70E2}";

		public static frmMain frmMain = null;

		/// <summary>
		/// The mutex is system-wide and named by this GUID. Only the first process to create it
		/// owns it.
		/// </summary>
		static Mutex mutex = new Mutex(true, MutexName);

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			AppDomain.CurrentDomain.UnhandledException +=
				new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			string[] args = Environment.GetCommandLineArgs();
			// When started with INSTALLER, the program launches a fresh copy of itself and exits.
			// args[0] is the program's own path, so the argument is args[1].
			if (args.Length == 2 && args[1] == "INSTALLER")
			{
				Process.Start(Application.ExecutablePath);

				return;
			}

			// A zero timeout makes this a non-blocking test. It succeeds only if this process owns
			// the mutex, so a second copy goes straight to the else branch.
			if (mutex.WaitOne(TimeSpan.Zero, true))
			{
				try
				{
					Logging.Entry(string.Format("SeldaTia version {0}", GetVersion()));

					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					
					Settings.SyncStatus = "";
					frmMain = new frmMain(!Environment.CommandLine.ToLowerInvariant().Contains("/systrayonly"));
					frmMain.Hide();
					Application.Run(frmMain);
					// Application.Run returns only after the main form closes, so the service is
					// stopped on the way out.
					Service.Stop();
				}
				finally
				{
					// The mutex is released in finally so a later launch can become the single
					// instance even after an exception.
					mutex.ReleaseMutex();
				}
			}
			else
			{
				// A second copy does not start. It asks the running copy to show itself.
				NativeMethods.PostMessage(
					(IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
				return;
			}
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Logging.Entry(e.ExceptionObject.ToString());
		}

		public static string GetVersion()
		{
			return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
	}
}

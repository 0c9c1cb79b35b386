/*
 * Runs at setup time. Before uninstalling, it broadcasts the registered exit message to all
 * top-level windows so that a running copy of the program shuts itself down. Everything else is
 * left to the base Installer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;

namespace SeldaTia
{
	[RunInstaller(true)]
	public class Installer1 : Installer
	{
		private IContainer components;

		public Installer1()
		{
			InitializeComponent();
		}

		protected override void OnBeforeUninstall(IDictionary savedState)
		{
			// PostMessage returns without waiting, so the uninstall goes on whether or not the
			// program has closed.
			NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_EXIT, IntPtr.Zero, IntPtr.Zero);
			base.OnBeforeUninstall(savedState);
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
		}
	}
}

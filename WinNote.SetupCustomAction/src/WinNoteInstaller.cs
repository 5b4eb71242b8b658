/*
 * Installer custom action for WinNote setup. Install ends running winnote processes, replaces the
 * startup shortcut and deletes an unreadable trial status file. Commit can wipe the user notes
 * folder and launch the program. Uninstall and Rollback remove the startup shortcut.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Configuration.Install;
using WinNote.Common;

namespace WinNote.SetupCustomAction
{
	/// <summary>
	/// RunInstaller(true) lets installer tools find and run this class.
	/// </summary>
	[RunInstaller(true)]
	public class WinNoteInstaller : Installer
	{
		private  System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		public WinNoteInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		public override void Install(IDictionary savedState)
		{
			// Ends every process named winnote and does not wait for it to exit.
			foreach (Process p in Process.GetProcessesByName("winnote"))
				p.Kill();

			// File.Copy without overwrite throws if the target exists, so the old shortcut is
			// removed first.
			if (File.Exists(Constants.StartupShortcut))
				File.Delete(Constants.StartupShortcut);

			if (Directory.Exists(Constants.StartupDir))
			{
				// The path is built by plain concatenation, so targetdir must end with a
				// separator.
				File.Copy(Context.Parameters["targetdir"] + Constants.WinNoteShortcut,
								Constants.StartupShortcut);
			}

			if (File.Exists(SerialHandling.sTrialStatusFile))
			{
				TrialSupport tment = new TrialSupport();
				try 
				{
					// If deserializing fails or the cast to TrialSupport fails, the trial file is
					// deleted.
					tment = (TrialSupport)Common.Common.DeserializeFromFile(SerialHandling.sTrialStatusFile);
				}
				catch (Exception)
				{
					File.Delete(SerialHandling.sTrialStatusFile);
				}
			}
		
			base.Install(savedState);
		}

		public override void Commit(IDictionary savedState)
		{
			// Only the exact string "1" enables the wipe. A missing or other value skips it.
			if (Context.Parameters["dboverwritte"] == "1")
			{
				if (Directory.Exists (Constants.UserDbDir))
				{
					// The recursive delete runs only if the user answers Yes.
					if (MessageBox.Show("All existing Notes will be deleted. Are you sure?", "WinNote", MessageBoxButtons.YesNo,
						MessageBoxIcon.Question) == DialogResult.Yes)
						Directory.Delete(Constants.UserDbDir, true);
				}
			}

			base.Commit (savedState);

			if (Context.Parameters["dolaunch"] == "1")
			{
				ProcessStartInfo si = new ProcessStartInfo (Context.Parameters["targetdir"] + "launcher.exe");
				si.UseShellExecute = true;
				Process.Start (si);
			}
			else
				MessageBox.Show("Use WinNote icon on desktop to launch program after installation", "WinNote", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}


		public override void Uninstall(IDictionary savedState)
		{
			foreach (Process p in Process.GetProcessesByName("winnote"))
				p.Kill();

			if (File.Exists(Constants.StartupShortcut))
				File.Delete(Constants.StartupShortcut);

			base.Uninstall (savedState);
		}


		/// <summary>
		/// Removes any shortcut that Install copied before the failure.
		/// </summary>
		public override void Rollback(IDictionary savedState)
		{
			if (File.Exists(Constants.StartupShortcut))
				File.Delete(Constants.StartupShortcut);
			
			base.Rollback (savedState);
		}
	}
}

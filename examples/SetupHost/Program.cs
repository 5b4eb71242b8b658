/*
 * Drives WinNoteInstaller from the command line and turns each step's outcome into a printed line
 * and an exit code, with one savedState dictionary passing through every step.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using WinNote.SetupCustomAction;

namespace WinNote.Examples
{
    // Does the setup host's part for WinNoteInstaller: each /key=value argument goes into its
    // Context; /u runs Uninstall, else Install then Commit, and Rollback when Install throws.
    class SetupHost
    {
        static int Main(string[] args)
        {
            WinNoteInstaller installer = new WinNoteInstaller();
            installer.Context = new InstallContext();
            bool uninstall = false;
            foreach (string arg in args)
            {
                // Only "/key=value" with a non-empty key is taken: "/dolaunch=1" sets dolaunch to
                // "1", while "/=x" (eq is 1) and arguments without a leading slash are ignored.
                int eq = arg.IndexOf('=');
                if (arg == "/u")
                    uninstall = true;
                else if (arg.StartsWith("/") && eq > 1)
                    installer.Context.Parameters[arg.Substring(1, eq - 1)] = arg.Substring(eq + 1);
            }

            IDictionary savedState = new Hashtable();
            if (uninstall)
                return Run("Uninstall", delegate { installer.Uninstall(savedState); });
            if (Run("Install", delegate { installer.Install(savedState); }) != 0)
            {
                // The rollback's own result is ignored; a failed install returns 1 either way.
                Run("Rollback", delegate { installer.Rollback(savedState); });
                return 1;
            }
            return Run("Commit", delegate { installer.Commit(savedState); });
        }

        /// <summary>
        /// Catches any exception from the step and reports it as exit code 1, so Main can still
        /// choose to run Rollback.
        /// </summary>
        static int Run(string step, Action action)
        {
            try
            {
                action();
                Console.WriteLine(step + ": done");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(step + ": failed: " + e.Message);
                return 1;
            }
        }
    }
}

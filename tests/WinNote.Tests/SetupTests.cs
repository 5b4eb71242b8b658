/*
 * Runs WinNoteInstaller's steps directly against temporary folders and the real per-user paths,
 * checking the startup shortcut, ending a running copy, the trial status file and the launch after
 * Commit.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WinNote.Common;
using WinNote.SetupCustomAction;
using Xunit;

namespace WinNote.Tests
{
    public class SetupTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random target
        /// folder, which the constructor seeds with a shortcut whose content is "new".
        /// </summary>
        private readonly string _target = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + Path.DirectorySeparatorChar;

        public SetupTests()
        {
            File.WriteAllText(_target + Constants.WinNoteShortcut, "new");
        }

        // the installer as the setup's host hands it on: targetdir ends with a separator
        private WinNoteInstaller Installer(params string[] parameters)
        {
            WinNoteInstaller installer = new WinNoteInstaller();
            installer.Context = new InstallContext();
            installer.Context.Parameters["targetdir"] = _target;
            for (int i = 0; i < parameters.Length; i += 2)
                installer.Context.Parameters[parameters[i]] = parameters[i + 1];
            return installer;
        }

        [Fact]
        public void InstallReplacesTheStartupShortcutAndUninstallAndRollbackRemoveIt()
        {
            // The "old" content tells whether Install replaced the existing shortcut.
            Directory.CreateDirectory(Constants.StartupDir);
            File.WriteAllText(Constants.StartupShortcut, "old");
            Installer().Install(new Hashtable());
            Assert.Equal("new", File.ReadAllText(Constants.StartupShortcut));

            Installer().Uninstall(new Hashtable());
            Assert.False(File.Exists(Constants.StartupShortcut));
            Installer().Install(new Hashtable());
            Installer().Rollback(new Hashtable());
            Assert.False(File.Exists(Constants.StartupShortcut));
        }

        [Fact]
        public void InstallWithNoStartupFolderCopiesNothing()
        {
            if (Directory.Exists(Constants.StartupDir))
                Directory.Delete(Constants.StartupDir, true);
            Installer().Install(new Hashtable());
            Assert.False(File.Exists(Constants.StartupShortcut));
        }

        [Fact]
        public void InstallEndsRunningWinNote()
        {
            // Starts sleep for 60 seconds under the name winnote in the target folder; the test
            // passes only if Install ends that process within 10 seconds.
            File.Copy("/bin/sleep", _target + "winnote");
            Process winnote = Process.Start(_target + "winnote", "60");
            Installer().Install(new Hashtable());
            Assert.True(winnote.WaitForExit(10000));
        }

        [Fact]
        public void InstallDeletesATrialFileThatDoesNotReadBack()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SerialHandling.sTrialStatusFile));
            Common.Common.SerializeToFile(new TrialSupport(), SerialHandling.sTrialStatusFile);
            Installer().Install(new Hashtable());
            Assert.True(File.Exists(SerialHandling.sTrialStatusFile));

            // Contents that do not deserialize make Install delete the file, while a readable
            // TrialSupport is kept.
            File.WriteAllText(SerialHandling.sTrialStatusFile, "broken");
            Installer().Install(new Hashtable());
            Assert.False(File.Exists(SerialHandling.sTrialStatusFile));
        }

        [Fact]
        public void CommitLaunchesTheProgramAndKeepsTheNotes()
        {
            // The launcher is a shell script that touches a marker file, so the test can see that
            // Commit started it.
            File.WriteAllText(_target + "launcher.exe", "#!/bin/sh\ntouch " + _target + "launched\n");
            Process.Start("chmod", "+x " + _target + "launcher.exe").WaitForExit();
            Directory.CreateDirectory(Constants.UserDbDir);
            // With dolaunch set to 1 and dboverwritte to 0, Commit must start the launcher and
            // leave the store folder in place.
            Installer("dolaunch", "1", "dboverwritte", "0").Commit(new Hashtable());
            Assert.True(Directory.Exists(Constants.UserDbDir));
            // The launch may finish after Commit returns, so the test polls up to 100 times at 100
            // ms, about 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(_target + "launched"); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(_target + "launched"));
        }
    }
}

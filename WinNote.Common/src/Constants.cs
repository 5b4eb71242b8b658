/*
 * Fixes once, at type initialization, the shared per-user paths: the store file in a WinNote
 * folder under application data, and the shortcut's path in the Startup folder.
 */
using System;
using System.IO;

namespace WinNote.Common
{
    public class Constants
    {
        public static readonly string UserDbDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WinNote");
        public static readonly string UserDbPath = Path.Combine(UserDbDir, "store.mdb");

        // the user's Startup folder, built by hand: Mono returns "" for SpecialFolder.Startup
        public static readonly string StartupDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Microsoft", "Windows", "Start Menu", "Programs", "Startup");
        /// <summary>
        /// Kept as a bare name so it can be joined to other folders too.
        /// </summary>
        public const string WinNoteShortcut = "WinNote.lnk";
        public static readonly string StartupShortcut = Path.Combine(StartupDir, WinNoteShortcut);
    }
}

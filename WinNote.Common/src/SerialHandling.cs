using System;
using System.IO;

namespace WinNote.Common
{
    public class SerialHandling
    {
        // kept apart from Constants.UserDbDir, so deleting the notes never resets a trial
        public static readonly string sTrialStatusFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WinNote", "trial.dat");
    }

    [Serializable]
    public class TrialSupport
    {
    }
}

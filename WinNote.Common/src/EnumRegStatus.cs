using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;

namespace WinNote.Common
{
    /*
     * Registration state
     * 0 - registered
     * 1 - Trial period
     * 2 - Trial period is over
     */
    [Serializable]
    public enum EnumRegStatus { Registered, Trial, TrialIsOwer }
}

/*
 * Sequential-layout struct mirroring the Win32 WINDOWPLACEMENT fields in declared order, for
 * native calls.
 */
using System.Runtime.InteropServices;
using System.Drawing;

namespace WinNote.Common
{
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public System.Drawing.Point ptMinPosition;
        public System.Drawing.Point ptMaxPosition;
        public Rectangle rcNormalPosition;
    }

}

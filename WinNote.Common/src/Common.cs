/*
 * Shared helpers and settings types for the note program. Two static fields, ProgramOptions and
 * DBMan, hold process-wide state. The helpers convert colors to hex, serialize objects to byte
 * arrays with SOAP or to files with the binary formatter, and trace the current call stack.
 * WinConst holds the Win32 message and flag values that ToolStripEx compares against when
 * filtering window messages. Preferences is the serializable options bag, and the two interfaces
 * declare search and toolbar contracts for forms.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Data.OleDb;

namespace WinNote.Common
{
    public class Common
    {

        /// <summary>
        /// Process-wide shared instances that every caller sees. Nothing in this class assigns
        /// them, so they stay null until set from outside it.
        /// </summary>
        public static Preferences ProgramOptions;
        public static DBManager DBMan;
        public static string ConvertColorToStr(Color color)
        {
            // Each channel becomes two uppercase hex digits in R, G, B order, and alpha is
            // dropped. For example, (255,255,180) gives "FFFFB4".
            return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }
        public static int ConvertColorBGRToInt(Color color)
        {
            // The channel order is reversed so red lands in the low byte. For (255,255,180) the
            // string is "B4FFFF", which parses as hex to 11862015. Alpha is ignored.
            string sNum = color.B.ToString("X2") + color.G.ToString("X2") + color.R.ToString("X2");
            return Int32.Parse(sNum,System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// SOAP-formats obj into an in-memory buffer, and ToArray copies the bytes out before the
        /// stream is disposed. Every object in the graph must be serializable. DoDeserialize
        /// reverses this, and DBManager.UpdateGlobalItem stores this output in ItemData.
        /// </summary>
        public static byte[] DoSerialize(object obj)
        {
            SoapFormatter formatter = new SoapFormatter();
            using (MemoryStream sr = new MemoryStream(100))
            {
                formatter.Serialize(sr, obj);
                return sr.ToArray();
            }
        }
        public static object DoDeserialize(byte[] arr)
        {
            SoapFormatter formatter = new SoapFormatter();
            using (MemoryStream sr = new MemoryStream(arr))
            {
                return formatter.Deserialize(sr);
            }
        }
        /// <summary>
        /// Uses the binary format, not SOAP, so these files cannot be read back with DoDeserialize,
        /// only with DeserializeFromFile. FileMode.Create overwrites any existing file.
        /// </summary>
        public static void SerializeToFile(object obj, string fileName)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (FileStream sr = new FileStream(fileName, FileMode.Create))
            {
                formatter.Serialize(sr, obj);
            }
        }
        public static object DeserializeFromFile(string fileName)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            // FileMode.Open throws if the file does not exist.
            using (FileStream sr = new FileStream(fileName, FileMode.Open))
            {
                return formatter.Deserialize(sr);
            }
        }

        public static void TraceCallStack()
        {
            // Skipping one frame drops TraceCallStack itself, so frame 0 is the method that called
            // it.
            StackTrace st = new StackTrace(1, true);
            StackFrame sf = st.GetFrame(0);
            if (sf != null)
            {
                System.Reflection.MethodBase mb = sf.GetMethod();
                StringBuilder b = new StringBuilder();
                b.Append(mb.ReflectedType.Name);
                b.Append(".");
                b.Append(mb.Name);
                b.Append("(");

                bool first = true;
                foreach (System.Reflection.ParameterInfo pi in mb.GetParameters())
                {
                    if (first == false)
                    {
                        b.Append(", ");
                       
                    }
                    first = false;
                    b.Append(pi.ParameterType.Name);
                    b.Append(" ");
                    b.Append(pi.Name);
                }
                b.Append(");");

                // The output looks like "Form.Save(String path); called from
                // Form.OnClick:Program.Main:". Parameters are listed only for the first frame, and
                // every outer frame's name ends with a colon, including the last.
                int i = 1;
                sf = st.GetFrame(i);
                if (sf != null)
                {
                    b.Append(" called from ");
                }
                while (sf != null)
                {
                    mb = sf.GetMethod();
                    b.Append(mb.ReflectedType.Name);
                    b.Append(".");
                    b.Append(mb.Name);
                    b.Append(":");
                    i++;
                    sf = st.GetFrame(i);
                }

                Trace.WriteLine(b.ToString());
            }
        }

        /// <summary>
        /// Read once when the class is initialized, so later changes to the system border size are
        /// not reflected.
        /// </summary>
        public static int BorderWidth = SystemInformation.FrameBorderSize.Width;
    }

    public class WinConst
    {
        public const uint SW_SHOWMINIMIZED = 2;
        public const uint SW_MINIMIZE = 6;
        public const uint SW_RESTORE = 9;


        public const uint WM_MOUSEMOVE = 0x0200;
        public const uint WM_MOUSEACTIVATE = 0x0021;

        public const uint MA_ACTIVATE = 1;
        public const uint MA_ACTIVATEANDEAT = 2;
        public const uint MA_NOACTIVATE = 3;
        public const uint MA_NOACTIVATEANDEAT = 4;

        public const uint MOUSEEVENTF_LEFTDOWN = 0x0002;
        public const uint MOUSEEVENTF_LEFTUP = 0x0004;
        public const uint MOUSEEVENTF_RIGHTDOWN = 0x0008;
        public const uint MOUSEEVENTF_RIGHTUP = 0x0010;

        public const int GWL_STYLE = -16;

        public const uint WS_CHILD = 0x40000000;

    }

    /// <summary>
    /// Serializable lets the formatters in Common persist the options. The field initializers
    /// supply the defaults for a newly constructed instance.
    /// </summary>
    [Serializable]
    public class Preferences
    {

        public string FontName = "Arial";
        public int Transparency=0;
        public int FontSize=2;
        public Color NoteBackColor = Color.FromArgb(255,255,180);
        public int Language = 0;
        public bool AutoStartup = true;
    }

    public interface SearchableBrowser
    {
        bool Search(string text, bool forward, bool matchWholeWord, bool matchCase);
    }

    public interface IEditorForm
    {
        void ShowToolbar();
    }



}

/*
 * Checks the helpers in Common.Common and the ToolStripEx control: colour conversions, byte and
 * file serialization round trips, the call-stack trace line, and how the strip handles mouse moves
 * and mouse activation.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WinNote.Common;
using Xunit;

namespace WinNote.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ColoursConvertToRgbTextAndBgrNumber()
        {
            // With red 0x12, green 0xAB and blue 0x05 the text keeps RGB order, "12AB05", while
            // the number puts blue in the high byte, 0x05AB12.
            Color color = Color.FromArgb(0x12, 0xAB, 0x05);
            Assert.Equal("12AB05", Common.Common.ConvertColorToStr(color));
            Assert.Equal(0x05AB12, Common.Common.ConvertColorBGRToInt(color));
        }

        [Fact]
        public void ObjectsSerializeToBytesAndFiles()
        {
            Preferences prefs = new Preferences();
            prefs.FontSize = 7;
            Assert.Equal(7, ((Preferences)Common.Common.DoDeserialize(Common.Common.DoSerialize(prefs))).FontSize);

            string file = Path.GetTempFileName();
            Common.Common.SerializeToFile(prefs, file);
            Assert.Equal(7, ((Preferences)Common.Common.DeserializeFromFile(file)).FontSize);
            File.Delete(file);
        }

        /// <summary>
        /// Gathers everything written to Trace into one string; WriteLine adds no line break, so
        /// the assertion sees the text run together.
        /// </summary>
        private class Recorder : TraceListener
        {
            public string Text = "";
            public override void Write(string message) { Text += message; }
            public override void WriteLine(string message) { Text += message; }
        }

        /// <summary>
        /// The parameters exist only so the traced signature shows their types and names.
        /// </summary>
        private static void Traced(int count, string name)
        {
            Common.Common.TraceCallStack();
        }

        [Fact]
        public void TraceCallStackWritesTheCallerAndItsCallers()
        {
            Recorder recorder = new Recorder();
            Trace.Listeners.Add(recorder);
            Traced(1, "a");
            Trace.Listeners.Remove(recorder);
            Assert.StartsWith("CommonTests.Traced(Int32 count, String name); called from " +
                "CommonTests.TraceCallStackWritesTheCallerAndItsCallers:", recorder.Text);
        }

        // answers a mouse activation as Windows does for a click on an inactive window
        private class Strip : ToolStripEx
        {
            public IntPtr Send(uint msg)
            {
                Message m = Message.Create(Handle, (int)msg, IntPtr.Zero, IntPtr.Zero);
                WndProc(ref m);
                return m.Result;
            }
            protected override void DefWndProc(ref Message m)
            {
                base.DefWndProc(ref m);
                if (m.Msg == WinConst.WM_MOUSEACTIVATE)
                    m.Result = (IntPtr)WinConst.MA_ACTIVATEANDEAT;
            }
        }

        [Fact]
        public void ToolStripExDropsMouseMovesWhenUnfocusedAndLetsClicksThrough()
        {
            using (Form form = new Form())
            {
                Strip strip = new Strip();
                form.Controls.Add(strip);
                int moves = 0;
                strip.MouseMove += delegate { moves++; };
                // By default SuppressHighlighting drops the move, so no MouseMove is raised;
                // turning it off lets the next one through.
                strip.Send(WinConst.WM_MOUSEMOVE);
                Assert.Equal(0, moves);
                strip.SuppressHighlighting = false;
                strip.Send(WinConst.WM_MOUSEMOVE);
                Assert.Equal(1, moves);

                // Without ClickThrough the default activate-and-eat answer comes back unchanged;
                // with it the strip answers MA_ACTIVATE, so the click reaches the strip as well.
                Assert.Equal((IntPtr)WinConst.MA_ACTIVATEANDEAT, strip.Send(WinConst.WM_MOUSEACTIVATE));
                strip.ClickThrough = true;
                Assert.Equal((IntPtr)WinConst.MA_ACTIVATE, strip.Send(WinConst.WM_MOUSEACTIVATE));
            }
        }
    }
}

/*
 * ToolStrip subclass that filters two window messages. Mouse moves are dropped while the top-level
 * window lacks focus, so items do not highlight. With ClickThrough on, "activate and eat" is
 * turned into "activate", so the first click on an inactive window also reaches the button.
 */
using System;
using System.Windows.Forms;

namespace WinNote.Common
{
    #region ToolStripEx
    public class ToolStripEx : ToolStrip
    {

        /// <summary>
        /// Off by default, so unless enabled the first click on an inactive window only activates
        /// it.
        /// </summary>
        bool clickThrough;
        public bool ClickThrough
        {
            get 
            {
                return (clickThrough);
            }
            set
            {
                clickThrough = value;
            }
        }

        bool suppressHighlighting = true;

        // Controls whether to suppress highlighting of items
        // when our containing window is not active
        public bool SuppressHighlighting
        {
            get
            {
                return (suppressHighlighting);
            }
            set
            {
                suppressHighlighting = value;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // If we receive notifications to highlight items and
            // we're not the active window, don't pass them along.
            if (m.Msg == WinConst.WM_MOUSEMOVE && suppressHighlighting &&
                !TopLevelControl.ContainsFocus)
                return;

            // The base handler runs first so the activation result it sets in m.Result can be
            // inspected and rewritten afterwards.
            base.WndProc(ref m);

            // If we receive notification that our window is being activated at
            // the same time a mouse click takes place, let the ToolStrip
            // process the click instead of eating it.
            if (m.Msg == WinConst.WM_MOUSEACTIVATE && clickThrough && m.Result == (IntPtr)WinConst.MA_ACTIVATEANDEAT)
                m.Result = (IntPtr)WinConst.MA_ACTIVATE;
        }

    }
    #endregion // ToolStripEx
}

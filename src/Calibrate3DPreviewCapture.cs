/*
 * Finds where a running program keeps one 3D-preview coordinate by scanning its memory through
 * MemHaxer in two passes. Scan records every address holding the typed value. Detect rereads those
 * same addresses and keeps the ones now larger, so the value has to be increased in the preview
 * between the two clicks. A single survivor is stored in Offset and closes the dialog with OK;
 * Skip closes it with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Valvilio
{
    public partial class Calibrate3DPreviewCapture : Form
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, Int32 x, Int32 y, Int32 cx, Int32 cy, uint flags);
        [DllImport("user32.dll")]
        private static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;

        public MemHaxer mh;
        public ulong Offset;
        /// <summary>
        /// Addresses from the last Scan. Each Scan clears the list, and Detect never narrows it, so
        /// clicking Detect again refilters the full list.
        /// </summary>
        List<ulong> offsets = new List<ulong>();
        private double origVal;

        public Calibrate3DPreviewCapture(MemHaxer _mh)
        {
            this.mh = _mh;
            InitializeComponent();
            Msg("Ready");
        }

        public void Msg(string m)
        {
            // Add returns the new item's index, so setting TopIndex to it scrolls the log to the
            // latest line. Update repaints at once because the handlers run long loops on the UI
            // thread.
            loglistbox.TopIndex = loglistbox.Items.Add(m);
            loglistbox.Update();
        }

        private void coordBox_TextChanged(object sender, EventArgs e)
        {
            scanButton.Enabled = !string.IsNullOrEmpty((sender as TextBox).Text);
        }

        private void scanButton_Click(object sender, EventArgs e)
        {
            detectButton.Enabled = false;
            detectButton.Update();
            offsets.Clear();
            try
            {
                origVal = double.Parse(coordBox.Text);
            }
            catch (Exception)
            {
                Msg("Bad format");
                return;
            }

            // Zero is refused because the message warns that it gives too many matches.
            if (origVal == 0)
            {
                Msg("Please don't use 0.  There are gonna be a lot of matches.");
                return;
            }

            scanButton.Enabled = false;

            Msg("Scanning...");
            ulong start = 0;
            // SearchDouble returns 0 when nothing more is found. Each search restarts one past the
            // last hit, so the same address is not returned twice.
            while (true)
            {
                start = mh.SearchDouble(origVal, start + 1, 0xF0000000);
                if (start == 0)
                    break;
                offsets.Add(start);
            }
            Msg("Found " + offsets.Count + " matches");

            scanButton.Enabled = true;
            if (offsets.Count == 0)
            {
                Msg("Not enough. Try again.");
                return;
            }

            Msg("Ready");
            detectButton.Enabled = true;

            Focus3DPreview();
        }

        public static void Focus3DPreview()
        {
            IntPtr preview = FindWindow("TPreview3D", "3D Preview");

            if (preview != IntPtr.Zero)
            {
                // A zero insert-after handle is HWND_TOP, and NOMOVE|NOSIZE make the zero position
                // and size ignored, so the preview is only raised in z-order.
                SetWindowPos(preview, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
                InvalidateRect(preview, IntPtr.Zero, true);
            }
        }

        private void detectButton_Click(object sender, EventArgs e)
        {
            if (offsets.Count == 0)
            {
                Msg("Nothing to search for");
                return;
            }

            scanButton.Enabled = false;
            scanButton.Update();
            detectButton.Enabled = false;
            detectButton.Update();

            Msg("Filtering...");
            List<ulong> filtered = new List<ulong>();
            double dVal;
            foreach (ulong ok in offsets)
            {
                dVal = mh.ReadDouble(ok);
                // Only strictly larger readings pass. For example, typed 5.0 finds three
                // addresses; after moving to 7.0, one reads 7.0 and two still read 5.0, leaving
                // one result.
                if (dVal > origVal)
                {
                    filtered.Add(ok);
                }
            }

            Msg("Found " + filtered.Count + " results");

            scanButton.Enabled = true;
            scanButton.Update();
            detectButton.Enabled = true;
            detectButton.Update();

            if (filtered.Count == 0)
            {
                Msg("Start over");
                return;
            }
            if (filtered.Count > 1)
            {
                Msg("Need only one result. Start over");
                return;
            }
            Msg("Success");
            // Offset is set only on this path, so it is meaningful only after DialogResult.OK.
            Offset = filtered[0];
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}

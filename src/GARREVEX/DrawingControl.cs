/*
 * Wraps the Win32 WM_SETREDRAW message to pause and resume repainting of a control, and samples
 * the color of one screen pixel.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;



namespace GARREVEX
{
    class DrawingControl
    {
        [DllImport("user32.dll")]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 wMsg, bool wParam, Int32 lParam);

        private const int WM_SETREDRAW = 11;

        /// <summary>
        /// Stops the window from repainting until ResumeDrawing is called. Both methods skip a
        /// Panel that is not visible.
        /// </summary>
        public static void SuspendDrawing(Control parent)
        {
            if (parent is Panel)
                if (!parent.Visible)
                    return;

            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(Control parent)
        {
            if (parent is Panel)
                if (!parent.Visible)
                    return;

            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            // Refresh repaints at once, since changes made while redraw was off were not drawn.
            parent.Refresh();
        }

        public static Color GetPixelColor(Point position)
        {
            using (Bitmap ScreenPixel = new Bitmap(1, 1))
            {
                using (Graphics gdest = Graphics.FromImage(ScreenPixel))
                {
                    // Copies the 1x1 screen area at position into the bitmap. GetPixel returns a
                    // Color value, which stays valid after the bitmap is disposed.
                    gdest.CopyFromScreen(position, new Point(0, 0), new Size(1, 1));
                }
                return ScreenPixel.GetPixel(0, 0);
            }
        }
    }
}

/*
 * Pauses and resumes repainting of a WinForms control through the Win32 WM_SETREDRAW message, and
 * reads the colour of one screen pixel. SuspendDrawing and ResumeDrawing work as a pair around a
 * batch of changes, and ResumeDrawing ends with a full repaint.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace App
{
    class DrawingControl
    {
        [DllImport("user32.dll")]
        public static extern int SendMessage(System.IntPtr hWnd, int wMsg, bool wParam, int lParam);

        private const int WM_SETREDRAW = 11;

        public static void SuspendDrawing(System.Windows.Forms.Control parent)
        {
            // Both methods skip a hidden Panel with the same test, so a pair of calls made while
            // the panel stays hidden does nothing.
            if (parent is Panel && !parent.Visible)
                return;   //// 이유를 알 수 없지만 유틸이 보이지 않는 상태에서는 리드로우를 최대하면 유틸이 보여진다
            SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
        }

        public static void ResumeDrawing(System.Windows.Forms.Control parent)
        {
            if (parent is Panel && !parent.Visible)
                return;   //// 이유를 알 수 없지만 유틸이 보이지 않는 상태에서는 리드로우를 최대하면 유틸이 보여진다

            SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
            // Turning WM_SETREDRAW back on does not repaint by itself, so Refresh draws what
            // changed while drawing was off.
            parent.Refresh();
        }

        public static Color GetPixelColor(System.Drawing.Point position)
        {
            Color color;
            using (Bitmap bmp = new Bitmap(1, 1))
            {
                using (Graphics graphics = Graphics.FromImage(bmp))
                {
                    // Copies the 1×1 screen area at position into the bitmap's top-left corner,
                    // which GetPixel(0, 0) then reads.
                    graphics.CopyFromScreen(position, new System.Drawing.Point(0, 0), new Size(1, 1));
                }

                color = bmp.GetPixel(0, 0);
            }
            return color;
        }
    }
}

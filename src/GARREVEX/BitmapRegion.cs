using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing;

namespace GARREVEX
{
    /// <summary>
    /// 使控件背景透明
    /// </summary>
    public class BitmapRegion
    {
        /// <summary>
        /// 指定位图为交互图片
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="bitmap">位图</param>
        public static void CreateControlRegion(Control control, Bitmap bitmap)
        {
            // A null control or bitmap leaves the control untouched, with no exception thrown.
            if (control == null || bitmap == null)
            { return; }

            control.Width = bitmap.Width;
            control.Height = bitmap.Height;

            // The control is sized to the bitmap before the per-type branch, so the Form padding
            // below adds to the bitmap size rather than to the old size.
            if (control is Form)
            {
                Form frm = (Form)control;
                // With FormBorderStyle None set just after, the form ends up 15 by 35 pixels
                // larger than the bitmap, while the region still covers only the bitmap's pixels.
                frm.Width += 15;
                frm.Height += 35;

                frm.FormBorderStyle = FormBorderStyle.None;

                // Set background image
                frm.BackgroundImage = bitmap;

                // Make graphics path using the bitmap
                GraphicsPath gp = CalculateControlGraphicsPath(bitmap);

                // Set the resulting region to the form
                frm.Region = new Region(gp);
            }
            else if (control is Button)
            {
                Button btn = (Button)control;
                btn.Text = "";

                btn.Cursor = Cursors.Hand;

                // Set background image
                btn.BackgroundImage = bitmap;

                // Make graphics path using the bitmap
                GraphicsPath gp = CalculateControlGraphicsPath(bitmap);

                // Set the resulting region to the button
                btn.Region = new Region(gp);
            }
            else if(control is Label)
            {

            }else if (control is Panel)
            {
                control.BackgroundImage = bitmap;
            }
        }

        /// <summary>
        /// 交互背景图片
        /// </summary>
        /// <param name="control">控件</param>
        /// <param name="bitmap">控件的背景图片，但图片中有交互颜色</param>
        /// <param name="maskbitmap">如果不为空，则根据它生成最后的图片</param>
        public static void CreateControlRegion(Control control, Bitmap bitmap, Bitmap maskbitmap)
        {
            if (control == null || bitmap == null)
            { return; }
            // When a mask is given, its size, not the background bitmap's size, decides the
            // control size and region, so the two bitmaps should match in size.
            control.Width = maskbitmap == null ? bitmap.Width : maskbitmap.Width;
            control.Height = maskbitmap == null ? bitmap.Height : maskbitmap.Height;

            if (control is Form)
            {
                Form frm = (Form)control;
                frm.Width += 15;
                frm.Height += 35;

                frm.FormBorderStyle = FormBorderStyle.None;

                // Set background image
                frm.BackgroundImage = bitmap;

                // Make graphics path using the bitmap
                GraphicsPath gp = maskbitmap == null ? CalculateControlGraphicsPath(bitmap) : CalculateControlGraphicsPath(maskbitmap);

                // Set the resulting region to the form
                frm.Region = new Region(gp);
            }
            else if (control is Button)
            {
                Button btn = (Button)control;
                btn.Text = "";
                btn.FlatStyle = FlatStyle.Flat;

                btn.Cursor = Cursors.Hand;

                // Set background image
                btn.BackgroundImage = bitmap;

                // Make graphics path using the bitmap
                GraphicsPath gp = maskbitmap == null ? CalculateControlGraphicsPath(bitmap) : CalculateControlGraphicsPath(maskbitmap);

                // Set the resulting region to the button
                btn.Region = new Region(gp);
            }
            else
            {
                GraphicsPath gp = maskbitmap == null ? CalculateControlGraphicsPath(bitmap) : CalculateControlGraphicsPath(maskbitmap);
                control.Region = new Region(gp);

            }
        }

        /// <summary>
        /// 设置控件背景图片部分透明
        /// </summary>
        public static void CreateControlRegion(Control control, Bitmap bitmap, Rectangle area)
        {
            if (control == null || bitmap == null)
            { return; }

            // The control is placed and sized from area; the bitmap only decides how many strips
            // go into the region.
            control.Left = area.Left;
            control.Top = area.Top;
            control.Width = area.Width;
            control.Height = area.Height;

            // The region is one full-width strip per bitmap row, so it is just a rectangle of
            // area.Width by bitmap.Height. For example, a 40-row bitmap with area.Width 100 gives
            // a 100 by 40 region.
            GraphicsPath gp = new GraphicsPath();
            for (int i = 0; i < bitmap.Height; i++)
            {
                gp.AddRectangle(new Rectangle(0, i, area.Width, 1));
            }
            if (control is Form)
            {
                Form frm = (Form)control;
                frm.Width += 15;
                frm.Height += 35;

                frm.FormBorderStyle = FormBorderStyle.None;

                // Set background image
                frm.BackgroundImage = bitmap;

                // Set the resulting region to the form
                frm.Region = new Region(gp);
            }
            else if (control is Button)
            {
                Button btn = (Button)control;
                btn.Text = "";
                btn.FlatAppearance.BorderSize = 0;
                btn.FlatStyle = FlatStyle.Flat;

                btn.Cursor = Cursors.Hand;

                // Set background image
                btn.BackgroundImage = bitmap;

                // Set the resulting region to the button
                btn.Region = new Region(gp);
            }
            else if (control is Panel)
            {
                Panel panel = (Panel)control;
                panel.Text = "";

                panel.BackgroundImage = bitmap;
            }

        }

        /// <summary>
        /// 从位图 Bitmap 计算需要的 GraphicsPath 
        /// </summary>
        private static GraphicsPath CalculateControlGraphicsPath(Bitmap bitmap)
        {
            GraphicsPath gp = new GraphicsPath();

            // The top-left pixel decides the transparent color, so that corner must always be
            // background.
            Color transparentColor = bitmap.GetPixel(0, 0);
            int xRegStart = 0;
            for (int y = 0; y < bitmap.Height; y++)
            {
                xRegStart = 0;
                for (int x = 0; x < bitmap.Width; x++)
                {
                    // Colors are compared by ARGB value, so a pixel that differs only slightly in
                    // shade counts as opaque.
                    if (bitmap.GetPixel(x, y) != transparentColor)
                    {
                        xRegStart = x;

                        int xRegEnd = x;
                        for (xRegEnd = xRegStart; xRegEnd < bitmap.Width; xRegEnd++)
                        {
                            if (bitmap.GetPixel(xRegEnd, y) == transparentColor)
                            { break; }
                        }
                        // Example: with row pixels T,O,O,T, the run starts at 1, ends at 3, and
                        // gives Rectangle(1,y,2,1).
                        gp.AddRectangle(new Rectangle(xRegStart, y, xRegEnd - xRegStart, 1));
                        // Skips past the run. The outer x++ then also skips the transparent pixel
                        // at xRegEnd, which is safe since that pixel is transparent.
                        x = xRegEnd;
                    }
                }
            }
            return gp;
        }

    }
}

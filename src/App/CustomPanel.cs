/*
 * A double-buffered panel that hands its painting to an optional callbackPaint delegate before the
 * base Panel paint runs.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace App
{
	public class CustomPanel : Panel
	{
		public CustomPanel()
		{
			this.DoubleBuffered = true;
		}



		protected override void OnPaint(PaintEventArgs e)
		{
			if(callbackPaint != null)
			{
				callbackPaint(e);
			}
			base.OnPaint(e);
		}
		public delegate void CustomPaint(PaintEventArgs e);
		public CustomPaint callbackPaint;
	}
}

/*
 * Shows an EffectData gradient as an editable strip. Each color point gets one small ControlPanel
 * marker, and the marker's height sets that point's brightness. InitControlData must run first: it
 * rebuilds the markers from the data's controlList, and Add and Del keep m_controlList
 * index-aligned with that list afterwards. Dragging a marker writes brightness, and a position
 * derived from its left edge, back into the shared EffectData and raises callbackChange. Clicking
 * a marker selects it and raises callbackSel. OnPaint draws the horizontal color gradient, masks
 * the area above the brightness curve, and adds guide lines.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

using App.Struct;


namespace App
{
	/// <summary>
	/// Markers move only vertically; their horizontal place comes from SetControlData, so a drag
	/// changes brightness but never reorders points.
	/// </summary>
	public class ColorControl : Panel
	{
		public delegate void CallbackChange();
		/// <summary>
		/// Raised after a drag changes a point's stored position or brightness.
		/// </summary>
		public CallbackChange callbackChange;
		public delegate void CallbackSel(int iSel, ColorControl control);
		/// <summary>
		/// Receives the index of the marker that was pressed, together with this control.
		/// </summary>
		public CallbackSel callbackSel;

		/// <summary>
		/// Adds itself to aParent at the given bounds; no markers exist until InitControlData is
		/// called.
		/// </summary>
		public ColorControl(Control aParent, Rectangle _bounds)
		{
			aParent.Controls.Add(this);
			this.Bounds = _bounds;

			this.DoubleBuffered = true;
		}
		public void InitControlData(EffectData effectData)
		{
			m_effectData = effectData;
			// Old markers are removed from this panel and disposed before the list is cleared, so
			// none stay attached.
			foreach(Control conn in m_controlList)
			{
				this.Controls.Remove(conn);
				conn.Dispose();
			}

            m_controlList.Clear();

			int maxcount = m_effectData.controlList.Count;
			foreach(EffectData.ControlData controlData in m_effectData.controlList)
			{
				// The current list count is passed as the insert index, so each call appends and
				// marker i lines up with data point i.
				AddControl(m_controlList.Count, maxcount);
			}
			// Selects the first marker; m_iSel is -1 before this.
			SetSel(0);
		}
		public int CurSel{get { return m_iSel; }}


        /// <summary>
        /// Lays out marker iIndex evenly along the width and writes the derived position back into
        /// the data. Example: totalcount 3 gives steps of 100/2 = 50, so index 1 sits at 50, and
        /// 4 points give 0, 33, 67 and 100.
        /// </summary>
        public void SetControlData(int iIndex, EffectData.ControlData controlData, int totalcount)
		{
            ControlPanel control = m_controlList[iIndex];
			
			control.color = System.Drawing.Color.FromArgb(controlData.r, controlData.g, controlData.b);

			// Pixels per percent of usable width; the marker width is subtracted so the last
			// marker stays inside. Example: a 410-pixel strip gives (410-10)/100 = 4.0.
			float fPosition = (this.Width - control.Width)/100.0f;
			control.Left = System.Convert.ToInt32(fPosition * ((100f / (totalcount - 1)) * iIndex));
			// Reading the value back from the rounded pixel Left makes the stored position match
			// what is drawn.
			m_effectData.controlList[iIndex].iPosition = System.Convert.ToInt32((control.Left / fPosition));

			// The last point is forced to 100 so rounding cannot leave it short of the end.
			if ((totalcount - 1) == iIndex)
			{
				m_effectData.controlList[iIndex].iPosition = 100;
			}
			// With the 10-pixel marker, each percent of brightness is (134-10)/100 = 1.24 pixels,
			// and Top 0 means 100. The marker only moves when its Top disagrees with the stored
			// value; brightness 50 gives Top = 1.24*50 = 62.
			float fBrightness = (m_iMaxHeight-control.Height) / 100.0f;

			int brightness = 100-System.Convert.ToInt32(control.Top / fBrightness); 

			if (brightness != m_effectData.controlList[iIndex].iBrightness)
			{
				control.Top = System.Convert.ToInt32(fBrightness * (100-m_effectData.controlList[iIndex].iBrightness));
			}

		}

        /// <summary>
        /// Creates a marker, hooks both mouse handlers, inserts it at iInsert and lays it out using
        /// the new total count.
        /// </summary>
        private void AddControl(int iInsert, int totalcount)
		{

			ControlPanel control = new ControlPanel();
			control.MouseMove += new MouseEventHandler(this.OnControlMouseMove);
			control.MouseDown += new MouseEventHandler(this.OnControlMouseDown);
			this.Controls.Add(control);
			m_controlList.Insert(iInsert, control);
			SetControlData(iInsert, m_effectData.controlList[iInsert], totalcount);
		}
		/// <summary>
		/// Inserts a point after the selection. EffectData.Add picks the final index, or returns -1
		/// when the list is full or the neighbours are closer than POS_INTERNAL. The new marker
		/// takes its evenly spaced slot for the new count, which overwrites the midpoint position
		/// Add chose. Other markers keep their places. Returns the index or -1.
		/// </summary>
		public int Add()
		{
			int iInsert = m_iSel + 1;
			iInsert = m_effectData.Add(iInsert);
			int maxcount = m_effectData.controlList.Count;
			if(iInsert != -1)
			{
				AddControl(iInsert, maxcount);
				m_iSel = iInsert;
			    SetSel(m_iSel);
			}
			// Repaints even when nothing was inserted.
			this.Refresh();

			return iInsert;
		}
		/// <summary>
		/// The end points and the 3-point minimum are protected; returns -1 when nothing was
		/// removed, otherwise the index it selects next.
		/// </summary>
		public int Del()
		{
			if(m_iSel <= 0 || m_iSel >= m_controlList.Count-1)
				return -1;
			if(m_controlList.Count <= 3)
				return -1;

			// Marker and data lists drop the same index so they stay aligned; the marker that
			// slides into that slot becomes selected.
			int iDel = m_iSel;
			this.Controls.Remove(m_controlList[iDel]);
			m_controlList[iDel].Dispose();
			m_controlList.RemoveAt(iDel);
			if(m_effectData.controlList != null)
			{
				m_effectData.controlList.RemoveAt(iDel);
			}

			if(iDel >= m_controlList.Count)
				iDel = m_controlList.Count - 1;
			SetSel(iDel);
			return iDel;
		}
		/// <summary>
		/// Setting IsSelected invalidates each marker, so only the chosen one redraws highlighted;
		/// an index matching no marker clears every highlight.
		/// </summary>
		private void SetSel(int iSel)
		{
			for(int i=0; i<m_controlList.Count; i++)
			{
				m_controlList[i].IsSelected = (iSel==i);
			}
			m_iSel = iSel;
		}

		/// <summary>
		/// Matches by reference against the markers; returns -1 when obj is not one of them.
		/// </summary>
		private int FindControl(Object obj)
		{
			int iSel = -1;
			for(int i=0; i<m_controlList.Count; i++)
			{
				if(obj == m_controlList[i])
				{
					iSel = i;
					break;
				}
			}
			return iSel;
		}
		private void OnControlMouseDown(Object sender, MouseEventArgs e)
		{
			int iSel = FindControl(sender);
			SetSel(iSel);
			
			if(callbackSel != null)
			{
				callbackSel(iSel, this);
			}
		}
		/// <summary>
		/// Mouse position, in marker coordinates, recorded at the start of a left-button drag.
		/// </summary>
		private int firstMouseX;
		private int firstMouseY;
		/// <summary>
		/// The first left-button event only records the start point; after that, toBlock alternates
		/// so only every second event is handled. Releasing the button re-arms the start capture.
		/// </summary>
		private void OnControlMouseMove(Object sender, MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Left) 
			{
				isFirst = true;
				return;
			}

			if(isFirst)
			{
				isFirst = false;
				firstMouseX = e.X;
				firstMouseY = e.Y;
				return;
			}
		
			if(toBlock)
			{
				toBlock = false;
				return;

			}
			toBlock = true;

			Control control = sender as Control;
			// X is kept and Y shifts by the mouse offset, then is clamped to 0 through 134 minus
			// the marker height.
			Point Pos = new Point(control.Location.X, control.Location.Y + e.Y - firstMouseY);
			
			int iSel = FindControl(control);
			if(Pos.Y < 0) Pos.Y = 0;
			int iMax = m_iMaxHeight - control.Height;
			if(Pos.Y > iMax) Pos.Y = iMax;

			Point ptOldPos = control.Location;
			control.Location = Pos;

			bool bChange = false;
			float fPosition = (this.Width - control.Width) / 100.0f;
			// Position is recomputed from Left as in SetControlData, so rounding alone can change
			// the stored value while X stays put.
			int iPosition = System.Convert.ToInt32(control.Left / fPosition);
			if(m_effectData.controlList[iSel].iPosition != iPosition)
			{
				m_effectData.controlList[iSel].iPosition = iPosition;
				bChange = true;
			}

			float fBrightness = (m_iMaxHeight-control.Height) / 100.0f;
			// Example: Top 62 gives 100 - round(62/1.24) = 50; Top 0 gives 100, and the lowest
			// Top, 124, gives 0.
			int iBrightness = 100 - System.Convert.ToInt32(control.Top / fBrightness);
			if(m_effectData.controlList[iSel].iBrightness != iBrightness)
			{
				m_effectData.controlList[iSel].iBrightness = iBrightness;
				bChange = true;
			}
			if(bChange)
			{
			    if(callbackChange != null)
			    {
				    callbackChange();
			    }
			}
			// The strip repaints only when the marker actually moved.
			if(ptOldPos.X != control.Location.X || ptOldPos.Y != control.Location.Y)
				this.Invalidate();
		}
		private bool isFirst = true;
		private bool toBlock = true;
		/// <summary>
		/// Vertical travel area for markers in pixels; OnPaint also uses it and its half, 67, to
		/// place the curve and guides.
		/// </summary>
		private const int m_iMaxHeight = 134;

	    /// <summary>
	    /// The background is not erased here; OnPaint fills the whole client area itself.
	    /// </summary>
	    protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

		protected override void OnPaint(PaintEventArgs e)
		{
			SolidBrush brush_dark = new SolidBrush(Color.FromArgb(42, 42, 42));

			Rectangle shapeRectangle = this.ClientRectangle;
			e.Graphics.FillRectangle(brush_dark, shapeRectangle);
			brush_dark.Dispose();

			List<EffectData.ControlData> controlList = m_effectData.controlList;
			int count = controlList.Count;
			int steps = this.Width / count;
			Rectangle clientr = new Rectangle(0, 0, this.Width, this.Height);
		    // Horizontal gradient whose stops are the point positions as fractions; the last stop
		    // is forced to 1.0, the end of the blend.
		    LinearGradientBrush br =  new LinearGradientBrush(clientr, Color.Black, Color.Black, 0.0f, false);
		    ColorBlend colorb =  new ColorBlend();
		    colorb.Positions = new float[count];
		    for(int i=0; i<count; i++)
		    {
		    	float p = controlList[i].iPosition / 100.0f;
		    	if(i == (count - 1)) p = 1.0f;

		    	colorb.Positions[i] = p;
		    }
            Color[] colors = new Color[count];
		    for ( int i=0; i<count; i++)
            {
                colors[i] = Color.FromArgb(controlList[i].r, controlList[i].g, controlList[i].b);
            }
	
		    colorb.Colors =  colors;
		    br.InterpolationColors =  colorb;
		    e.Graphics.FillRectangle(br, shapeRectangle);
		    br.Dispose();

			// A dark polygon runs from the top-left corner, through one point per marker, to the
			// top-right corner, covering everything above the brightness curve. Y uses 1.34 pixels
			// per percent below Height-134: brightness 100 sits at Height-134 and 50 at Height-67,
			// the two dashed guides.
			SolidBrush brush_mask = new SolidBrush(Color.FromArgb(42, 42, 42));
			PointF[] points = new PointF[m_effectData.controlList.Count + 2];
			points[0] = new PointF(0, 0);
			points[m_effectData.controlList.Count+1] = new PointF(this.Width, 0);

			for(int i=0; i<m_effectData.controlList.Count; i++)
			{
				Control control = m_controlList[i];

			float fPosition = (this.Width - control.Width) / 100.0f;
				// X is the marker's pixel slot, moved to its center for inner points and to its
				// right edge for the last one.
				points[i+1].X = m_effectData.controlList[i].iPosition * fPosition;
				if(i == m_effectData.controlList.Count -1)
				{
					points[i+1].X += control.Width;
				}
				else if(i != 0)
				{
					points[i+1].X += control.Width/2;
				}

				float fBrightness = ((2.0f * (m_iMaxHeight - 67))) / 100.0f;
				float hei = (100 - m_effectData.controlList[i].iBrightness);
				float ss = hei * fBrightness;
				points[i+1].Y = ss + (this.Height - m_iMaxHeight);
			}

			e.Graphics.FillPolygon(brush_mask, points);
			brush_mask.Dispose();

			// A 2-pixel line in the point's color drops Height-134 pixels from each marker's
			// bottom; end markers draw it at their outer edge.
			for(int i=0; i<m_effectData.controlList.Count; i++)
			{
				Control control = m_controlList[i];
				int iLeft = control.Left + control.Width/2;
				if(i == 0)
					iLeft = control.Left + 1;
				else if(i == m_effectData.controlList.Count -1)
				    iLeft = control.Right - 1;

				Pen shape_pen = new Pen(colors[i], 2);
				Point left = new Point(iLeft, control.Bottom);
				Point right = new Point(iLeft, (control.Bottom + this.Height - m_iMaxHeight));
				e.Graphics.DrawLine(shape_pen, left, right);
				shape_pen.Dispose();
			}

			int iY = this.Height - m_iMaxHeight;
			DrawDashed(e.Graphics, iY);
			iY = this.Height - 67;
			DrawDashed(e.Graphics, iY);
		}

		/// <summary>
		/// Draws 5-pixel dashes every 8 pixels at row iY, starting half a period left of 0 with two
		/// extra dashes to cover the right edge. Example: width 400 gives 52 dashes.
		/// </summary>
		private	void DrawDashed(Graphics g, int iY)
		{
			int dashLength = 5;
			int gapLength = 3;
			int iTotal = dashLength + gapLength;
			Pen pen_dark = new Pen(Color.FromArgb(72, 72, 72),  1);
			int dashCount = this.Width/(dashLength + gapLength);
			for (int i = 0; i < dashCount+2; i++)
			{
				Point pt1 = new Point(i * iTotal - iTotal/2, iY);
				Point pt2 = new Point(i * iTotal + dashLength - iTotal/2, iY);
				g.DrawLine(pen_dark, pt1, pt2);
			}
			pen_dark.Dispose();
		}
		/// <summary>
		/// Shared with the caller; layout and drags write straight into its controlList.
		/// </summary>
		private EffectData m_effectData;
		private List<ControlPanel> m_controlList = new List<ControlPanel>();
		private int m_iSel = -1;

		/// <summary>
		/// A 10x10 marker: a 1-pixel frame, black or gray when selected, around a fill in color,
		/// then callbackPaint, then the Label's own painting.
		/// </summary>
		public class ControlPanel : Label
		{

			private bool isSelected;
			public bool IsSelected
			{
				get
				{
					return isSelected;
				}
				set
				{
					isSelected = value;
					this.Invalidate();
				}
			}

			/// <summary>
			/// Set from the point's RGB by SetControlData; gray until then.
			/// </summary>
			public Color color = Color.Gray;
			
			public ControlPanel()
			{
				this.DoubleBuffered = true;
				this.Width = 10;
				this.Height = 10;
			}

            protected override void OnPaint(PaintEventArgs e)
			{
				SolidBrush abrush;
				if(IsSelected == false)
				{
					abrush = new SolidBrush(Color.FromArgb(0, 0, 0));
				}
				else
				{
					abrush = new SolidBrush(Color.FromArgb(90, 90, 90));
				}

				Rectangle bounds = this.ClientRectangle;
				e.Graphics.FillRectangle(abrush, bounds);
				abrush.Dispose();

				bounds = new Rectangle(bounds.Left+1, bounds.Top+1, bounds.Width-2, bounds.Height-2);
				abrush = new SolidBrush(color);

				e.Graphics.FillRectangle(abrush, bounds);
				abrush.Dispose();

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
}

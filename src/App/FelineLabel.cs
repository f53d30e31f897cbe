/*
 * A Windows Forms label whose text, layout, colors and per-state pictures come from one XML node
 * read through a Feline object. The constructor reads every value once. After that, the mouse
 * overrides and the IsDisabled and IsSelected setters swap Image and ForeColor among the normal,
 * mouse-over, mouse-down, selected and disabled variants. When the label settles back to rest,
 * disabled takes precedence over selected, and selected over normal.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace App
{
	public class FelineLabel : Label
	{
		private Bitmap bmpDisable;

		private Bitmap bmpNormal;

		private Bitmap bmpMouseDown;

		private Bitmap bmpMouseOver;

		private Bitmap bmpSelected;

		private Color backColorNormal;

		private Color foreColorDisable;

		private Color foreColorNormal;

		private Color foreColorMouseDown;

		private Color foreColorMouseOver;

		private Color foreColorSelected;

		protected Feline feline;

		private bool isDisabled;

		private bool isSelected;

		/// <summary>
		/// Each Have flag records whether that state's Red child was present, since a Color field
		/// alone can't show whether it was configured.
		/// </summary>
		private bool HaveForeColorDisable;

		private bool HaveForeColorMouseDown;

		private bool HaveForeColorMouseOver;

		private bool HaveForeColorSelected;

		public bool IsDisabled
		{
			get
			{
				return isDisabled;
			}
			set
			{
				// OnMouseLeave(null) repaints the resting state without raising the MouseLeave
				// event. The cursor is set on every assignment, even when the value doesn't
				// change.
				if (isDisabled != value)
				{
					isDisabled = value;
					OnMouseLeave(null);
				}
				if (isDisabled)
				{
					Cursor = Cursors.Default;
				}
				else
				{
					Cursor = Cursors.Hand;
				}
			}
		}

		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				// Unlike IsDisabled, this refreshes the picture and color on every assignment,
				// even when the value repeats.
				isSelected = value;
				OnMouseLeave(null);
			}
		}

		public Bitmap BmpDisable
		{
			get
			{
				return bmpDisable;
			}
			set
			{
				bmpDisable = value;
			}
		}

		public Bitmap BmpNormal
		{
			get
			{
				return bmpNormal;
			}
			set
			{
				bmpNormal = value;
			}
		}

		public Bitmap BmpMouseDown
		{
			get
			{
				return bmpMouseDown;
			}
			set
			{
				bmpMouseDown = value;
			}
		}

		public Bitmap BmpMouseOver
		{
			get
			{
				return bmpMouseOver;
			}
			set
			{
				bmpMouseOver = value;
			}
		}

		public Bitmap BmpSelected
		{
			get
			{
				return bmpSelected;
			}
			set
			{
				bmpSelected = value;
			}
		}

		public Color BackColorNormal
		{
			get
			{
				return backColorNormal;
			}
			set
			{
				backColorNormal = value;
			}
		}

		public Color ForeColorDisable
		{
			get
			{
				return foreColorDisable;
			}
			set
			{
				foreColorDisable = value;
			}
		}

		public Color ForeColorNormal
		{
			get
			{
				return foreColorNormal;
			}
			set
			{
				foreColorNormal = value;
			}
		}

		public Color ForeColorMouseDown
		{
			get
			{
				return foreColorMouseDown;
			}
			set
			{
				foreColorMouseDown = value;
			}
		}

		public Color ForeColorMouseOver
		{
			get
			{
				return foreColorMouseOver;
			}
			set
			{
				foreColorMouseOver = value;
			}
		}

		public Color ForeColorSelected
		{
			get
			{
				return foreColorSelected;
			}
			set
			{
				foreColorSelected = value;
			}
		}

		public FelineLabel(XmlNode cnode, Feline afeline)
		{
			// If either argument is null, nothing is read, feline stays null and the label keeps
			// stock Label settings.
			if (cnode != null && afeline != null)
			{
				feline = afeline;
				Text = feline.GetXmlChildNodeValueStr(cnode, "Text");
				int nodeValue = feline.GetXmlChildNodeValueInt(cnode, "TextAlign");
				// Zero means the child is absent or not a number, and it is not a ContentAlignment
				// value, so it falls back to TopLeft. Any other number is cast straight to the
				// enum: 16 gives MiddleLeft and 32 gives MiddleCenter.
				TextAlign = nodeValue == 0 ? ContentAlignment.TopLeft : ((ContentAlignment)nodeValue);
				nodeValue = feline.GetXmlChildNodeValueInt(cnode, "Picture/ImageAlign");
				ImageAlign = nodeValue == 0 ? ContentAlignment.MiddleCenter : ((ContentAlignment)nodeValue);
				// Font/Size must be present and above zero, since the Font constructor rejects a
				// size of zero; Font/Style is a FontStyle bit mask, so 3 means bold plus italic.
				Font = new Font(Font.Name, feline.GetXmlChildNodeValueInt(cnode, "Font/Size"), (FontStyle)feline.GetXmlChildNodeValueInt(cnode, "Font/Style"));
				Left = feline.GetXmlChildNodeValueInt(cnode, "Left");
				Top = feline.GetXmlChildNodeValueInt(cnode, "Top");
				nodeValue = feline.GetXmlChildNodeValueInt(cnode, "Width");
				// A zero or absent width turns on AutoSize, and Height is then not read at all.
				if (nodeValue == 0)
				{
					AutoSize = true;
				}
				else
				{
					AutoSize = false;
					Width = nodeValue;
					Height = feline.GetXmlChildNodeValueInt(cnode, "Height");
				}
				BackColor = Color.Transparent;
				BorderStyle = BorderStyle.None;
				Margin = new Padding(0);
				Padding = new Padding(0);
				FlatStyle = FlatStyle.Flat;
				Cursor = Cursors.Hand;
				// Only the Red child decides whether a color is configured. Missing Green or Blue
				// then read as 0, so Red 255 alone gives pure red, and each part must lie in 0 to
				// 255 for Color.FromArgb.
				if (feline.GetXmlChildNodeValueStr(cnode, "BackColor/Normal/Red").Trim() != "")
				{
					backColorNormal = Color.FromArgb(feline.GetXmlChildNodeValueInt(cnode, "BackColor/Normal/Red"), feline.GetXmlChildNodeValueInt(cnode, "BackColor/Normal/Green"), feline.GetXmlChildNodeValueInt(cnode, "BackColor/Normal/Blue"));
					BackColor = backColorNormal;
				}
				// Without this node foreColorNormal stays Color.Empty, which is the value
				// OnMouseLeave and OnMouseUp assign when returning to normal.
				if (feline.GetXmlChildNodeValueStr(cnode, "ForeColor/Normal/Red").Trim() != "")
				{
					foreColorNormal = Color.FromArgb(feline.GetXmlChildNodeValueInt(cnode, "ForeColor/Normal/Red"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/Normal/Green"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/Normal/Blue"));
					ForeColor = foreColorNormal;
				}
				HaveForeColorMouseDown = feline.GetXmlChildNodeValueStr(cnode, "ForeColor/MouseDown/Red").Trim() != "";
				if (HaveForeColorMouseDown)
				{
					foreColorMouseDown = Color.FromArgb(feline.GetXmlChildNodeValueInt(cnode, "ForeColor/MouseDown/Red"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/MouseDown/Green"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/MouseDown/Blue"));
				}
				HaveForeColorMouseOver = feline.GetXmlChildNodeValueStr(cnode, "ForeColor/MouseOver/Red").Trim() != "";
				if (HaveForeColorMouseOver)
				{
					foreColorMouseOver = Color.FromArgb(feline.GetXmlChildNodeValueInt(cnode, "ForeColor/MouseOver/Red"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/MouseOver/Green"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/MouseOver/Blue"));
				}
				HaveForeColorDisable = feline.GetXmlChildNodeValueStr(cnode, "ForeColor/Disable/Red").Trim() != "";
				if (HaveForeColorDisable)
				{
					foreColorDisable = Color.FromArgb(feline.GetXmlChildNodeValueInt(cnode, "ForeColor/Disable/Red"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/Disable/Green"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/Disable/Blue"));
				}
				HaveForeColorSelected = feline.GetXmlChildNodeValueStr(cnode, "ForeColor/Selected/Red").Trim() != "";
				if (HaveForeColorSelected)
				{
					foreColorSelected = Color.FromArgb(feline.GetXmlChildNodeValueInt(cnode, "ForeColor/Selected/Red"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/Selected/Green"), feline.GetXmlChildNodeValueInt(cnode, "ForeColor/Selected/Blue"));
				}
				// Each picture is a rectangle cropped by Clone from the shared cached bitmap.
				// Several states can therefore come from one image file loaded once, and the label
				// owns its copies. The rectangle must lie inside that image. Only the normal
				// picture is shown now; the others wait for the mouse and state handlers.
				if (feline.GetXmlChildNodeValueStr(cnode, "Picture/Normal/File").Trim() != "")
				{
					// A missing file gives null here, and the label is left without that image.
					bmpNormal = feline.GetImageFileByFileName(feline.GetXmlChildNodeValueStr(cnode, "Picture/Normal/File"));
					if (bmpNormal != null)
						bmpNormal = bmpNormal.Clone(new Rectangle(feline.GetXmlChildNodeValueInt(cnode, "Picture/Normal/Left"), feline.GetXmlChildNodeValueInt(cnode, "Picture/Normal/Top"), feline.GetXmlChildNodeValueInt(cnode, "Picture/Normal/Width"), feline.GetXmlChildNodeValueInt(cnode, "Picture/Normal/Height")), bmpNormal.PixelFormat);
					Image = bmpNormal;
				}
				if (feline.GetXmlChildNodeValueStr(cnode, "Picture/MouseDown/File").Trim() != "")
				{
					bmpMouseDown = feline.GetImageFileByFileName(feline.GetXmlChildNodeValueStr(cnode, "Picture/MouseDown/File"));
					if (bmpMouseDown != null)
						bmpMouseDown = bmpMouseDown.Clone(new Rectangle(feline.GetXmlChildNodeValueInt(cnode, "Picture/MouseDown/Left"), feline.GetXmlChildNodeValueInt(cnode, "Picture/MouseDown/Top"), feline.GetXmlChildNodeValueInt(cnode, "Picture/MouseDown/Width"), feline.GetXmlChildNodeValueInt(cnode, "Picture/MouseDown/Height")), bmpMouseDown.PixelFormat);
				}
				if (feline.GetXmlChildNodeValueStr(cnode, "Picture/MouseOver/File").Trim() != "")
				{
					bmpMouseOver = feline.GetImageFileByFileName(feline.GetXmlChildNodeValueStr(cnode, "Picture/MouseOver/File"));
					if (bmpMouseOver != null)
						bmpMouseOver = bmpMouseOver.Clone(new Rectangle(feline.GetXmlChildNodeValueInt(cnode, "Picture/MouseOver/Left"), feline.GetXmlChildNodeValueInt(cnode, "Picture/MouseOver/Top"), feline.GetXmlChildNodeValueInt(cnode, "Picture/MouseOver/Width"), feline.GetXmlChildNodeValueInt(cnode, "Picture/MouseOver/Height")), bmpMouseOver.PixelFormat);
				}
				if (feline.GetXmlChildNodeValueStr(cnode, "Picture/Disable/File").Trim() != "")
				{
					bmpDisable = feline.GetImageFileByFileName(feline.GetXmlChildNodeValueStr(cnode, "Picture/Disable/File"));
					if (bmpDisable != null)
						bmpDisable = bmpDisable.Clone(new Rectangle(feline.GetXmlChildNodeValueInt(cnode, "Picture/Disable/Left"), feline.GetXmlChildNodeValueInt(cnode, "Picture/Disable/Top"), feline.GetXmlChildNodeValueInt(cnode, "Picture/Disable/Width"), feline.GetXmlChildNodeValueInt(cnode, "Picture/Disable/Height")), bmpDisable.PixelFormat);
				}
				if (feline.GetXmlChildNodeValueStr(cnode, "Picture/Selected/File").Trim() != "")
				{
					bmpSelected = feline.GetImageFileByFileName(feline.GetXmlChildNodeValueStr(cnode, "Picture/Selected/File"));
					if (bmpSelected != null)
						bmpSelected = bmpSelected.Clone(new Rectangle(feline.GetXmlChildNodeValueInt(cnode, "Picture/Selected/Left"), feline.GetXmlChildNodeValueInt(cnode, "Picture/Selected/Top"), feline.GetXmlChildNodeValueInt(cnode, "Picture/Selected/Width"), feline.GetXmlChildNodeValueInt(cnode, "Picture/Selected/Height")), bmpSelected.PixelFormat);
				}
			}
		}

		/// <summary>
		/// A disabled label swallows clicks, so Click handlers don't run.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			if (!isDisabled)
			{
				base.OnClick(e);
			}
		}

		/// <summary>
		/// Hovering changes nothing unless a mouse-over picture or color is configured; if the
		/// label is disabled, it shows its disabled variant instead, when it has one.
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
		{
			if (bmpMouseOver != null)
			{
				if (IsDisabled)
				{
					if (Image != bmpDisable && bmpDisable != null)
						Image = bmpDisable;
				} else {
					Image = bmpMouseOver;
				}
			}
			if (HaveForeColorMouseOver)
			{
				if (IsDisabled)
				{
					if (ForeColor != foreColorDisable && HaveForeColorDisable)
						ForeColor = foreColorDisable;
				} else {
					ForeColor = foreColorMouseOver;
				}
			}
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// The resting picture is chosen by priority: disabled, then selected, then normal,
			// each only if its bitmap exists. With IsDisabled true but no disabled bitmap, the
			// selected picture can still show.
			if (IsDisabled && bmpDisable != null)
			{
				if (Image != bmpDisable)
					Image = bmpDisable;
			} else if (IsSelected && bmpSelected != null) {
				if (Image != bmpSelected)
					Image = bmpSelected;
			} else if (bmpNormal != null && Image != bmpNormal) {
					Image = bmpNormal;
			}
			// Fore color is restored only on labels with a mouse-over color, so elsewhere
			// IsDisabled and IsSelected leave ForeColor alone. A disabled label without a disabled
			// color falls through to the selected or normal color.
			if (HaveForeColorMouseOver)
			{
				if (IsDisabled && HaveForeColorDisable)
				{
					ForeColor = foreColorDisable;
				}
				else if (IsSelected && HaveForeColorSelected)
				{
					ForeColor = foreColorSelected;
				}
				else
				{
					ForeColor = foreColorNormal;
				}
			}
			// e is null when this is called from the IsDisabled and IsSelected setters, and
			// skipping the base then keeps MouseLeave handlers from firing on a state change.
			if (e != null)
			{
				base.OnMouseLeave(e);
			}
		}

		/// <summary>
		/// A press reacts only if a mouse-down picture or color is configured; a disabled label
		/// shows its disabled variant when it has one.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (bmpMouseDown != null)
			{
				if (IsDisabled && bmpDisable != null)
				{
					Image = bmpDisable;
				} else if (bmpMouseDown != null) {
					Image = bmpMouseDown;
				} else if (bmpNormal != null) {
					Image = bmpNormal;
				}
			}
			if (HaveForeColorMouseDown)
			{
				if (IsDisabled && HaveForeColorDisable)
				{
					ForeColor = foreColorDisable;
				} else if (HaveForeColorMouseDown) {
					ForeColor = foreColorMouseDown;
				} else {
					ForeColor = foreColorNormal;
				}
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Release puts back the disabled or normal picture and color, never the selected or
		/// mouse-over ones, even with the pointer still over the label. A selected label therefore
		/// looks normal until the next leave or IsSelected assignment.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (bmpMouseDown != null)
			{
				if (IsDisabled && bmpDisable != null)
				{
					Image = bmpDisable;
				} else if (bmpNormal != null) {
					Image = bmpNormal;
				}
			}
			if (HaveForeColorMouseDown)
			{
				if (IsDisabled && HaveForeColorDisable)
				{
					ForeColor = foreColorDisable;
				} else {
					ForeColor = foreColorNormal;
				}
			}
			base.OnMouseUp(e);
		}
	}
}

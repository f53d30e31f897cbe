/*
 * A skinned WinForms button that swaps its background bitmap and text color to match its disabled,
 * selected, hover and pressed states. InitBtn looks up an XML node named by btnStr for the bounds
 * and the font and color attributes. It then cuts each state image out of the larger bitmaps held
 * in ButtonInfo at those bounds, places and sizes the control, hooks the click callback to MouseUp
 * and adds the control to a parent. A child label shows the text and forwards its mouse events to
 * the button's own handlers, so the text area reacts like the rest of the button. Setting
 * IsDisabled or IsSelected calls OnMouseLeave(null) to redraw the resting look without raising
 * MouseLeave.
 */
namespace GARREVEX
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    using System.Xml;

    public class BitmapBtn : UserControl
    {
        /// <summary>
        /// Holds the visible text: Text and ForeColor are routed to it, and it stays hidden until
        /// non-empty text is set.
        /// </summary>
        protected CustomLabel textLabel = new CustomLabel();
        /// <summary>
        /// Attached to MouseUp rather than Click, and kept here so IsDisabled can detach it and
        /// attach it again.
        /// </summary>
        private MouseEventHandler clickCallback;
        private Bitmap bmpIcon;
        /// <summary>
        /// Drawn over the whole client area in place of normal painting while the WinForms Enabled
        /// property is false.
        /// </summary>
        private Bitmap bmpLabelDis;
        /// <summary>
        /// Per-state images; any of them may be null, and the mouse handlers then fall back to
        /// another image or leave the current one in place.
        /// </summary>
        private Bitmap bmpDisable;
        private Bitmap bmpNormal;
        private Bitmap bmpMouseDown;
        private Bitmap bmpMouseOver;
        private Bitmap bmpSelected;
        private Bitmap bmpSelectedOver;
        private Color backColorNormal;
        private Color foreColorDisable;
        private Color foreColorNormal;
        private Color foreColorMouseDown;
        private Color foreColorMouseOver;
        private Color foreColorSelected;
        private bool isDisabled;
        private bool isSelected;
        private bool isLabel;
        /// <summary>
        /// These flags decide whether the mouse handlers apply the matching color; the constructor
        /// sets only the mouse-over flag.
        /// </summary>
        private bool HaveForeColorDisable;
        private bool HaveForeColorMouseDown;
        private bool HaveForeColorMouseOver;
        private bool HaveForeColorSelected;
        /// <summary>
        /// Cursor restored when the button is re-enabled; when it is null, Hand is used.
        /// </summary>
        private Cursor usedCursor;

        /// <summary>
        /// The label is shown only for non-empty text, so an empty caption leaves the background
        /// image fully visible.
        /// </summary>
        public override string Text
        {
            get
            {
                return this.textLabel.Text;
            }
            set
            {
                this.textLabel.Text = value;
                this.textLabel.Visible = this.textLabel.Text.Length > 0;
            }
        }

        /// <summary>
        /// Sets both the label and the base control, so the color changes made by the state
        /// handlers reach the visible text.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return this.textLabel.ForeColor;
            }
            set
            {
                this.textLabel.ForeColor = value;
                base.ForeColor = value;
            }
        }

        /// <summary>
        /// Also applied at once; IsDisabled reuses it each time the button is enabled again.
        /// </summary>
        public Cursor UsedCursor
        {
            get
            {
                return this.usedCursor;
            }
            set
            {
                this.usedCursor = value;
                base.Cursor = value;
            }
        }

        /// <summary>
        /// Suppresses the Click event while disabled. The MouseUp callback is handled separately,
        /// by IsDisabled detaching it.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (!this.isDisabled)
            {
                base.OnClick(e);
            }
        }

        /// <summary>
        /// Setting true forces the Default cursor, and IsDisabled then leaves the cursor alone.
        /// Setting false does not restore Hand here.
        /// </summary>
        public bool IsLabel
        {
            get
            {
                return this.isLabel;
            }
            set
            {
                if (value)
                {
                    this.Cursor = Cursors.Default;
                }
                this.isLabel = value;
            }
        }

        public ContentAlignment TextAlign
        {
            get
            {
                return this.textLabel.TextAlign;
            }
            set
            {
                this.textLabel.TextAlign = value;
            }
        }

        /// <summary>
        /// Only a real change redraws, through OnMouseLeave(null); the null argument keeps the
        /// MouseLeave event from firing. The handler is always removed first, so enabling twice in
        /// a row still leaves it attached exactly once.
        /// </summary>
        public virtual bool IsDisabled
        {
            get
            {
                return this.isDisabled;
            }
            set
            {
                if (this.isDisabled != value)
                {
                    this.isDisabled = value;
                    this.OnMouseLeave(null);
                }
                if (this.isDisabled)
                {
                    this.MouseUp -= this.clickCallback;
                    if (!this.IsLabel)
                    {
                        this.Cursor = Cursors.Default;
                    }
                }
                else
                {
                    this.MouseUp -= this.clickCallback;
                    this.MouseUp += this.clickCallback;
                    if (!this.IsLabel)
                    {
                        if (this.usedCursor != null)
                        {
                            this.Cursor = this.usedCursor;
                        }
                        else
                        {
                            this.Cursor = Cursors.Hand;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Redraws through OnMouseLeave(null) on every set, even when the value does not change.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
                this.OnMouseLeave(null);
            }
        }

        /// <summary>
        /// The icon is painted at x = 7 and the label is moved to start 12 pixels after the icon's
        /// width. For example, a 16-pixel icon on a 100-pixel-wide client gives a label at X = 28
        /// with width 72. InitBtn resets the label to the full client area, so set the icon after
        /// InitBtn.
        /// </summary>
        public Bitmap BmpIcon
        {
            get
            {
                return this.bmpIcon;
            }
            set
            {
                if (this.bmpIcon != value)
                {
                    this.bmpIcon = value;
                    if (this.bmpIcon != null)
                    {
                        Rectangle clientRectangle = this.ClientRectangle;
                        clientRectangle.X = this.bmpIcon.Width + 12;
                        clientRectangle.Width -= clientRectangle.X;
                        this.textLabel.Bounds = clientRectangle;
                    }
                    else
                    {
                        this.textLabel.Bounds = this.ClientRectangle;
                    }
                    this.Invalidate();
                }
            }
        }

        public Bitmap BmpLabelDis
        {
            get
            {
                return this.bmpLabelDis;
            }
            set
            {
                if (this.bmpLabelDis != value)
                {
                    this.bmpLabelDis = value;
                    this.Invalidate();
                }
            }
        }

        public Bitmap BmpDisable
        {
            get
            {
                return this.bmpDisable;
            }
            set
            {
                this.bmpDisable = value;
            }
        }

        /// <summary>
        /// If the old normal image is currently shown, the new one replaces it at once. If another
        /// state image is showing, it stays until the next state change.
        /// </summary>
        public Bitmap BmpNormal
        {
            get
            {
                return this.bmpNormal;
            }
            set
            {
                if (this.bmpNormal != value && this.BackgroundImage == this.bmpNormal)
                {
                    this.BackgroundImage = value;
                }
                this.bmpNormal = value;
            }
        }

        public Bitmap BmpMouseDown
        {
            get
            {
                return this.bmpMouseDown;
            }
            set
            {
                this.bmpMouseDown = value;
            }
        }

        public Bitmap BmpMouseOver
        {
            get
            {
                return this.bmpMouseOver;
            }
            set
            {
                this.bmpMouseOver = value;
            }
        }

        public Bitmap BmpSelected
        {
            get
            {
                return this.bmpSelected;
            }
            set
            {
                this.bmpSelected = value;
            }
        }

        public Bitmap BmpSelectedOver
        {
            get
            {
                return this.bmpSelectedOver;
            }
            set
            {
                this.bmpSelectedOver = value;
            }
        }

        public Color BackColorNormal
        {
            get
            {
                return this.backColorNormal;
            }
            set
            {
                this.backColorNormal = value;
            }
        }

        public Color ForeColorDisable
        {
            get
            {
                return this.foreColorDisable;
            }
            set
            {
                this.foreColorDisable = value;
            }
        }

        public Color ForeColorNormal
        {
            get
            {
                return this.foreColorNormal;
            }
            set
            {
                this.foreColorNormal = value;
            }
        }

        public Color ForeColorMouseDown
        {
            get
            {
                return this.foreColorMouseDown;
            }
            set
            {
                this.foreColorMouseDown = value;
            }
        }

        public Color ForeColorMouseOver
        {
            get
            {
                return this.foreColorMouseOver;
            }
            set
            {
                this.foreColorMouseOver = value;
            }
        }

        public Color ForeColorSelected
        {
            get
            {
                return this.foreColorSelected;
            }
            set
            {
                this.foreColorSelected = value;
            }
        }

        /// <summary>
        /// Writes btnStr into the shared ButtonInfo before delegating, so later calls that reuse
        /// the same ButtonInfo see this name too. The parent comes from btnInfo.parent.
        /// </summary>
        public void InitBtn(ButtonInfo btnInfo, string btnStr)
        {
            btnInfo.btnStr = btnStr;
            this.InitBtn(btnInfo, btnInfo.parent);
        }

        /// <summary>
        /// Same as the overload above, but with an explicit parent.
        /// </summary>
        public void InitBtn(ButtonInfo btnInfo, Control parent, string btnStr)
        {
            btnInfo.btnStr = btnStr;
            this.InitBtn(btnInfo, parent);
        }

        /// <summary>
        /// The node named by btnInfo.btnStr must exist under btnInfo.xmlNode, because its InnerText
        /// is read straight away. That text is parsed by StringToPos into the control's bounds.
        /// </summary>
        public virtual void InitBtn(ButtonInfo btnInfo, Control parent)
        {
            XmlNode xmlNode = btnInfo.xmlNode.SelectSingleNode(btnInfo.btnStr);
            Rectangle rect = StringToPos(xmlNode.InnerText);
            XmlElement xmlElement = (XmlElement)xmlNode;
            string attribute = xmlElement.GetAttribute("Size");
            int parsed = 0;
            // A missing or unparsable Size attribute leaves parsed at zero, which keeps the current
            // font.
            int.TryParse(attribute, out parsed);
            int size = parsed;
            if (size != 0)
            {
                attribute = xmlElement.GetAttribute("Style");
                // parsed still holds the size here. If Style does not parse, TryParse sets parsed to
                // zero, so the style becomes FontStyle.Regular.
                int.TryParse(attribute, out parsed);
                FontStyle fontStyle = (FontStyle)parsed;
                // The font name stays as it was; the Font attribute is not applied.
                this.Font = new Font(this.Font.Name, size, fontStyle);
            }
            // The value is read as a 32-bit ARGB integer, with alpha in the high byte. For
            // example, -1 gives opaque white, while 16711680 (0x00FF0000) gives fully transparent
            // red. An unparsable value gives transparent black. The hover color is set to the same
            // value, so hovering does not change the text color.
            attribute = xmlElement.GetAttribute("Color");
            if (attribute != "")
            {
                int.TryParse(attribute, out parsed);
                foreColorNormal = Color.FromArgb(parsed);
                ForeColor = foreColorNormal;
                foreColorMouseOver = foreColorNormal;
            }
            // Images are cut at the bounds shifted by offsetPicPos, while the control is placed
            // using offsetPos; the two offsets are independent.
            Rectangle rectangle = rect;
            rectangle.Offset(btnInfo.offsetPicPos);
            this.CreateAndLoadSplitPic(btnInfo, rectangle);
            // The control's shape is clipped using the mask together with ButtonInfo's full normal
            // bitmap, not the piece cut out above.
            if (btnInfo.bmpMask != null)
            {
                BitmapRegion.CreateControlRegion(this, btnInfo.bmpNormal, btnInfo.bmpMask);
            }
            // This stays null when ButtonInfo has no normal bitmap.
            this.BackgroundImage = this.BmpNormal;
            if (btnInfo.bTransparentBG)
            {
                // Also stored as the normal back color, so the two stay the same.
                backColorNormal = this.BackColor = Color.Transparent;
            }
            this.Left = rect.Left + btnInfo.offsetPos.X;
            this.Top = rect.Top + btnInfo.offsetPos.Y;
            this.Width = rect.Width;
            this.Height = rect.Height;
            // The label covers the whole client area again, which drops any icon offset set
            // earlier.
            this.textLabel.Bounds = this.ClientRectangle;
            if (btnInfo.clickCallback != null)
            {
                // A callback from an earlier InitBtn is taken off first, so a click runs it once.
                this.MouseUp -= this.clickCallback;
                this.clickCallback = btnInfo.clickCallback;
                this.MouseUp += btnInfo.clickCallback;
            }
            // The control is added only on the first call. A later InitBtn keeps the current
            // parent even if a different one is passed.
            if (this.Parent == null)
            {
                parent.Controls.Add(this);
            }
        }

        /// <summary>
        /// Each state image is a copy of the same rectangle from its bitmap, keeping that bitmap's
        /// pixel format. When a bitmap in ButtonInfo is null, the existing state image is left as
        /// it is. BmpSelectedOver is never set here.
        /// </summary>
        public void CreateAndLoadSplitPic(ButtonInfo btnInfo, Rectangle rect)
        {
            if (btnInfo.bmpNormal != null)
            {
                // Goes through the BmpNormal setter, so the background updates if it was showing
                // the old normal image.
                this.BmpNormal = btnInfo.bmpNormal.Clone(rect, btnInfo.bmpNormal.PixelFormat);
            }
            if (btnInfo.bmpOver != null)
            {
                this.BmpMouseOver = btnInfo.bmpOver.Clone(rect, btnInfo.bmpOver.PixelFormat);
            }
            if (btnInfo.bmpDown != null)
            {
                this.BmpMouseDown = btnInfo.bmpDown.Clone(rect, btnInfo.bmpDown.PixelFormat);
            }
            if (btnInfo.bmpDisable != null)
            {
                this.BmpDisable = btnInfo.bmpDisable.Clone(rect, btnInfo.bmpDisable.PixelFormat);
            }
            if (btnInfo.bmpSelected != null)
            {
                this.BmpSelected = btnInfo.bmpSelected.Clone(rect, btnInfo.bmpSelected.PixelFormat);
            }
        }

        /// <summary>
        /// Double buffering with user paint avoids flicker when the background image is swapped on
        /// every mouse event.
        /// </summary>
        public BitmapBtn()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();

            textLabel.AutoEllipsis = true;
            // Opaque black back color, which InitBtn may later replace with Transparent.
            this.BackColor = this.backColorNormal = Color.FromArgb(0xff, 0, 0, 0);
            this.ForeColor = this.ForeColorNormal = Color.FromArgb(0x91, 0x91, 0x91);
            this.HaveForeColorMouseOver = true;
            this.ForeColorMouseOver = Color.FromArgb(0xff, 0xff, 0xff);
            this.textLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.Margin = new Padding(0);
            this.Padding = new Padding(3);
            this.textLabel.FlatStyle = FlatStyle.Flat;
            this.textLabel.BackColor = Color.Transparent;
            // Uses the control's default bounds at this point; InitBtn and BmpIcon reset the label
            // bounds later.
            this.textLabel.Bounds = this.Bounds;
            // Mouse events on the label are forwarded, so pointing at the text highlights and
            // clicks the button. Moving from the button onto the label raises MouseLeave on the
            // button, then the forwarded MouseEnter.
            this.textLabel.MouseEnter += this.onMouseEnter;
            this.textLabel.MouseLeave += this.onMouseLeave;
            this.textLabel.MouseDown += this.onMouseDown;
            this.textLabel.MouseUp += this.onMouseUp;
            this.textLabel.MouseMove += this.onMouseMove;
            this.textLabel.Visible = false;
            this.Controls.Add(this.textLabel);
            // isLabel is always false during construction, so the Hand cursor is the one set.
            if (!this.IsLabel)
            {
                this.Cursor = Cursors.Hand;
            }
            else
            {
                this.Cursor = Cursors.Default;
            }
        }

        protected void onMouseEnter(object sender, EventArgs e)
        {
            this.OnMouseEnter(e);
        }

        protected void onMouseLeave(object sender, EventArgs e)
        {
            this.OnMouseLeave(e);
        }

        /// <summary>
        /// The forwarded MouseEventArgs keep the label's coordinates, not the button's.
        /// </summary>
        protected void onMouseDown(object sender, MouseEventArgs e)
        {
            this.OnMouseDown(e);
        }

        protected void onMouseUp(object sender, MouseEventArgs e)
        {
            this.OnMouseUp(e);
        }

        /// <summary>
        /// Calls the base handler directly, since this class does not override OnMouseMove.
        /// </summary>
        protected void onMouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }

        /// <summary>
        /// The image changes only when a hover image exists. If disabled, the order is the disabled
        /// image, then the selected image, then the normal one. If selected, the selected-hover
        /// image is used when present, and otherwise the current image stays. In all other cases
        /// the hover image is shown.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            if (this.bmpMouseOver != null)
            {
                if (this.IsDisabled)
                {
                    if (this.bmpDisable != null)
                    {
                        if (this.BackgroundImage != this.bmpDisable)
                        {
                            this.BackgroundImage = this.bmpDisable;
                        }
                    }
                    else if (this.IsSelected && this.bmpSelected != null)
                    {
                        if (this.BackgroundImage != this.bmpSelected)
                        {
                            this.BackgroundImage = this.bmpSelected;
                        }
                    }
                    else if (this.bmpNormal != null && this.BackgroundImage != this.bmpNormal)
                    {
                        this.BackgroundImage = this.bmpNormal;
                    }
                }
                else if (this.IsSelected)
                {
                    if (this.bmpSelectedOver != null && this.BackgroundImage != this.bmpSelectedOver)
                    {
                        this.BackgroundImage = this.bmpSelectedOver;
                    }
                }
                else
                {
                    this.BackgroundImage = this.bmpMouseOver;
                }
            }
            // While disabled, the text color changes only when the disabled-color flag is set;
            // otherwise the current color stays.
            if (this.HaveForeColorMouseOver)
            {
                if (this.IsDisabled)
                {
                    if (this.ForeColor != this.foreColorDisable && this.HaveForeColorDisable)
                    {
                        this.ForeColor = this.foreColorDisable;
                    }
                }
                else
                {
                    this.ForeColor = this.foreColorMouseOver;
                }
            }
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Sets the resting look. If disabled: the disabled image, then the selected image, then
        /// the normal one. If selected: the selected image, then the pressed image. Otherwise: the
        /// normal image. Comparing with the current image before assigning avoids needless
        /// repaints.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (this.IsDisabled)
            {
                if (this.bmpDisable != null)
                {
                    if (this.BackgroundImage != this.bmpDisable)
                    {
                        this.BackgroundImage = this.bmpDisable;
                    }
                }
                else if (this.IsSelected && this.bmpSelected != null)
                {
                    if (this.BackgroundImage != this.bmpSelected)
                    {
                        this.BackgroundImage = this.bmpSelected;
                    }
                }
                else if (this.bmpNormal != null && this.BackgroundImage != this.bmpNormal)
                {
                    this.BackgroundImage = this.bmpNormal;
                }
            }
            else if (this.IsSelected)
            {
                if (this.bmpSelected != null)
                {
                    if (this.BackgroundImage != this.bmpSelected)
                    {
                        this.BackgroundImage = this.bmpSelected;
                    }
                }
                else if (this.bmpMouseDown != null && this.BackgroundImage != this.bmpMouseDown)
                {
                    this.BackgroundImage = this.bmpMouseDown;
                }
            }
            else if (this.bmpNormal != null && this.BackgroundImage != this.bmpNormal)
            {
                this.BackgroundImage = this.bmpNormal;
            }
            // Color priority is disabled, then selected, each only if its flag is set, and
            // otherwise the normal color.
            if (this.HaveForeColorMouseOver)
            {
                if (this.IsDisabled && this.HaveForeColorDisable)
                {
                    this.ForeColor = this.foreColorDisable;
                }
                else if (this.IsSelected && this.HaveForeColorSelected)
                {
                    this.ForeColor = this.foreColorSelected;
                }
                else
                {
                   this.ForeColor = this.foreColorNormal;
                }
            }
            // The null argument comes from IsDisabled and IsSelected; skipping the base call keeps
            // those redraws from raising MouseLeave.
            if (e != null)
            {
                base.OnMouseLeave(e);
            }
        }

        /// <summary>
        /// The image changes only when a pressed image exists. A disabled button shows its disabled
        /// image, or else its normal image, instead of the pressed one.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.bmpMouseDown != null)
            {
                if (this.IsDisabled)
                {
                    if (this.bmpDisable != null)
                    {
                        this.BackgroundImage = this.bmpDisable;
                    }
                    else if (this.bmpNormal != null)
                    {
                        this.BackgroundImage = this.bmpNormal;
                    }
                }
                else if (this.bmpMouseDown != null)
                {
                    this.BackgroundImage = this.bmpMouseDown;
                }
                else if (this.bmpNormal != null)
                {
                    this.BackgroundImage = this.bmpNormal;
                }
            }
            // The text color changes only when the pressed-color flag is set.
            if (this.HaveForeColorMouseDown)
            {
                if (this.IsDisabled && this.HaveForeColorDisable)
                {
                    this.ForeColor = this.foreColorDisable;
                }
                else if (this.HaveForeColorMouseDown)
                {
                    this.ForeColor = this.foreColorMouseDown;
                }
                else
                {
                    this.ForeColor = this.foreColorNormal;
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// The normal image comes back only when a pressed image exists, since otherwise the press
        /// never changed the background. It returns to the normal image, not the hover image, even
        /// if the pointer is still over the button.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.IsDisabled && this.bmpDisable != null)
            {
                this.BackgroundImage = this.bmpDisable;
            }
            else if (this.IsSelected && this.bmpSelected != null)
            {
                if (this.BackgroundImage != this.bmpSelected)
                {
                    this.BackgroundImage = this.bmpSelected;
                }
            }
            else if (this.bmpMouseDown != null && this.bmpNormal != null)
            {
                this.BackgroundImage = this.bmpNormal;
            }
            if (this.HaveForeColorMouseDown)
            {
                if (this.IsDisabled && this.HaveForeColorDisable)
                {
                    this.ForeColor = this.foreColorDisable;
                }
                else
                {
                    this.ForeColor = this.foreColorNormal;
                }
            }
            // The MouseUp event runs the click callback, so the images and colors are already
            // restored when it runs.
            base.OnMouseUp(e);
        }

        /// <summary>
        /// The icon is centered vertically at x = 7. For example, height 40 with a 16-pixel icon
        /// gives y = 12. The background image has already been painted by OnPaintBackground.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.bmpIcon != null)
            {
                int y = (this.Height - this.bmpIcon.Height)/2;
                Rectangle destRect = new Rectangle(7, y, this.bmpIcon.Width, this.bmpIcon.Height);
                e.Graphics.DrawImage(this.bmpIcon, destRect);
            }
            // This checks the WinForms Enabled property, not IsDisabled. When Enabled is false and
            // BmpLabelDis is set, that image is drawn and the Paint event is not raised.
            if (this.Enabled)
            {
                base.OnPaint(e);
            }
            else if (this.bmpLabelDis != null)
            {
                e.Graphics.DrawImage(this.bmpLabelDis, this.ClientRectangle);
            }
            else
            {
                base.OnPaint(e);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
        }

        /// <summary>
        /// The input is split on commas; the first field is skipped and fields 1 to 4 become X, Y,
        /// Width and Height. For example, "b,10,20,80,24" gives (10, 20, 80, 24). Extra fields are
        /// ignored, and missing ones stay 0. A non-numeric field makes Convert.ToInt32 throw a
        /// FormatException.
        /// </summary>
        public static Rectangle StringToPos(string str)
        {
            Rectangle rectangle = default(Rectangle);
            string[] strArray = str.Split(new char[] { ',' });
            for (int i = 0; i < strArray.Length; i++)
            {
                if (i == 1)
                {
                    rectangle.X = Convert.ToInt32(strArray[i]);
                }
                else if (i == 2)
                {
                    rectangle.Y = Convert.ToInt32(strArray[i]);
                }
                else if (i == 3)
                {
                    rectangle.Width = Convert.ToInt32(strArray[i]);
                }
                else if (i == 4)
                {
                    rectangle.Height = Convert.ToInt32(strArray[i]);
                }
            }
            return rectangle;
        }

        /// <summary>
        /// A label that can route keyboard-preprocessed messages to a callback instead of normal
        /// handling.
        /// </summary>
        protected class CustomLabel : Label
        {
            public CallbackMessage callBackMouseMessage;

            /// <summary>
            /// When a callback is set, the message is passed to it and always reported as handled,
            /// whatever the callback returns. Without a callback, the label's normal preprocessing
            /// runs.
            /// </summary>
            public override bool PreProcessMessage(ref Message msg)
            {
                if (this.callBackMouseMessage != null)
                {
                    this.callBackMouseMessage(ref msg);
                    msg.Result = (IntPtr)1;
                    return true;
                }
                return base.PreProcessMessage(ref msg);
            }

            public delegate bool CallbackMessage(ref Message msg);
        }
    }
}

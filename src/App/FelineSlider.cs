/*
 * Builds a slider from an XML config node: a Panel holding one indicator handle, or an upper and a
 * lower handle in double mode, plus value labels placed on the parent control. The constructor
 * reads the range and images, moves the panel to where the indicator label was configured, and
 * derives the step count and the step width in pixels. Dragging a handle goes through
 * lblSlider_MouseMove, which clamps it inside the panel, snaps its value to the step grid, moves
 * the value label and calls callbackMove when the step changes. The Value, ValueUpper and
 * ValueLower setters go the other way, from a value to handle and label positions, and OnPaint
 * fills the track up to the handle with BmpMouseDown.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

namespace App
{
    public class FelineSlider : Panel
    {
        /// <summary>
        /// Receives the slider itself, the value of the single or upper handle and the value of the
        /// lower handle; lblSlider_MouseMove raises it only when a drag moves a handle onto a
        /// different step.
        /// </summary>
        public delegate void CallbackMove(object sender, int iValue, int iValueLower);
        public CallbackMove callbackMove;

        /// <summary>
        /// The range, step and width properties are read from XML in the constructor, which derives
        /// steps and stepWidth from them once; setting them later does not recompute those fields.
        /// </summary>
        public int MaxSliderValue { get; set; }

        public int MinSliderValue { get; set; }

        public int MovableWidth { get; set; }

        public int SliderStepValue { get; set; }

        /// <summary>
        /// Measured in the same frame as control.Top; the constructor subtracts control.Top to
        /// place the value label inside control.
        /// </summary>
        public int SliderValueTop { get; set; }

        public FelineSlider(XmlNode cnode, Feline afeline, Control control)
        {
            // With a null node or Feline the body is skipped and every child label field stays
            // null.
            if (cnode != null && afeline != null)
            {
                doubleSlider = false;
                feline = afeline;

                this.MovableWidth = afeline.GetXmlChildNodeValueInt(cnode, "MovableWidth");
                this.MaxSliderValue = afeline.GetXmlChildNodeValueInt(cnode, "MaxSliderValue");
                this.MinSliderValue = afeline.GetXmlChildNodeValueInt(cnode, "MinSliderValue");
                this.SliderStepValue = afeline.GetXmlChildNodeValueInt(cnode, "SliderStepValue");
                this.SliderValueTop = afeline.GetXmlChildNodeValueInt(cnode, "SliderValueTop");

                // The indicator is built from the same node; its configured Left and Top are read
                // below to place both the value label and the panel, so those reads must come
                // before it is reset to 0,0 inside the panel.
                lblSlider = new FelineLabel(cnode, afeline);

                // 慢速/加速
                lblSliderValue = new Label();
                lblSliderValue.Text = string.Format("{0}", this.MinSliderValue);
                // The value label belongs to control, not to the panel, so its position is turned
                // into control's coordinates by subtracting control's offset.
                lblSliderValue.Top = this.SliderValueTop - control.Top;
                // Ten pixels left of the handle's configured place; this is the label's position
                // at the minimum value and the base for every later label offset.
                lblSliderValueInitLeft = lblSlider.Left - control.Left - 10; // 置中
                lblSliderValue.Left = lblSliderValueInitLeft;
                       
                // Size and style come from the node; the style integer is cast straight to
                // FontStyle, so it is read as that enum's flag bits.
                lblSliderValue.Font = new Font(familyName: this.Font.Name, emSize: afeline.GetXmlChildNodeValueInt(cnode, "Font/Size"), style: (FontStyle)afeline.GetXmlChildNodeValueInt(cnode, "Font/Style"));
                lblSliderValue.BackColor = lblSlider.BackColor;
                lblSliderValue.ForeColor = lblSlider.ForeColorNormal;
                lblSliderValue.AutoSize = true;

                // 背景
                this.Left = lblSlider.Left;
                // The panel takes the indicator's configured place and height, with MovableWidth
                // as the track length the handles travel along.
                this.Top = lblSlider.Top;
                this.Height = lblSlider.Height;
                this.Width = this.MovableWidth;
                this.BackColor = System.Drawing.Color.Transparent;

                // From here the indicator is positioned relative to the panel, so its Left runs
                // from 0 to the panel width minus its own width.
                lblSlider.Left = 0;
                lblSlider.Top = 0;
                // All three handles share one MouseMove handler, which tells them apart by sender.
                lblSlider.MouseMove += new MouseEventHandler(this.lblSlider_MouseMove);

                this.Controls.Add(lblSlider);

                // The panel and both value labels end up as siblings on control.
                control.Controls.Add(this);
                control.Controls.Add(lblSliderValue);

                // 滑桿: 上
                if (afeline.GetXmlChildNodeValueStr(cnode, "Picture/UpperSlider/File").Trim() != "")
                {
                    bmpUpperSlider = afeline.GetImageFileByFileName(afeline.GetXmlChildNodeValueStr(cnode, "Picture/UpperSlider/File"));
                }

                // 滑桿: 下
                if (afeline.GetXmlChildNodeValueStr(cnode, "Picture/LowerSlider/File").Trim() != "")
                {
                    bmpLowerSlider = afeline.GetImageFileByFileName(afeline.GetXmlChildNodeValueStr(cnode, "Picture/LowerSlider/File"));
                }

                // The upper and lower handles start hidden and are shown only when DoubleSlider
                // turns on; their size and place come from the node, and a blank file name above
                // leaves their Image null.
                lblSliderUpper = new Label();
                lblSliderUpper.Image = bmpUpperSlider;
                lblSliderUpper.Width = afeline.GetXmlChildNodeValueInt(cnode, "Picture/UpperSlider/Width");
                lblSliderUpper.Height = afeline.GetXmlChildNodeValueInt(cnode, "Picture/UpperSlider/Height");
                lblSliderUpper.Left = afeline.GetXmlChildNodeValueInt(cnode, "Picture/UpperSlider/Left");
                lblSliderUpper.Top = afeline.GetXmlChildNodeValueInt(cnode, "Picture/UpperSlider/Top");
                lblSliderUpper.Cursor = Cursors.Hand;
                lblSliderUpper.Visible = false;
                lblSliderUpper.MouseMove += new MouseEventHandler(this.lblSlider_MouseMove);

                this.Controls.Add(lblSliderUpper);

                lblSliderLower = new Label();
                lblSliderLower.Image = bmpLowerSlider;
                lblSliderLower.Width = afeline.GetXmlChildNodeValueInt(cnode, "Picture/LowerSlider/Width");
                lblSliderLower.Height = afeline.GetXmlChildNodeValueInt(cnode, "Picture/LowerSlider/Height");
                lblSliderLower.Left = afeline.GetXmlChildNodeValueInt(cnode, "Picture/LowerSlider/Left");
                lblSliderLower.Top = afeline.GetXmlChildNodeValueInt(cnode, "Picture/LowerSlider/Top");
                lblSliderLower.Cursor = Cursors.Hand;
                lblSliderLower.Visible = false;
                lblSliderLower.MouseMove += new MouseEventHandler(this.lblSlider_MouseMove);

                this.Controls.Add(lblSliderLower);

                lblSliderValueLower = new Label();
                lblSliderValueLower.Visible = false;
                lblSliderValueLower.Text = string.Format("{0}", this.MinSliderValue);
                // The lower value label sits one indicator height plus 13 pixels below the upper
                // one and starts hidden like the lower handle.
                lblSliderValueLower.Top = this.SliderValueTop - control.Top + lblSlider.Height + 13;
                lblSliderValueLower.Left = lblSliderValueInitLeft;
                   
                lblSliderValueLower.Font = new Font(familyName: this.Font.Name, emSize: afeline.GetXmlChildNodeValueInt(cnode, "Font/Size"), style:(FontStyle) afeline.GetXmlChildNodeValueInt(cnode, "Font/Style"));
                lblSliderValueLower.BackColor = lblSlider.BackColor;
                lblSliderValueLower.ForeColor = lblSlider.ForeColorNormal;
                lblSliderValueLower.AutoSize = true;

                control.Controls.Add(lblSliderValueLower);

                // 取得刻度
                steps = (this.MaxSliderValue - this.MinSliderValue) / this.SliderStepValue;
                // steps comes from an integer division stored as float, so a range that is not a
                // multiple of the step drops the remainder; e.g. Min 0, Max 100, Step 10,
                // MovableWidth 220 and a 20-pixel indicator give steps 10 and stepWidth 200 / 10 =
                // 20 pixels.
                stepWidth = (this.MovableWidth - lblSlider.Width) / steps;
                // With those numbers the value label's last place is 200 pixels right of its
                // start; the drag handler jumps the label there when a handle is clamped at the
                // right end.
                lblSliderValueMaxLeft = lblSliderValueInitLeft + Convert.ToInt32(steps * stepWidth);
            } // if
        }

        /// <summary>
        /// Image that OnPaint stretches over the filled part of the track.
        /// </summary>
        public Bitmap BmpMouseDown
        {
            get { return bmpMouseDown; }
            set { bmpMouseDown = value; }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);

        }
        /// <summary>
        /// True until the first left-button move of a drag records the grab point; set back to true
        /// by any move without the left button.
        /// </summary>
        bool isFirst = true;
        private System.Windows.Forms.ToolTip tooltip1 = new System.Windows.Forms.ToolTip();
        private System.Windows.Forms.ToolTip tooltip2 = new System.Windows.Forms.ToolTip();

        /// <summary>
        /// Handles a drag for any of the three handles. The first left-button move only records
        /// where inside the handle the pointer is; each later one moves the handle so that point
        /// follows the pointer, clamps it to the panel, snaps to a step and updates that handle's
        /// value and label. The tooltip is refreshed on every move, pressed or not.
        /// </summary>
        private void lblSlider_MouseMove(object sender, MouseEventArgs e)
        {
            if ((sender is Label))
            {
                Label cObject = (Label)(sender);

                if (e.Button == MouseButtons.Left)
                {
                    if (isFirst)
                    {
                        isFirst = false;
                        this.firstMouseX = e.X;
                        this.firstMouseY = e.Y;
                        
                    }
                    else
                    {
                        if (!isDisabled)
                        {
                            // e.X is relative to the handle, so adding the handle's Location and
                            // subtracting the grab offset gives the new top-left in panel
                            // coordinates; only X is applied below, so handles move horizontally
                            // only.
                            Point mp = new Point(cObject.Location.X + e.X - this.firstMouseX, cObject.Location.Y + e.Y - this.firstMouseY);

                            int iOldLeft = cObject.Left;

                            // Below zero clamps to the start, and past the right edge clamps so
                            // the handle's right side meets the panel's; in those cases the value
                            // label jumps to its first or last place.
                            if (mp.X < 0)
                            {
                                cObject.Left = 0;
                                if (sender == lblSliderLower)
                                {
                                    lblSliderValueLower.Left = lblSliderValueInitLeft;
                                }
                                else
                                {
                                    lblSliderValue.Left = lblSliderValueInitLeft;
                                }
                            }
                            else if (mp.X + cObject.Width > this.Width)
                            {
                                cObject.Left = this.Width - cObject.Width;

                                if (sender == lblSliderLower)
                                {
                                    lblSliderValueLower.Left = lblSliderValueMaxLeft;
                                }
                                else
                                {
                                    lblSliderValue.Left = lblSliderValueMaxLeft;
                                }
                            }
                            else
                            {
                                cObject.Left = mp.X;
                            }

                            if (iOldLeft != cObject.Left)
                            {
                                // Repaint only when the handle moved, so OnPaint redraws the fill
                                // up to its new place.
                                this.Refresh();
                            }

                            // 計算值
                            int iStep = Convert.ToInt32(cObject.Left / this.stepWidth);

                            // OldStep is one field shared by all handles, so this fires when the
                            // step differs from the last one recorded by any handle or by a value
                            // setter.
                            if (iStep != this.OldStep)
                            {
                                if (sender == lblSliderLower)
                                {
                                    lblSliderValueLower.Left = lblSliderValueInitLeft + Convert.ToInt32(iStep * stepWidth);
                                    this.sliderValueLower = this.MinSliderValue + iStep * this.SliderStepValue;
                                    lblSliderValueLower.Text = Convert.ToString(this.sliderValueLower);
                                }
                                else
                                {
                                    lblSliderValue.Left = lblSliderValueInitLeft + Convert.ToInt32(iStep * stepWidth);
                                    this.sliderValue = this.MinSliderValue + iStep * this.SliderStepValue;
                                    // With EnableXYSensitivity off, the lower value follows the
                                    // single or upper handle, so the callback reports both as
                                    // equal.
                                    if (!this.feline.EnableXYSensitivity)
                                    {
                                        this.sliderValueLower = this.sliderValue;
                                    }
                                    lblSliderValue.Text = Convert.ToString(this.sliderValue);
                                }

                                if (this.callbackMove != null) this.callbackMove(this, this.sliderValue, this.sliderValueLower);
                            }

                            this.OldStep = iStep;
                        }
                        else
                        {
                            // While disabled the drag is dropped and the next move starts a new
                            // grab.
                            this.isFirst = true;
                        }
                    }
                }
                else
                {
                    // Any move without the left button held ends the drag, so the next press
                    // records a new grab offset.
                    this.isFirst = true;
                }

                if (sender == lblSliderLower)
                {
                    // tooltip1 serves every handle; each shows its own stored value.
                    tooltip1.SetToolTip(cObject, this.sliderValueLower.ToString());
                }
                else
                {
                    tooltip1.SetToolTip(cObject, this.sliderValue.ToString());
                }
            }
        }

        /// <summary>
        /// Draws bmpMouseDown from the left edge to just past the indicator handle (the upper one
        /// in double mode) as a filled track; bmpMouseDown must be set before the first paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            // The fill starts 10 pixels down and is 23 pixels shorter than the panel; e.g. a
            // 40-pixel panel with the handle at 100 gives a 108 by 17 rectangle.
            Rectangle r = new Rectangle(0, 10, (doubleSlider ? lblSliderUpper.Left : lblSlider.Left) + 8, this.Height - 23);

            g.DrawImage(this.bmpMouseDown, r);  
        }

        /// <summary>
        /// Switching modes moves handles so the visible one starts where the hidden one was;
        /// setting the current mode again does nothing.
        /// </summary>
        public bool DoubleSlider
        {
            get { return doubleSlider; }
            set {
                if (this.doubleSlider != value)
                {
                    this.doubleSlider = value;
                    if (this.doubleSlider)
                    {
                        // 調整按鈕位置
                        lblSliderUpper.Left = lblSlider.Left;
                        lblSliderUpper.Visible = true;
                        lblSliderLower.Left = lblSlider.Left;
                        lblSliderLower.Visible = true;

                        lblSlider.Visible = false;

                        // 資訊標籤 
                        lblSliderValueLower.Left = lblSliderValue.Left;
                        lblSliderValueLower.Text = lblSliderValue.Text;
                        lblSliderValueLower.Visible = true;
                    }
                    else
                    {
                        // Turning off collapses the lower and the single handle onto the upper
                        // handle's place; the lower label is hidden and copies the upper label.
                        lblSliderUpper.Visible = false;
                        lblSliderLower.Visible = false;

                        lblSliderLower.Left = lblSliderUpper.Left;
                        lblSlider.Left = lblSliderUpper.Left;
                        lblSlider.Visible = true;

                        // 資訊標籤 
                        lblSliderValueLower.Visible = false;
                        lblSliderValueLower.Left = lblSliderValue.Left;
                        lblSliderValueLower.Text = lblSliderValue.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Source of the EnableXYSensitivity flag read while dragging.
        /// </summary>
        private Feline feline;

        // 上滑桿
        private Bitmap bmpUpperSlider;

        // 下滑桿
        private Bitmap bmpLowerSlider;

        public Label lblSliderValue;

        // 下方滑桿百分比
        private Label lblSliderValueLower;

        // 指示圖
        private FelineLabel lblSlider;

        // 上滑桿
        private Label lblSliderUpper;

        // 下方滑桿
        private Label lblSliderLower;

        /// <summary>
        /// Selected through DoubleSlider; false shows lblSlider, true shows the upper and lower
        /// handles.
        /// </summary>
        private bool doubleSlider;

        // 數值
        private int sliderValue;

        // 下方滑桿數值
        private int sliderValueLower;

        /// <summary>
        /// X of the value labels at the minimum value, in control's coordinates; each label
        /// position is this plus a whole number of step widths.
        /// </summary>
        private int lblSliderValueInitLeft;

        private int lblSliderValueMaxLeft;

        /// <summary>
        /// Step index last recorded, so callbackMove fires only when a drag reaches a different
        /// step.
        /// </summary>
        private int OldStep;

        // 步長次數
        private float steps;

        // 步長寬度
        private float stepWidth;

        /// <summary>
        /// Places the single, upper and lower handles together at the clamped value and sets both
        /// labels to it; the sliderValueLower field itself is not written here.
        /// </summary>
        public int Value
        {
            get
            {
                return sliderValue;
            }
            set
            {
                if (value < this.MinSliderValue)
                {
                    sliderValue = this.MinSliderValue;
                }
                else if (value > this.MaxSliderValue)
                {
                    this.sliderValue = this.MaxSliderValue;
                }
                else
                {
                    this.sliderValue = value;
                }

                // Handle position is proportional to the value; e.g. Min 0, Max 100, MovableWidth
                // 220, a 20-pixel indicator and value 55 give 55 * 200 / 100 = 110. The labels
                // below use the integer step (55 - 0) / 10 = 5, so they sit 5 * 20 = 100 pixels
                // right of their start, on the step grid.
                float fW = (this.sliderValue - this.MinSliderValue) * (this.MovableWidth - lblSlider.Width);

                fW = fW / (this.MaxSliderValue - this.MinSliderValue);

                lblSlider.Left = Convert.ToInt32(fW);

                lblSliderLower.Left = lblSlider.Left;
                lblSliderUpper.Left = lblSlider.Left;

                lblSliderValue.Left = lblSliderValueInitLeft + Convert.ToInt32(((this.sliderValue - this.MinSliderValue) / this.SliderStepValue) * stepWidth);

                lblSliderValue.Text = Convert.ToString(this.sliderValue);

                lblSliderValueLower.Left = lblSliderValueInitLeft + Convert.ToInt32(((this.sliderValue - this.MinSliderValue) / this.SliderStepValue) * stepWidth);
                lblSliderValueLower.Text = Convert.ToString(this.sliderValue);
                // Recording the step keeps the next drag from firing the callback until it leaves
                // this step.
                this.OldStep = (this.sliderValue - this.MinSliderValue) / this.SliderStepValue;
            }
        }

        /// <summary>
        /// Like Value but moves only the single and upper handles and the upper label, leaving the
        /// lower handle and label in place; its getter returns the same field as Value.
        /// </summary>
        public int ValueUpper
        {
            get
            {
                return sliderValue;
            }
            set
            {
                if (value < this.MinSliderValue)
                {
                    sliderValue = this.MinSliderValue;
                }
                else if (value > this.MaxSliderValue)
                {
                    this.sliderValue = this.MaxSliderValue;
                }
                else
                {
                    this.sliderValue = value;
                }

                float fW = (this.sliderValue - this.MinSliderValue) * (this.MovableWidth - lblSlider.Width);

                fW = fW / (this.MaxSliderValue - this.MinSliderValue);

                lblSlider.Left = Convert.ToInt32(fW);
                lblSliderUpper.Left = lblSlider.Left;

                lblSliderValue.Left = lblSliderValueInitLeft + Convert.ToInt32(((this.sliderValue - this.MinSliderValue) / this.SliderStepValue) * stepWidth);

                lblSliderValue.Text = Convert.ToString(this.sliderValue);
                this.OldStep = (this.sliderValue - this.MinSliderValue) / this.SliderStepValue;
            }
        }

        /// <summary>
        /// Sets only the lower handle and label from the clamped value, with the same proportion as
        /// Value; it also overwrites the shared OldStep.
        /// </summary>
        public int ValueLower
        {
            get
            {
                return sliderValueLower;
            }
            set
            {
                if (value < this.MinSliderValue)
                {
                    sliderValueLower = this.MinSliderValue;
                }
                else if (value > this.MaxSliderValue)
                {
                    this.sliderValueLower = this.MaxSliderValue;
                }
                else
                {
                    this.sliderValueLower = value;
                }
                float fW = (this.sliderValueLower - this.MinSliderValue) * (this.MovableWidth - lblSlider.Width);

                fW = fW / (this.MaxSliderValue - this.MinSliderValue);
                lblSliderLower.Left = Convert.ToInt32(fW);
                lblSliderValueLower.Left = lblSliderValueInitLeft + Convert.ToInt32(((this.sliderValueLower - this.MinSliderValue) / this.SliderStepValue) * stepWidth);
                lblSliderValueLower.Text = Convert.ToString(this.sliderValueLower);
                this.OldStep = (this.sliderValueLower - this.MinSliderValue) / this.SliderStepValue;
            }
        }

        private bool isDisabled;

        /// <summary>
        /// Pointer position inside the handle when a drag starts.
        /// </summary>
        private int firstMouseX;

        private int firstMouseY;

        private Bitmap bmpMouseDown;
    }
}

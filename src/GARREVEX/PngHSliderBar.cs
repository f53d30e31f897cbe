/*
 * A horizontal slider built on a Panel: init reads a comma-separated rectangle from an XML node,
 * crops the normal and pressed skin bitmaps to it, places the panel there and adds a draggable
 * thumb and an optional value label. Dragging the thumb with the left button moves it freely
 * between the panel edges, but the value, the label position and the callback only change when the
 * thumb crosses into a different step. reLocation turns the range and step into a pixel width per
 * step, which both the drag handler and the Value setter use. OnPaint draws the pressed bitmap
 * left of the thumb so the passed part looks filled.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;

namespace GARREVEX
{
    public class PngHSliderBar : Panel
    {
        /// <summary>
        /// Receives the slider and its new value; raised only by dragging into a different step,
        /// never by setting Value in code.
        /// </summary>
        public delegate void CallbackMove(object sender, int iValue);

        public CallbackMove callbackMove;

        /// <summary>
        /// Pointer offset inside the thumb, recorded on the first left-button move of a drag so the
        /// grabbed point stays under the cursor.
        /// </summary>
        private int firstMouseX;

        private int firstMouseY;

        private bool isDisabled;

        private Label lblSliderValue = null;

        private BitmapBtn lblSlider = null;

        private Bitmap bmpNormal = null;

        private Bitmap bmpMouseDown = null;

        private bool doubleSlider = false;

        private int sliderValue;

        /// <summary>
        /// Each range and step setter calls reLocation to recompute stepWidth and the label's
        /// rightmost position.
        /// </summary>
        public int MaxSliderValue
        {
            get
            {
                return this.maxSliderValue;
            }
            set
            {
                this.maxSliderValue = value;
                this.reLocation();
            }
        }

        public int MinSliderValue
        {
            get
            {
                return this.minSliderValue;
            }
            set
            {
                this.minSliderValue = value;
                this.reLocation();
            }
        }

        public int SliderStepValue
        {
            get
            {
                return this.sliderStepValue;
            }
            set
            {
                this.sliderStepValue = value;
                this.reLocation();
            }
        }

        /// <summary>
        /// Set by init to the panel width; changing it later does not call reLocation.
        /// </summary>
        public int MovableWidth { get; set; }

        /// <summary>
        /// init sets this to 70 and reads it once to place the label, so later changes do not move
        /// the label.
        /// </summary>
        public int SliderValueTop { get; set; }

        public Bitmap BmpNormal
        {
            get
            {
                return this.bmpNormal;
            }
            set
            {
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

        /// <summary>
        /// A step of zero makes the integer division throw; a range smaller than one step gives a
        /// count of zero and returns without touching stepWidth. Example: range 0..10, step 3 gives
        /// 3 steps, since the division is done in integers before conversion to float.
        /// </summary>
        private void reLocation()
        {
            float stepCnt = (this.maxSliderValue - this.minSliderValue) / sliderStepValue;
            if (stepCnt == 0) return;
            // Example: MovableWidth 200, thumb 20 wide, 10 steps gives 18 pixels per step, and the
            // label's max left becomes its initial left plus 180.
            stepWidth = (MovableWidth - lblSlider.Width) / stepCnt;

            lblSliderValueMaxLeft = lblSliderValueInitLeft + Convert.ToInt32(stepCnt * stepWidth);

            this.Value = Value;
        }

        private bool isFirst = true;

        private int lblSliderValueInitLeft;

        private int lblSliderValueMaxLeft;

        /// <summary>
        /// Step index of the last drag or Value set, compared in the drag handler so the callback
        /// fires once per step change.
        /// </summary>
        private int OldStep = 0;

        float stepWidth;//한칸당 이동범위
        private int maxSliderValue;

        private int minSliderValue;

        private int sliderStepValue;


        public PngHSliderBar()
        {
            // Painting in one double-buffered pass avoids flicker when Refresh runs on every thumb
            // move.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.lblSlider = new BitmapBtn();
            this.maxSliderValue = 1;
            this.minSliderValue = 0;
            this.sliderStepValue = 1;
        }

        public void init(ButtonInfo btnInfo, bool bLabel)
        {
            this.doubleSlider = false;
            XmlNode imgNode = btnInfo.xmlNode.SelectSingleNode(btnInfo.btnStr);
            Rectangle imgLoc = new Rectangle();
            String strLoc = imgNode.InnerText;
            String[] locArr = strLoc.Split(',');
            for (int i = 0; i < locArr.Length; i++)
            {
                // The first field is skipped and fields past the fifth are ignored; missing fields
                // leave 0, and a non-numeric field makes Convert.ToInt32 throw.
                if (0 == i)
                { /* 무시 */ }
                else if (1 == i) imgLoc.X = Convert.ToInt32(locArr[i]);
                else if (2 == i) imgLoc.Y = Convert.ToInt32(locArr[i]);
                else if (3 == i) imgLoc.Width = Convert.ToInt32(locArr[i]);
                else if (4 == i) imgLoc.Height = Convert.ToInt32(locArr[i]);
            }

            this.SliderValueTop = 70;
            this.lblSliderValue = new Label();
            this.lblSliderValue.Text = String.Format("{0}", this.minSliderValue);
            this.MovableWidth = imgLoc.Width;
            this.lblSliderValueInitLeft = imgLoc.Left;
            // The label is a child of the parent, so its Top is 70 minus the parent's Top; with a
            // parent at 50 it sits at 20.
            this.lblSliderValue.Top = this.SliderValueTop - btnInfo.parent.Top;
            this.lblSliderValue.AutoSize = true;

            if (btnInfo.bmpNormal != null)
            {
                // Crops the parent-sized skin to the panel's own rectangle so the background lines
                // up with the surrounding skin.
                this.BmpNormal = btnInfo.bmpNormal.Clone(imgLoc, btnInfo.bmpNormal.PixelFormat);
            }
            if (btnInfo.bmpDown != null)
            {
                this.BmpMouseDown = btnInfo.bmpDown.Clone(imgLoc, btnInfo.bmpDown.PixelFormat);
            }

            this.BackgroundImage = this.BmpNormal;

            this.Left = imgLoc.Left;
            this.Top = imgLoc.Top;
            this.Width = imgLoc.Width;
            this.Height = imgLoc.Height;
            this.BackColor = Color.FromArgb(255, 0, 0, 0);
            this.lblSlider.Left = 0;
            this.lblSlider.Top = 0;
            this.lblSlider.MouseMove += new MouseEventHandler(lblSlider_MouseMove);
            this.Controls.Add(this.lblSlider);//Panel에 추가
            // The label is always created and kept up to date, but it is only shown when bLabel
            // asks for it.
            btnInfo.parent.Controls.Add(this);
            if (bLabel)
            {
                btnInfo.parent.Controls.Add(this.lblSliderValue);
            }
            // Runs after the thumb exists and MovableWidth is known, so stepWidth reflects the
            // real geometry.
            reLocation();
        }
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
        }


        void lblSlider_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender is BitmapBtn)
            {
                Control btn = (Control)sender;
                if (e.Button == MouseButtons.Left)
                {
                    // e.X and e.Y are relative to the thumb; a move without the left button resets
                    // isFirst so the next drag records a new offset.
                    if (this.isFirst)
                    {
                        this.isFirst = false;
                        this.firstMouseX = e.X;
                        this.firstMouseY = e.Y;
                    }
                    else
                    {
                        // Checked after the offset is recorded, so a disabled slider still tracks
                        // the drag start but never moves.
                        if (this.isDisabled) return;
                        Point Location = new Point(btn.Location.X + e.X - this.firstMouseX, btn.Location.Y + e.Y - this.firstMouseY);
                        int oldleft = btn.Left;
                        // Clamps the thumb between 0 and Width minus its width, snapping the label
                        // to its end positions at either edge.
                        if (Location.X < 0)
                        {
                            btn.Left = 0;
                            this.lblSliderValue.Left = this.lblSliderValueInitLeft;
                        }
                        else if (Location.X + btn.Width > this.Width)
                        {
                            btn.Left = this.Width - btn.Width;
                            this.lblSliderValue.Left = this.lblSliderValueMaxLeft;
                        }
                        else
                        {
                            btn.Left = Location.X;
                        }
                        if (oldleft != btn.Left)
                        {
                            this.Refresh();
                        }

                        // Convert.ToInt32 rounds to nearest, so the step switches at the midpoint:
                        // with stepWidth 18, Left 100 gives 5.56, step 6, value min plus 6 times
                        // the step.
                        int iStep = Convert.ToInt32(btn.Left / stepWidth);
                        if (iStep != this.OldStep)//이전과 다른 Step일 때만 설정
                        {
                            // The label snaps to the step position while the thumb itself stays
                            // wherever it was dragged.
                            this.lblSliderValue.Left = this.lblSliderValueInitLeft + Convert.ToInt32(iStep * stepWidth);
                            this.sliderValue = this.minSliderValue + iStep * this.sliderStepValue;
                            lblSliderValue.Text = Convert.ToString(sliderValue);

                            if (this.callbackMove != null)
                                this.callbackMove(this, this.sliderValue);
                        }
                        this.OldStep = iStep;
                    }
                }
                else
                {
                    this.isFirst = true;
                }
            }
        }

        public bool IsDisabled
        {
            get
            {
                return this.isDisabled;
            }
            set
            {
                // Acts only on a change and mirrors the flag onto the thumb's IsSelected.
                if (this.isDisabled != value)
                {
                    this.isDisabled = value;
                    this.ControlBar.IsSelected = value;
                }
            }
        }

        public BitmapBtn ControlBar
        {
            get
            {
                return this.lblSlider;
            }
        }

        public bool DoubleSlider
        {
            get
            {
                return this.doubleSlider;
            }
            // Hides the thumb when true; init resets the field without restoring visibility.
            set
            {
                if (this.doubleSlider != value)
                {
                    this.doubleSlider = value;
                    if (this.doubleSlider)
                    {
                        this.lblSlider.Visible = false;
                    }
                    else
                    {
                        this.lblSlider.Visible = true;
                    }
                }
            }
        }

        public int Value
        {
            get
            {
                return this.sliderValue;
            }

            // Needs init to have run, since it moves the label init creates. Clamping happens
            // after the equality check, and the callback is not raised.
            set
            {
                if (this.sliderValue == value)
                    return;

                if (value < this.minSliderValue)
                    this.sliderValue = this.minSliderValue;
                else if (value > this.maxSliderValue)
                    this.sliderValue = this.maxSliderValue;
                else
                    this.sliderValue = value;

                // Example: range 0..10, MovableWidth 200, thumb 20, value 5 gives 5 times 180 over
                // 10, a left of 90.
                float sliderLeft = (this.sliderValue - this.minSliderValue) * (MovableWidth - lblSlider.Width);
                sliderLeft = sliderLeft / (this.maxSliderValue - this.minSliderValue);

                this.lblSlider.Left = Convert.ToInt32(sliderLeft);

                // The integer division drops a partial step, so with step 3 a value of 5 puts the
                // label at step 1.
                this.lblSliderValue.Left = this.lblSliderValueInitLeft + Convert.ToInt32(((this.sliderValue - this.minSliderValue) / sliderStepValue) * stepWidth);
                lblSliderValue.Text = Convert.ToString(sliderValue);
                this.OldStep = (this.sliderValue - this.minSliderValue) / sliderStepValue;

                this.Invalidate();//PaintEvnet
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PngHSliderBar
            // 
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Reads the thumb's current Left, so the drag handler's Refresh and the Value setter's
        /// Invalidate redraw the fill to match.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            {
                // Draws the pressed image, if init was given one, from the panel's left edge up to
                // the thumb over the normal background, so the part already passed shows as filled.
                // The source and destination rectangles are the same, so nothing is scaled.
                Rectangle src = new Rectangle(0, 0, this.lblSlider.Left, this.Height);
                if (this.bmpMouseDown != null)
                    g.DrawImage(this.bmpMouseDown, src, src, GraphicsUnit.Pixel);
            }
        }

    }
}

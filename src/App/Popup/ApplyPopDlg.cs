/*
 * Shows a borderless, skinned progress dialog while a device write runs. On load it looks for a
 * window by the HID product name; if it finds one, it posts the caller's Message/wParam/lParam to
 * it and sets the shared counter Main_Control.hid.ProgressWriteFW to 0. A 10 ms timer then
 * computes progress, either from that counter or from elapsed time when AutoProgressTime is set,
 * and repaints the bar. It closes with OK at 100, Cancel when the counter goes negative, and Abort
 * on timeout. The caller must set these properties before the form loads, because OnLoad reads
 * them.
 */
#region using

using System;


using System.Drawing;

using System.Xml;

using System.Windows.Forms;

using GARREVEX;

using GARREVEX.Tools;

#endregion

namespace App.Popup
{
    public class ApplyPopDlg : Form
    {
        #region variable

        /// <summary>
        /// Drag state for Control_MouseMove: isFirst marks that the next left-button move sets the
        /// anchor, and toBlock toggles so the window moves only on alternate events.
        /// </summary>
        private bool isFirst = true;
        private bool toBlock = true;

        private BitmapBtn m_CloseBtn = new BitmapBtn();

        private Rectangle m_progressRect;

        private Bitmap m_applyBK;

        private String m_SkinPath = "APPLY_DLG";

        private int firstMouseX;
        private int firstMouseY;

        private CommunicationWnd m_PostWnd = new CommunicationWnd();

        private Timer m_checkTimer;
        /// <summary>
        /// m_passTime counts timer ticks, and m_maxPassTime is the tick limit before Abort; 700
        /// ticks at 10 ms is about 7 s nominally.
        /// </summary>
        private int m_passTime;
        private int m_maxPassTime = 700;
        #endregion variable
        public ApplyPopDlg()
        {
            InitSetting();
        }

        public ApplyPopDlg(string SkinPath)
        {
            m_SkinPath = SkinPath;
            InitSetting();
        }

        private void InitSetting()
        {

           
            InitializeComponent();


            // User-painted and double-buffered, so OnPaint alone draws the bar area.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();


            LoadSkin();

            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.Load += new EventHandler(OnLoad);
            this.MouseMove += new MouseEventHandler(Control_MouseMove);
            m_checkTimer = new Timer();
            m_checkTimer.Tick += new EventHandler(onCheckTimer);
            // 10 ms per tick is the unit behind the division of AutoProgressTime by 10 in OnLoad
            // and onCheckTimer.
            m_checkTimer.Interval = 10;
            m_checkTimer.Start();
            AutoProgressTime = 0;
            progress = 0;

        }
        public uint Message { get; set; }
        public int wParam { get; set; }
        public int lParam { get; set; }
        public int progress { get; set; }
        /// <summary>
        /// AutoProgressTime is in milliseconds; when it is above 0, progress follows elapsed ticks
        /// instead of the device counter.
        /// </summary>
        public int AutoProgressTime { get; set; }
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // ApplyPopDlg
            this.ClientSize = new System.Drawing.Size(282, 255);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "ApplyPopDlg";

            this.ResumeLayout(false);

        }

        void OnLoad(object sender, EventArgs e)
        {
            this.CenterToParent();
            PutAllSettingToControl();

            bool bWnd = m_PostWnd.FindWnd(CommDefine.PRODUCT_HID_NAME, null);

            if (bWnd == true)
            {
                m_PostWnd.PostMessage(Message, wParam, lParam);
                // The counter is reset only when the target window was found and the message
                // posted.
                Main_Control.hid.ProgressWriteFW = 0;
            }
            // Extends the timeout when the expected time is longer; for example, 9000 ms gives 900
            // ticks instead of 700.
            if (AutoProgressTime / 10 > m_maxPassTime)
            {
                m_maxPassTime = AutoProgressTime / 10;
            }
        }

        private void LoadSkin()
        {
            XmlDocument xmlSkinSet = Main_Control.g_Setting.xmlSkinSet;
            string currentFolder = Main_Control.g_Setting.CurrentLangFolder;

            Bitmap normal_pic = PublicObj.GetImageFile("root/" + m_SkinPath + "/NORMAL", xmlSkinSet, currentFolder + "Skins\\");
            Bitmap over_pic = PublicObj.GetImageFile("root/" + m_SkinPath + "/OVER", xmlSkinSet, currentFolder + "Skins\\");
            Bitmap down_pic = PublicObj.GetImageFile("root/" + m_SkinPath + "/DOWN", xmlSkinSet, currentFolder + "Skins\\");


         


            // The NORMAL image shapes the window; the OVER image becomes the filled bar drawn in
            // OnPaint.
            BitmapRegion.CreateControlRegion(this, normal_pic, null);

            m_applyBK = over_pic;
            ButtonInfo closeBtnInfo = new ButtonInfo(normal_pic, over_pic, down_pic, null, down_pic, null);

            XmlDocument xmlBtnSet = Main_Control.g_Setting.xmlBtnSet;

            closeBtnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/" + m_SkinPath);
            closeBtnInfo.clickCallback = new MouseEventHandler(Btn_MouseClick);
            closeBtnInfo.parent = this;

            m_CloseBtn.InitBtn(closeBtnInfo, "BUTTON_CLOSE");


            XmlNode xmlNode = xmlBtnSet.SelectSingleNode("root/" + m_SkinPath + "/RECT_PROGRESS");

            // The bar rectangle is parsed from the RECT_PROGRESS text; if that node is missing,
            // xmlNode is null and this line throws.
            m_progressRect = BitmapBtn.StringToPos(xmlNode.InnerText);

        }

        /// <summary>
        /// A negative counter is checked first and cancels. With AutoProgressTime 5000, the limit
        /// is 500 ticks, and after 250 ticks progress is 250*100/500 = 50. Timed progress is capped
        /// at 99, so only a counter of at least 100 finishes with OK.
        /// </summary>
        protected void onCheckTimer(Object sender, EventArgs e)
        { 
            m_passTime++;

            
            if (Main_Control.hid.ProgressWriteFW < 0)
            {
                this.DialogResult = DialogResult.Cancel;
                m_checkTimer.Stop();
                Close();
            }
            else
            {
                if (AutoProgressTime > 0)
                {
                    progress = m_passTime * 100 / (AutoProgressTime / 10);
                    if (progress > 99)
                    {
                        progress = 99;
                    }
                }
                else
                {
                    progress = Main_Control.hid.ProgressWriteFW;
                }

                if (Main_Control.hid.ProgressWriteFW >= 100)
                {
                    progress = Main_Control.hid.ProgressWriteFW;
                }
            }
            Invalidate(m_progressRect);
            // Completion is tested before the timeout, so reaching 100 on the last allowed tick
            // still returns OK.
            if (progress >= 100)
            {
                this.DialogResult = DialogResult.OK;
                m_checkTimer.Stop();
                Close();
            }
            else if (m_passTime > m_maxPassTime)
            {
                this.DialogResult = DialogResult.Abort;
                m_checkTimer.Stop();
                Close();
            }
		}

        private void PutAllSettingToControl()
        {

           


        }

        private void Btn_MouseClick(Object sender, MouseEventArgs e)
        {
            if (sender == m_CloseBtn)
            {
                // The timer is stopped before closing so no further tick runs against a closing
                // form.
                m_checkTimer.Stop();
                Close();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle dest = m_progressRect;
            // The width is scaled by percent; for example, a 200 px rectangle at 50 becomes 100
            // px.
            dest.Width = dest.Width * progress / 100;
            
            // Source and destination are the same rectangle, so the OVER image is revealed from
            // the left over the same pixels.
            g.DrawImage(m_applyBK, dest, dest, GraphicsUnit.Pixel);
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {


            // The first move with the left button held records the anchor; later moves shift the
            // window by the offset from it, skipping every other event. Any move without the
            // button resets the anchor.
            if (e.Button == MouseButtons.Left)
            {
                if (isFirst == true)
                {
                    isFirst = false;
                    firstMouseX = e.X;
                    firstMouseY = e.Y;
                    return;
                }
                if (toBlock == false)
                {
                    this.Location = new Point(this.Location.X + e.X - firstMouseX, this.Location.Y + e.Y - firstMouseY);
                }
                toBlock = !toBlock;

            }
            else
            {
                isFirst = true;
            }
        }
    }
}

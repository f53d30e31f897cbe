/*
 * A borderless, skin-drawn popup lets the user edit an on-screen-display text of up to 128
 * characters and choose whether it flashes. The caller sets osdText and osdFlashText, then shows
 * the form. On Load, the form centres on its parent and copies both values into the controls.
 * Every skinned button sends its clicks to one handler, which tells them apart by sender. Save
 * sets DialogResult to OK and writes the edited text back to osdText. The flash buttons change
 * osdFlashText at once, so that change stays even if the dialog is then cancelled. Dragging with
 * the left button moves the window, since it has no title bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using GARREVEX;


namespace App.Popup
{
    public partial class OSDTextDlg : Form
    {

        /// <summary>
        /// isFirst marks the start of a drag; firstMouseX/firstMouseY keep the grab point in client
        /// coordinates.
        /// </summary>
        private bool isFirst = true;
        /// <summary>
        /// Moves are applied only on every other MouseMove event while dragging.
        /// </summary>
        private bool toBlock = true;
        private int firstMouseX, firstMouseY;
        BitmapBtn m_CloseBtn = new BitmapBtn();
        BitmapEdit m_BtnOSDText = new BitmapEdit();
        BitmapBtn m_BtnFlashOn = new BitmapBtn();
        BitmapBtn m_BtnFlashOff = new BitmapBtn();
        BitmapBtn m_BtnSave = new BitmapBtn();
        BitmapBtn m_BtnCancel = new BitmapBtn();
        /// <summary>
        /// osdText is both input and output; it is written back only on Save.
        /// </summary>
        public string osdText;
        public bool osdFlashText;
        public OSDTextDlg()
        {
            InitializeComponent();

            // The form paints itself with double buffering, because the skin bitmaps cover the
            // whole surface.
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
               System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
                System.Windows.Forms.ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
            LoadSkin();
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.OnLoad);
            this.MouseMove += new MouseEventHandler(Control_MouseMove);
        }

        private void OnLoad(object sender, System.EventArgs e)
        {
            // The public fields are read here rather than in the constructor, so a caller can set
            // them after construction but before showing the form.
            this.CenterToParent();
            PutAllSettingToControl();
            this.m_BtnOSDText.txtEdit.Text = osdText;
        }

        private void LoadSkin()
        {
            XmlDocument SkinSet = Main_Control.g_Setting.xmlSkinSet;
            String strLang = Main_Control.g_Setting.CurrentLangFolder;
            Bitmap background = PublicObj.GetImageFile(@"root/OSD/NORMAL", SkinSet, (strLang + @"Skins\"));
            Bitmap imgOver = PublicObj.GetImageFile(@"root/OSD/OVER", SkinSet, (strLang + @"Skins\"));
            Bitmap imgDown = PublicObj.GetImageFile(@"root/OSD/DOWN", SkinSet, (strLang + @"Skins\"));
            // The window's shape is cut from the background bitmap.
            BitmapRegion.CreateControlRegion(this, background, null);
            // One ButtonInfo serves every control. btnStr is reassigned before each button-style
            // InitBtn call, while the edit and flash controls take their name as an argument.
            ButtonInfo nBtnInfo = new ButtonInfo(background, imgOver, imgDown, null, imgDown, null);
            XmlDocument BtnSet = Main_Control.g_Setting.xmlBtnSet;
            nBtnInfo.xmlNode = BtnSet.SelectSingleNode("root/OSD");
            nBtnInfo.clickCallback = new MouseEventHandler(this.Btn_MouseClick);
            nBtnInfo.parent = this;
            nBtnInfo.btnStr = "BUTTON_CLOSE";
            m_CloseBtn.InitBtn(nBtnInfo, this);

            m_BtnOSDText.InitBtn(nBtnInfo, "OSD_TEXT");
            this.m_BtnOSDText.txtEdit.MaxLength = 128;
            m_BtnFlashOn.InitBtn(nBtnInfo, "FLASH_ON");
            m_BtnFlashOff.InitBtn(nBtnInfo, "FLASH_OFF");

            nBtnInfo.btnStr = "BUTTON_SAVE";
            m_BtnSave.InitBtn(nBtnInfo, this);
            nBtnInfo.btnStr = "BUTTON_CANCEL";
            m_BtnCancel.InitBtn(nBtnInfo, this);
        }
        private void PutAllSettingToControl()
        {
            // Setting both from one flag keeps exactly one flash button selected.
            this.m_BtnFlashOn.IsSelected = this.osdFlashText;
            this.m_BtnFlashOff.IsSelected =  !this.osdFlashText;
        }
        private void Btn_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (sender == m_CloseBtn)
            {
                Close();
                return;
            }
            if (sender == this.m_BtnSave)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.osdText = this.m_BtnOSDText.txtEdit.Text;
                Close();
                return;
            }
            if (sender == this.m_BtnCancel)
            {
                Close();
                return;
            }
            if (sender == this.m_BtnFlashOn)
            {
                this.osdFlashText = true;
                PutAllSettingToControl();
                return;
            }
            if (sender == this.m_BtnFlashOff)
            {
                this.osdFlashText = false;
                PutAllSettingToControl();
                return;
            }
        }
        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (isFirst)
                {
                    isFirst = false;
                    firstMouseX = e.X;
                    firstMouseY = e.Y;
                }
                else
                {
                    if (toBlock == false)
                    {
                        // If the grab point is (10,10) and an applied event reports (15,12), the
                        // window moves by (5,2). The pointer then sits at the grab point again in
                        // client terms.
                        this.Location = new Point(Location.X + e.X - firstMouseX, Location.Y + e.Y - firstMouseY);
                    }
                    // Toggling makes the next event skip the move.
                    toBlock = !toBlock;
                }
            }
            else
                isFirst = true;
        }
    }
}

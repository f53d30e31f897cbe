/*
 * Shows a borderless, skinned dialog with close, save and cancel bitmap buttons, and the user
 * drags it by its body. The constructor builds the form, applies the skin and hooks the load and
 * mouse-move handlers. On load, the dialog centers itself on its parent. Only the save button sets
 * DialogResult to OK before closing.
 */
namespace App.Popup
{
    using GARREVEX;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class SaveDeviceDlg : Form
    {
        /// <summary>
        /// Cursor position, in client coordinates, where the current left-button drag began; it is
        /// set on the first move of each drag.
        /// </summary>
        private int firstMouseX;
        private int firstMouseY;
        private bool isFirst = true;
        private BitmapBtn m_CloseBtn = new BitmapBtn();
        private BitmapBtn m_BtnSave = new BitmapBtn();
        private BitmapBtn m_BtnCancel = new BitmapBtn();
        /// <summary>
        /// Flips on each move after the first, so the window moves on every second mouse-move event
        /// of a drag.
        /// </summary>
        private bool toBlock = true;

        public SaveDeviceDlg()
        {
            this.InitializeComponent();
            base.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            base.UpdateStyles();
            this.LoadSkin();
            base.StartPosition = FormStartPosition.Manual;
            base.ShowInTaskbar = false;
            base.Load += new EventHandler(this.OnLoad);
            base.MouseMove += new MouseEventHandler(this.Control_MouseMove);
        }

        /// <summary>
        /// The close and cancel buttons close the form without setting DialogResult, so a caller
        /// sees OK only after save.
        /// </summary>
        private void Btn_MouseClick(object sender, MouseEventArgs e)
        {
            if (sender == this.m_CloseBtn)
            {
                base.Close();
            }
            else if (sender == this.m_BtnSave)
            {
                base.DialogResult = DialogResult.OK;
                base.Close();
            }
            else if (sender == this.m_BtnCancel)
            {
                base.Close();
            }
        }

        private void Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Keeping the grab point fixed holds the cursor at the same spot on the form, e.g.
                // Location.X 100, grab at e.X 10, move to e.X 15 gives a new X of 105.
                if (this.isFirst)
                {
                    this.isFirst = false;
                    this.firstMouseX = e.X;
                    this.firstMouseY = e.Y;
                }
                else if (this.toBlock)
                {
                    this.toBlock = false;
                }
                else
                {
                    base.Location = new Point((base.Location.X + e.X) - this.firstMouseX, (base.Location.Y + e.Y) - this.firstMouseY);
                    this.toBlock = true;
                }
            }
            else
            {
                // Any move without the left button resets the drag, so the next press records a
                // fresh grab point.
                this.isFirst = true;
            }
        }

        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.ClientSize = new Size(282, 255);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "SaveDeviceDlg";
            base.ResumeLayout(false);
        }

        private void LoadSkin()
        {
            var xmlSkinSet = Main_Control.g_Setting.xmlSkinSet;
            string currentLangFolder = Main_Control.g_Setting.CurrentLangFolder;
            Bitmap normalBitmap = PublicObj.GetImageFile("root/SAVE_DEVICE_DLG/NORMAL", xmlSkinSet, currentLangFolder + @"Skins\");
            Bitmap overBitmap = PublicObj.GetImageFile("root/SAVE_DEVICE_DLG/OVER", xmlSkinSet, currentLangFolder + @"Skins\");
            Bitmap downBitmap = PublicObj.GetImageFile("root/SAVE_DEVICE_DLG/DOWN", xmlSkinSet, currentLangFolder + @"Skins\");
            // Shapes the window to the normal skin bitmap.
            BitmapRegion.CreateControlRegion(this, normalBitmap, null);
            ButtonInfo btnInfo = new ButtonInfo(normalBitmap, overBitmap, downBitmap, null, downBitmap, null);
            var xmlBtnSet = Main_Control.g_Setting.xmlBtnSet;
            btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/SAVE_DEVICE_DLG");
            btnInfo.clickCallback = new MouseEventHandler(this.Btn_MouseClick);
            btnInfo.parent = this;
            this.m_CloseBtn.InitBtn(btnInfo, "BUTTON_CLOSE");
            // The same ButtonInfo is reused, so btnStr is overwritten before each later InitBtn
            // call.
            btnInfo.btnStr = "BUTTON_SAVE";
            this.m_BtnSave.InitBtn(btnInfo, this);
            btnInfo.btnStr = "BUTTON_CANCEL";
            this.m_BtnCancel.InitBtn(btnInfo, this);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // Runs on load, after the constructor set StartPosition to Manual, and places the
            // dialog over its parent.
            base.CenterToParent();
            this.PutAllSettingToControl();
        }

        private void PutAllSettingToControl()
        {
        }
    }
}

/*
 * Shows a skinned dialog with close, save and cancel bitmap buttons and lets the user drag it with
 * the left mouse button. Images, button layout and the window's shape come from the settings XML
 * under the given skin path. Save sets DialogResult.OK before closing, while close and cancel just
 * close.
 */
using GARREVEX;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace App.Popup
{
	public class ProfEnable : Form
	{
		/// <summary>
		/// Stays true until a left-button move records the drag anchor, and resets on any move
		/// without the left button.
		/// </summary>
		private bool isFirst = true;

		/// <summary>
		/// Flips on each drag move, so only every second move shifts the window.
		/// </summary>
		private bool toBlock = true;

		private BitmapBtn m_CloseBtn = new BitmapBtn();

		private BitmapBtn m_BtnSave = new BitmapBtn();

		private BitmapBtn m_BtnCancel = new BitmapBtn();

		private string m_SkinPath;

		private IContainer components;

		private int firstMouseX;

		private int firstMouseY;

		public ProfEnable() : this("PROF_ENABLE_WARDLG")
		{
		}

		// skinPath names the root/ node of xmlSkinSet and xmlBtnSet that skins the dialog.
		public ProfEnable(string skinPath)
		{
			m_SkinPath = skinPath;
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, value: true);
			UpdateStyles();
			LoadSkin();
			// Manual placement leaves positioning to OnLoad's CenterToParent.
			StartPosition = FormStartPosition.Manual;
			base.ShowInTaskbar = false;
			base.Load += OnLoad;
			base.MouseMove += Control_MouseMove;
		}

		private void OnLoad(object sender, EventArgs e)
		{
			CenterToParent();
		}

		private void LoadSkin()
		{
			XmlDocument xmlSkinSet = Main_Control.g_Setting.xmlSkinSet;
			string currentLangFolder = Main_Control.g_Setting.CurrentLangFolder;
			Bitmap src_img = PublicObj.GetImageFile("root/" + m_SkinPath + "/NORMAL", xmlSkinSet, currentLangFolder + "Skins\\");
			Bitmap over_img = PublicObj.GetImageFile("root/" + m_SkinPath + "/OVER", xmlSkinSet, currentLangFolder + "Skins\\");
			Bitmap down_img = PublicObj.GetImageFile("root/" + m_SkinPath + "/DOWN", xmlSkinSet, currentLangFolder + "Skins\\");
			// Cuts the window's shape from the NORMAL bitmap.
			BitmapRegion.CreateControlRegion(this, src_img, null);
			// All three buttons share this ButtonInfo, and btnStr is changed between InitBtn
			// calls, so the order of these steps matters.
			ButtonInfo btnInfo = new ButtonInfo(src_img, over_img, down_img, null, down_img, null);
			XmlDocument xmlBtnSet = Main_Control.g_Setting.xmlBtnSet;
			btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/" + m_SkinPath);
			btnInfo.clickCallback = Btn_MouseClick;
			btnInfo.parent = this;
			m_CloseBtn.InitBtn(btnInfo, "BUTTON_CLOSE");
			btnInfo.btnStr = "BUTTON_SAVE";
			m_BtnSave.InitBtn(btnInfo, this);
			btnInfo.btnStr = "BUTTON_CANCEL";
			m_BtnCancel.InitBtn(btnInfo, this);
		}

		private void Btn_MouseClick(object sender, MouseEventArgs e)
		{
			if (sender == m_CloseBtn)
			{
				Close();
			}
			else if (sender == m_BtnSave)
			{
				base.DialogResult = DialogResult.OK;
				Close();
			}
			else if (sender == m_BtnCancel)
			{
				Close();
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
					if (!toBlock)
					{
						// Mouse coordinates are client-relative: with the anchor at (10,10), a
						// move at (15,12) shifts the window by (5,2), which brings the pointer
						// back over the anchor.
						base.Location = new Point(base.Location.X + e.X - firstMouseX, base.Location.Y + e.Y - firstMouseY);
					}
					toBlock = !toBlock;
				}
			}
			else
			{
				isFirst = true;
			}
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "ProfEnable";
		}
	}
}

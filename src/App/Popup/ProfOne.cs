/*
 * A skinned popup dialog with Save, Cancel and Close buttons. The constructor takes a skin node
 * name and loads NORMAL, OVER and DOWN bitmaps from it, clips the form to the normal image and
 * gives those bitmaps to three bitmap buttons, whose clicks all go to one handler. Dragging with
 * the left button moves the form, and it centers on its parent when it loads.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

namespace App.Popup
{

	public class ProfOne : Form
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Set on the first left-button move event of a drag, and reset by any move event without
		/// the left button.
		/// </summary>
		private bool isFirst = true;
		/// <summary>
		/// Flips on every later drag event, so only every other event moves the form; it is not
		/// reset between drags.
		/// </summary>
		private bool toBlock = true;

		private GARREVEX.BitmapBtn m_CloseBtn = new GARREVEX.BitmapBtn();
		private GARREVEX.BitmapBtn m_BtnSave = new GARREVEX.BitmapBtn();
		private GARREVEX.BitmapBtn m_BtnCancel = new GARREVEX.BitmapBtn();

		private string m_SkinPath;

		public ProfOne() : this("PROF_ONE_WARDLG")
		{
		}

		// skinPath names the root/ node of xmlSkinSet and xmlBtnSet that skins the dialog.
		public ProfOne(string skinPath)
		{
			m_SkinPath = skinPath;
			InitializeComponent();

			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			UpdateStyles();

			LoadSkin();
			// Manual start position stops Windows from placing the form, so the centering in
			// OnLoad decides where it appears.
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;

			Load +=new EventHandler(OnLoad);
			MouseMove +=new MouseEventHandler(Control_MouseMove);
		}


		private int firstMouseX = 0;
		private int firstMouseY = 0;
		/// <summary>
		/// Trace: a drag event at (10,10) records the anchor; (15,12) is skipped; (18,14) moves
		/// Location by (8,4).
		/// </summary>
		private void Control_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left) 
			{
				if(isFirst) 
				{
					isFirst = false;
					firstMouseX = e.X;
					firstMouseY = e.Y;
				} 
				else 
				{
					if(!toBlock) 
					{
						Location = new Point(Location.X+e.X-firstMouseX,Location.Y+e.Y-firstMouseY);
					}

					toBlock = !toBlock;
				}
			} 
			else
			{
				isFirst = true;
			}
 
		} 

		private void OnLoad(object sender, System.EventArgs e)
		{
			CenterToParent();
		}

		private void LoadSkin()
		{
			XmlDocument xmlSkinSet = Main_Control.g_Setting.xmlSkinSet;
			string path = Main_Control.g_Setting.CurrentLangFolder;
			Bitmap normalImage = GARREVEX.PublicObj.GetImageFile("root/" + m_SkinPath + "/NORMAL", xmlSkinSet, path + "Skins\\");
			Bitmap overImage = GARREVEX.PublicObj.GetImageFile("root/" + m_SkinPath + "/OVER", xmlSkinSet, path + "Skins\\");
			Bitmap downImage = GARREVEX.PublicObj.GetImageFile("root/" + m_SkinPath + "/DOWN", xmlSkinSet, path + "Skins\\");

			//region clip
			GARREVEX.BitmapRegion.CreateControlRegion(this, normalImage, null);

			GARREVEX.ButtonInfo btnInfo = new GARREVEX.ButtonInfo(normalImage, overImage, downImage, null, downImage, null);

			XmlDocument xmlBtnSet = Main_Control.g_Setting.xmlBtnSet;
			btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/"+m_SkinPath);

            btnInfo.clickCallback = Btn_MouseClick;
			btnInfo.parent = this;

			m_CloseBtn.InitBtn(btnInfo,"BUTTON_CLOSE");
	
			// The same btnInfo is reused for each button, so btnStr must be set before each
			// InitBtn call.
			btnInfo.btnStr = "BUTTON_SAVE";
			m_BtnSave.InitBtn(btnInfo,this);

			btnInfo.btnStr = "BUTTON_CANCEL";
			m_BtnCancel.InitBtn(btnInfo,this);
		}

		
		private void Btn_MouseClick(object sender, MouseEventArgs e)
		{
			// Close and Cancel leave DialogResult unchanged, so only Save reports OK to the
			// caller.
			if(sender == m_CloseBtn)
			{
				Close();
			}
			else if(sender == m_BtnSave)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
			else if(sender == m_BtnCancel)
			{
				Close();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
					components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Text = "ProfOne";
		}
	}
}

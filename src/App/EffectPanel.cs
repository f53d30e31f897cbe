/*
 * Edits lighting effects of two kinds, breathing and cycle, each saved as named files that a
 * FileManage from the global settings keeps track of. The constructor builds the skinned controls,
 * picks a tab and file name, and loads that file into m_effData through m_effDoc. ColorControl
 * holds the list of color points, and its CurSel picks which point the sliders, RGB boxes and hex
 * box edit. Edits change m_effData in place and call RefreshData with MSG_REFRESH_EFFECT.
 * PutAllSetting handles that message by writing the values back into the controls and saving the
 * file. Renaming, adding, deleting, copying and importing go through m_fileManage, then RefreshDoc
 * reloads the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using System.Xml;
using GARREVEX;
using App.Struct;
using App.Popup;

namespace App 
{
	/// <summary>
	/// Everything editable sits on m_pnlEffBreathing; both tabs share that one panel and only swap
	/// its background image.
	/// </summary>
	public class EffectPanel : Panel
	{	public EffectPanel ()
		{		
			InitializeComponent () ;	
			LoadSkin();
			// SetMenu places the drop-down from m_BtnName's bounds, so it must run after LoadSkin,
			// where InitBtn lays out that button.
			SetMenu();
			
			// All three sliders share OnSliderMove, which tells them apart by sender.
			m_SdRed.callbackMove = new PngHSliderBar.CallbackMove(OnSliderMove);
			m_SdGreen.callbackMove = new PngHSliderBar.CallbackMove(OnSliderMove);
			m_SdBlue.callbackMove = new PngHSliderBar.CallbackMove(OnSliderMove);

			// Each time the panel paints, OnPaintColor fills m_colorRect with the selected point's
			// color.
			m_pnlEffBreathing.callbackPaint = new CustomPanel.CustomPaint(OnPaintColor);

			// Delays are in milliseconds; ShowAlways shows tips even when the form is not active.
			toolTip1.AutoPopDelay = 5000;
			toolTip1.InitialDelay = 100;
			toolTip1.ReshowDelay = 100;
			toolTip1.ShowAlways = true;
			// The extension menu's rectangle sits directly below m_BtnExt, with the same width and
			// height.
			Rectangle rect = new Rectangle(m_BtnExt.Left, m_BtnExt.Height + m_BtnExt.Top, m_BtnExt.Width, m_BtnExt.Height);
			// The menu must exist before SwitchTab and RefreshBtnStatus run, because RefreshDoc
			// calls RefreshBtnStatus and that sets m_extensionMenu.IsDisabled.
			m_extensionMenu = new ExtensionMenu();
			m_extensionMenu.InitMenu(m_pnlEffBreathing, rect);
			m_extensionMenu.Click += new EventHandler(MenuExtension_Click);

			ModeData currentModeData = Main_Control.g_Setting.currentModeData;
			LightingData oLightData = currentModeData.lightData;
			// When the current mode's lighting data records a pending add, edit or delete, the tab
			// stored in m_BtnTabIndex reopens; otherwise the panel starts on the first tab.
			if ( oLightData.changeUpdate.Add ||
				oLightData.changeUpdate.Edit ||
				oLightData.changeUpdate.Delete)
			{
				// m_SwitchName is set before SwitchTab, so the tab opens on the remembered name.
				m_SwitchName[m_BtnTab[oLightData.changeUpdate.m_BtnTabIndex]] = oLightData.effItem.name;
				SwitchTab(m_BtnTab[oLightData.changeUpdate.m_BtnTabIndex]);
			}
			else
			{
				// m_BtnTab[0] is m_btnBreathing, as ordered in LoadSkin.
				SwitchTab(m_BtnTab[0]);
			}

			RefreshBtnStatus();
			Main_Control.ClickAutoEvent += ClickAutoEvent;
		}// EffectPanel
	
		/// <summary>
		/// Closes the name drop-down and commits any open rename before asking for an effect
		/// refresh.
		/// </summary>
		void ClickAutoEvent(Object sender, EventArgs e)
		{
			if (ddmMenuSelect.Visible)
				ddmMenuSelect.Visible = false;

			EndEdit();
			Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT));
		}

		#region UI Init
		// LoadSkin
		void LoadSkin()
		{
			DoubleBuffered = true;

			// Every image path is resolved under the current language folder's Skins subfolder,
			// using nodes from the skin XML.
			XmlDocument xmlskin = Main_Control.g_Setting.xmlSkinSet;
			string strLang = Main_Control.g_Setting.CurrentLangFolder;
			Bitmap bmpNormal = PublicObj.GetImageFile("root/EFFECT/NORMAL", xmlskin, strLang + "Skins\\"); 
			Bitmap bmpOver = PublicObj.GetImageFile("root/EFFECT/OVER", xmlskin, strLang + "Skins\\"); 
			Bitmap bmpDown = PublicObj.GetImageFile("root/EFFECT/DOWN", xmlskin, strLang + "Skins\\");

			// Shapes this panel's region from the normal bitmap.
			BitmapRegion.CreateControlRegion(this, bmpNormal);

			// One ButtonInfo is reused for every control below. The images, XML node, parent and
			// btnStr assigned before each InitBtn or init call decide what that control gets, so
			// the order of assignments matters.
			ButtonInfo btnInfo = new ButtonInfo(
					bmpNormal,
					bmpOver,
					bmpDown,
					null,				
					bmpDown,
					null);			

			XmlDocument xmlbtn = Main_Control.g_Setting.xmlBtnSet;
			
			btnInfo.xmlNode = xmlbtn.SelectSingleNode("root/EFFECT");
			btnInfo.clickCallback = new MouseEventHandler(Btn_MouseClick);
			btnInfo.parent = this;
			m_btnBreathing.InitBtn(btnInfo, "BTN_BREATHING");

			m_btnCycle.InitBtn(btnInfo, "BTN_CYCLE");			

			// m_bmpBreathing is kept so SwitchTab can restore the panel background when leaving
			// the cycle tab.
			m_bmpBreathing = bmpNormal = PublicObj.GetImageFile("root/EFFECT_BREATHING/NORMAL", xmlskin, strLang + "Skins\\"); 
			bmpOver = PublicObj.GetImageFile("root/EFFECT_BREATHING/OVER", xmlskin, strLang + "Skins\\"); 
			bmpDown = PublicObj.GetImageFile("root/EFFECT_BREATHING/DOWN", xmlskin, strLang + "Skins\\");
			Bitmap bmpDisable = PublicObj.GetImageFile("root/EFFECT_BREATHING/DISABLE", xmlskin, strLang + "Skins\\");

			// The editing panel's region follows the shape of the breathing background.
			BitmapRegion.CreateControlRegion(m_pnlEffBreathing, bmpNormal);

			btnInfo.SetBmp(	bmpNormal, bmpDown, bmpOver, bmpDisable, bmpDown, null);
			btnInfo.xmlNode = xmlbtn.SelectSingleNode("root/EFFECT_BREATHING");
			btnInfo.parent = m_pnlEffBreathing;
			
			m_BtnSelName.InitBtn(btnInfo, "BTN_NAME_SEL");
			m_BtnName.InitBtn(btnInfo, "BTN_NAME");
			// The edit box overlays m_BtnName during a rename. It stays hidden until EditName
			// shows it and EndEdit hides it.
			m_BtnSelNameEdit.InitBtn(btnInfo, "BTN_NAME");
			m_BtnSelNameEdit.Visible = false;
			m_BtnSelNameEdit.IsSelected = true;
			m_BtnSelNameEdit.IsFileName = true;
			// Pressing Enter in the rename box commits the rename through EndEdit.
			m_BtnSelNameEdit.txtEdit.KeyPress += new KeyPressEventHandler(keyPressEventHandler);
			m_btnAdd.InitBtn(btnInfo, "BTN_ADD");
			m_BtnDel.InitBtn(btnInfo, "BTN_DEL");
			m_BtnExt.InitBtn(btnInfo, "BTN_EXT");

			m_btnNotes.InitBtn(btnInfo, "BTN_NOTES");
			m_btnNotes.txtEdit.MaxLength = 128;
			m_btnDuration.InitBtn(btnInfo, "BTN_DURATION");

			m_btnLeft.InitBtn(btnInfo, "BTN_LEFT");
			m_btnRight.InitBtn(btnInfo, "BTN_RIGHT");
			
			m_btnColorTool.InitBtn(btnInfo, "COLOR_TOOL");			
			m_btnColorTool.UsedCursor = Cursors.Cross;

			// COLOR_SEL gives the swatch rectangle that OnPaintColor fills and RefreshColor
			// invalidates.
			XmlNode ndPos = btnInfo.xmlNode.SelectSingleNode("COLOR_SEL");
			m_colorRect = 	BitmapBtn.StringToPos(ndPos.InnerText);
					
			m_btnR.InitBtn(btnInfo, "BTN_R");
			m_btnG.InitBtn(btnInfo, "BTN_G");
			m_btnB.InitBtn(btnInfo, "BTN_B");
			// The channel boxes and the duration box accept only number keys, and each channel box
			// is limited to three characters.
			m_btnR.txtEdit.KeyPress += new KeyPressEventHandler(EditRestrict.NumberKeyPress);
			m_btnG.txtEdit.KeyPress += new KeyPressEventHandler(EditRestrict.NumberKeyPress);
			m_btnB.txtEdit.KeyPress += new KeyPressEventHandler(EditRestrict.NumberKeyPress);
			m_btnDuration.txtEdit.KeyPress += new KeyPressEventHandler(EditRestrict.NumberKeyPress);
			m_btnR.txtEdit.MaxLength = 3;
			m_btnG.txtEdit.MaxLength = 3;
			m_btnB.txtEdit.MaxLength = 3;

			m_btnHex.InitBtn(btnInfo, "BTN_HEX");
			// Hex digits only, six characters, read as RRGGBB by OnEditTextChanged.
			m_btnHex.txtEdit.KeyPress += new KeyPressEventHandler(EditRestrict.NumberHexKeyPress);
			m_btnHex.txtEdit.MaxLength = 6;

			// The clamp handlers are attached before the OnEditTextChanged handlers. Typing "300"
			// makes OnRestrictTextChanged set "255", so OnEditTextChanged only ever sees values
			// that Convert.ToByte accepts. The duration box is clamped the same way, so its value
			// ends up between 0 and 255.
			m_btnR.txtEdit.TextChanged			+= new EventHandler(OnRestrictTextChanged);
			m_btnG.txtEdit.TextChanged			+= new EventHandler(OnRestrictTextChanged);
			m_btnB.txtEdit.TextChanged			+= new EventHandler(OnRestrictTextChanged);
			m_btnDuration.txtEdit.TextChanged	+= new EventHandler(OnRestrictTextChanged);
			m_btnNotes.txtEdit.TextChanged		+= new EventHandler(OnEditTextChanged);
			m_btnR.txtEdit.TextChanged			+= new EventHandler(OnEditTextChanged);
			m_btnG.txtEdit.TextChanged			+= new EventHandler(OnEditTextChanged);
			m_btnB.txtEdit.TextChanged			+= new EventHandler(OnEditTextChanged);
			m_btnHex.txtEdit.TextChanged		+= new EventHandler(OnEditTextChanged);
			m_btnDuration.txtEdit.TextChanged	+= new EventHandler(OnEditTextChanged);

			m_btnCtlAdd.InitBtn(btnInfo, "BTN_CONTROL_ADD");
			m_btnCtlSub.InitBtn(btnInfo, "BTN_CONTROL_SUB");

			ndPos = btnInfo.xmlNode.SelectSingleNode("COLOR_CONTROLLER");
			m_controlRect = 	BitmapBtn.StringToPos(ndPos.InnerText);

			m_ColorControl = new ColorControl(m_pnlEffBreathing, m_controlRect);
			// Selecting a point triggers an effect refresh; changing the points saves the file.
			m_ColorControl.callbackSel = new ColorControl.CallbackSel(OnSelControlColor);
			m_ColorControl.callbackChange = new ColorControl.CallbackChange(OnSaveEffData);
			// Under Mono, SwitchTab in the constructor paints the panel before any file is loaded.
			m_ColorControl.InitControlData(m_effData);

			string sBtnInfo;
			int i;
			// m_BtnColor has CommDefine.COLOR_DEFAULT_NUM entries, and the XML keys count from 1:
			// index 0 uses "BTN_COLOR_1".
			for (i = 0; i < m_BtnColor.Length; i++)
			{
				m_BtnColor[i] = new BitmapBtn();
				sBtnInfo = String.Format("BTN_COLOR_{0}", (i + 1).ToString());
				m_BtnColor[i].InitBtn(btnInfo, sBtnInfo);	
			}
			
			// btnStr selects each slider's node before init reads btnInfo.
			btnInfo.btnStr = "SLIDER_RED";
			m_SdRed.init(btnInfo, false);
			
			btnInfo.btnStr = "SLIDER_GREEN";
			m_SdGreen.init(btnInfo, false);
			
			btnInfo.btnStr = "SLIDER_BLUE";
			m_SdBlue.init(btnInfo, false);

			// The slider head uses the same bitmap for every state.
			bmpNormal = PublicObj.GetImageFile("root/SLIDER_HEAD/NORMAL", xmlskin, strLang + "Skins\\"); 
			btnInfo.SetBmp(bmpNormal, bmpNormal, bmpNormal, bmpNormal, bmpNormal, null);
				
			btnInfo.xmlNode = xmlbtn.SelectSingleNode("root/SLIDER_HEAD");
			// Each slider's ControlBar is the draggable head. It is initialised under SLIDER_HEAD
			// with its own slider as parent.
			BitmapBtn btn = m_SdRed.ControlBar;
			btnInfo.parent = m_SdRed;
			btn.InitBtn(btnInfo, "BTN");

			btn = m_SdGreen.ControlBar;
			btnInfo.parent = m_SdGreen;
			btn.InitBtn(btnInfo, "BTN");

			btn = m_SdBlue.ControlBar;
			btnInfo.parent = m_SdBlue;
			btn.InitBtn(btnInfo, "BTN");

			// Slider ranges match one byte per channel. OnSliderMove converts with Convert.ToByte,
			// which would throw outside 0–255.
			m_SdRed.MinSliderValue = 0;
			m_SdRed.MaxSliderValue = 255;

			m_SdGreen.MinSliderValue = 0;
			m_SdGreen.MaxSliderValue = 255;

			m_SdBlue.MinSliderValue = 0;
			m_SdBlue.MaxSliderValue = 255;
						
			m_pnlEffBreathing.Left = 316;
			Controls.Add(m_pnlEffBreathing);

			m_bmpCycle = PublicObj.GetImageFile("root/EFFECT_CYCLE/NORMAL", xmlskin, strLang + "Skins\\");		

			// This order is what changeUpdate.m_BtnTabIndex indexes: 0 is breathing, 1 is cycle.
			m_BtnTab = new BitmapBtn[] {m_btnBreathing, m_btnCycle};
			
			// Both tabs map to the same panel; SwitchTab's skip keeps that shared panel visible.
			m_Switch.Add(m_btnBreathing, m_pnlEffBreathing);
			m_Switch.Add(m_btnCycle, m_pnlEffBreathing);
			
						
			String strValue;
			int iValue;

			// Each tab remembers the first file of its list. With an empty list no entry is added,
			// and SwitchTab then loads nothing for that tab. m_fileManage is left on the cycle
			// manager until SwitchTab sets it.
			m_fileManage = Main_Control.g_Setting.m_BreathingManage;
			iValue = m_fileManage.fileList.Count;
			if (iValue != 0)
			{
				strValue = (String)m_fileManage.fileList[0];
				m_SwitchName.Add(m_btnBreathing, strValue);
			}		

			m_fileManage = Main_Control.g_Setting.m_CycleManage;
			iValue = m_fileManage.fileList.Count;
			if (iValue != 0)
			{
				strValue = (String)m_fileManage.fileList[0];
				m_SwitchName.Add(m_btnCycle, strValue);
			}
		}
		
		void SetMenu()
		{
			Font font = new Font(this.Font.Name, 9, FontStyle.Regular);
			// The menu opens below m_BtnName and spans the name and selector buttons, less 4
			// pixels, with a height of 100.
			ddmMenuSelect = new DropDownMenu(
					new Rectangle(m_BtnName.Left + 2, m_BtnName.Top + m_BtnName.Height + 2, m_BtnName.Width + m_BtnSelName.Width - 4, 100),
					Color.FromArgb(42, 42, 42), Color.FromArgb(255, 0, 0), font, 19, 10);			
			ddmMenuSelect.Click += new EventHandler(MenuSelect_Click);	
		}
		#endregion
		void keyPressEventHandler (object sender, KeyPressEventArgs e)
		{
			// Only Enter ('\r') in the rename box ends editing; other keys are ignored here.
			if (m_BtnSelNameEdit.txtEdit == sender)
			{
				if (e.KeyChar == '\r')
					EndEdit();
			}
		}

		/// <summary>
		/// Acts only while the rename box is visible, so extra calls do nothing. An empty name or
		/// an unchanged name only closes the box.
		/// </summary>
		void EndEdit()
		{
			if (m_BtnSelNameEdit.Visible)
			{
				m_BtnSelNameEdit.Visible = false;
				m_BtnName.Visible = true;
				if (m_BtnSelNameEdit.txtEdit.Text.Length > 0 &&
					m_BtnSelNameEdit.txtEdit.Text != m_BtnName.Text)
				{
					// The name RenameFile returns, not the typed text, is shown, stored and used
					// to rebuild the path in RefreshDoc.
					String strNew = m_fileManage.RenameFile(m_BtnName.Text, m_BtnSelNameEdit.txtEdit.Text);
					m_BtnName.Text = strNew;
					m_BtnSelNameEdit.txtEdit.Text = strNew;
					m_effData.name = m_BtnName.Text;
					RefreshDoc();
					OnSaveEffData();
					
					// The new name replaces the selected tab's remembered name, but only if that
					// tab already has an entry.
					for (int i = 0, iMax = m_BtnTab.Length; i < iMax; i++)
					{
						if (m_BtnTab[i].IsSelected)
						{
							BitmapBtn btn = m_BtnTab[i];
							if (m_SwitchName.ContainsKey(btn))
							{
								m_SwitchName[btn] = m_BtnName.Text;
							}
						}
					}

					ModeData currentModeData = Main_Control.g_Setting.currentModeData;
					currentModeData.VerifyEffect();
				}
			}
		}

		/// <summary>
		/// Loads the picked file, then calls PutAllSetting directly with the menu as sender, so
		/// every control is rewritten.
		/// </summary>
		void MenuSelect_Click(Object sender, EventArgs e)
		{
			ddmMenuSelect.Visible = false;

			String strName = ddmMenuSelect.SelectedItemCaption;
			m_BtnName.Text = strName;
			RefreshDoc();
			RefreshBtnStatus();

			PutAllSetting(sender, new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
		}
		

		// Control's ColorChange CallBack
		void OnSelControlColor(int iSel, ColorControl control)
		{
			Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, control));
		}

		//save data eff
		public void OnSaveEffData()
		{
			m_effDoc.SetData(m_effData);
			m_effDoc.Save();
		}

		// Event Function
		public void PutAllSetting(Object sender, EventArgs e)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<object, EventArgs>(PutAllSetting), sender, e);
				return;
			}
			
			if (e is SettingEvent)
			{	
				// Drawing is suspended for the whole update and resumed afterwards; other message
				// kinds only suspend and resume.
				DrawingControl.SuspendDrawing(this);
				ModeData dtCurrent = Main_Control.g_Setting.currentModeData;
				
				SettingEvent se = e as SettingEvent;
				if (se.Msg == SettingEvent.MSG_LIST.MSG_INIT || se.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT)
				{
					// Keeps the selected tab's remembered name in step with the name shown.
					for (int i = 0, iMax = m_BtnTab.Length; i < iMax; i++)
					{
						if (m_BtnTab[i].IsSelected)
						{
							BitmapBtn btn = m_BtnTab[i];
							if (m_SwitchName.ContainsKey(btn))
							{
								m_SwitchName[btn] = m_BtnName.Text;
							}
						}
					}

					// The sliders and their tooltips show the channels of the point at CurSel.
					EffectData.ControlData oControlData = m_effData.controlList[m_ColorControl.CurSel];
					m_btnNotes.txtEdit.Text = m_effData.notes;
					m_SdRed.Value = oControlData.r;
					toolTip1.SetToolTip(m_SdRed, oControlData.r.ToString());
					toolTip1.SetToolTip(m_SdRed.ControlBar, oControlData.r.ToString());

					m_SdGreen.Value = oControlData.g;
					toolTip1.SetToolTip(m_SdGreen, oControlData.g.ToString());
					toolTip1.SetToolTip(m_SdGreen.ControlBar, oControlData.g.ToString());

					m_SdBlue.Value = oControlData.b;
					toolTip1.SetToolTip(m_SdBlue, oControlData.b.ToString());
					toolTip1.SetToolTip(m_SdBlue.ControlBar, oControlData.b.ToString());

					m_btnDuration.txtEdit.Text = Convert.ToString(m_effData.duration);
					m_btnLeft.IsSelected       = m_effData.direction == EffectData.EffectDirection.EffectLeft;
					m_btnRight.IsSelected      = m_effData.direction == EffectData.EffectDirection.EffectRight;

					// A TextBox sender is skipped by RefreshColor, so the box being typed in is
					// not rewritten mid-edit. Any other sender gives null, and all four boxes are
					// rewritten.
					RefreshColor(se.Sender as TextBox);
					// Every handled refresh saves the file.
					OnSaveEffData();
					
					RefreshBtnStatus();
				}
						
				DrawingControl.ResumeDrawing(this);
				// The direction buttons also ask for a lighting refresh once drawing resumes.
				if (se.Sender == m_btnLeft || 
					se.Sender == m_btnRight)
				{
					Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING));
				}
			}
		}	// PutAllSetting


		/// <summary>
		/// Sends every point, with the total count, to ColorControl. It then writes the selected
		/// point into the RGB and hex boxes, except the one passed in.
		/// </summary>
		void RefreshColor(Control control)
		{
			EffectData.ControlData oControlData = m_effData.controlList[m_ColorControl.CurSel];

			int iMax = m_effData.controlList.Count;
			for (int i = 0; i < iMax; i++)
			{
				oControlData = m_effData.controlList[i];
				m_ColorControl.SetControlData(i, oControlData, iMax);
			}

			EffectData.ControlData color = m_effData.controlList[m_ColorControl.CurSel];
			if (control != m_btnR.txtEdit) m_btnR.txtEdit.Text = color.r.ToString();
			if (control != m_btnG.txtEdit) m_btnG.txtEdit.Text = color.g.ToString();
			if (control != m_btnB.txtEdit) m_btnB.txtEdit.Text = color.b.ToString();
			if (control != m_btnHex.txtEdit)
			{
				// For example, r=255, g=128, b=0 gives "FF8000".
				String hexValue = String.Format("{0:X2}{1:X2}{2:X2}", color.r, color.g, color.b);
				m_btnHex.txtEdit.Text = hexValue;
			}
			m_pnlEffBreathing.Invalidate(m_colorRect);
			// Mono's Refresh repaints only direct children, so the strip and its points are
			// invalidated here.
			m_ColorControl.Invalidate(true);
		}

		/// <summary>
		/// Empty text is allowed so the user can clear the box. Values over 255 become "255" and
		/// values below 0 become "0". Both raise TextChanged again with the clamped text.
		/// </summary>
		void OnRestrictTextChanged(Object sender, EventArgs e)
		{
			TextBox txt = (TextBox)sender;
			String str = txt.Text;
			if (str.Length <= 0) return;

			int num = Convert.ToInt32(str);

			if (num < 0)
			{
				txt.Text = "0";
			}
			else if (num > 255)
			{
				txt.Text = "255";
			}
		}
		
		/// <summary>
		/// Dispatches on sender. Notes are saved without a refresh; duration is saved and then a
		/// refresh is sent.
		/// </summary>
		void OnEditTextChanged(Object sender, EventArgs e)
		{
			if (m_btnNotes.txtEdit == sender)
			{
				m_effData.notes = m_btnNotes.txtEdit.Text;
				OnSaveEffData();
			}
			else if (m_btnDuration.txtEdit == sender)
			{
				if (m_btnDuration.txtEdit.Text != String.Empty)
				{
					m_effData.duration = Convert.ToInt32(m_btnDuration.txtEdit.Text);
					OnSaveEffData();
					Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
				}
			}
			// Red
			else if (m_btnR.txtEdit == sender)
			{
				if (m_btnR.txtEdit.Text != String.Empty)
				{
					Byte value = Convert.ToByte(m_btnR.txtEdit.Text);
					EffectData.ControlData control = m_effData.controlList[m_ColorControl.CurSel];
					// RefreshColor writes this box, which raises TextChanged again. The
					// equal-value return stops that from looping back into another refresh.
					if (value == control.r) return;

					control.r = value;
					Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
				}
			}
			// Green
			else if (m_btnG.txtEdit == sender)
			{
				if (m_btnG.txtEdit.Text != String.Empty)
				{
					Byte value = Convert.ToByte(m_btnG.txtEdit.Text);
					EffectData.ControlData control = m_effData.controlList[m_ColorControl.CurSel];
					if (value == control.g) return;
					
					control.g = value;
					Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
				}
			}
			// Blue
			else if (m_btnB.txtEdit == sender)
			{
				if (m_btnB.txtEdit.Text != String.Empty)
				{
					Byte value = Convert.ToByte(m_btnB.txtEdit.Text);
					EffectData.ControlData control = m_effData.controlList[m_ColorControl.CurSel];
					if (value == control.b) return;
					
					control.b = value;
					Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
				}
			}
			else if (m_btnHex.txtEdit == sender)
			{
				if (m_btnHex.txtEdit.Text != String.Empty)
				{
					Int32 value;
					if (m_btnHex.txtEdit.Text.Length <= 0) value = 0;
					else value = Convert.ToInt32(m_btnHex.txtEdit.Text, 16);
					Color color = System.Drawing.Color.FromArgb(value);
					EffectData.ControlData control = m_effData.controlList[m_ColorControl.CurSel];
					if (control.r == color.R && 
						control.g == color.G &&
						control.b == color.B) return;
					
					control.r = color.R;
					control.g = color.G;
					control.b = color.B;
					Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
				}
			}
		}
		
		/// <summary>
		/// Writes the moved channel into the selected point. The sliders' 0–255 range keeps
		/// Convert.ToByte in bounds.
		/// </summary>
		void OnSliderMove(Object sender, int iValue)
		{
			EffectData.ControlData control = m_effData.controlList[m_ColorControl.CurSel];
			if (sender == m_SdRed)
			{
				control.r = Convert.ToByte(iValue);
			}
			else if (sender == m_SdGreen)
			{
				control.g = Convert.ToByte(iValue);
			}
			else if (sender == m_SdBlue)
			{
				control.b = Convert.ToByte(iValue);
			}
			
			Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
		}

		/// <summary>
		/// The path is FilePath + shown name + FileExtension. m_effData is replaced by the loaded
		/// object, tagged with the document's kind, and handed to ColorControl.
		/// </summary>
		public void RefreshDoc()
		{
			m_effDoc.FullFilePathName = m_fileManage.FilePath + m_BtnName.Text + m_fileManage.FileExtension;
			m_effData = m_effDoc.LoadData();
			m_effData.effMode = m_effDoc.kind;
			m_ColorControl.InitControlData(m_effData);
			RefreshBtnStatus();
		}

		public void RefreshBtnStatus()
		{	

			// The selector and delete button are disabled when there are no files. They are also
			// disabled when the only file is the one shown, since nothing else can be picked: one
			// file with a name disables them, two files enable them.
			if((m_BtnName.Text!=""&&m_fileManage.fileList.Count==1)||m_fileManage.fileList.Count<=0)
			{
				m_BtnSelName.IsDisabled = true;
				m_BtnDel.IsDisabled = true;
			}
			else
			{
				m_BtnSelName.IsDisabled = false;
						
				if(m_BtnName.Text=="")m_BtnDel.IsDisabled = true;
				else m_BtnDel.IsDisabled = false;
			}
			
			// An empty name disables every editor. m_BtnDel is set again here, so its final state
			// depends only on whether a name is shown.
			bool bIsEmpty = m_BtnName.Text == "";
			m_BtnName.IsDisabled = bIsEmpty;			
			m_ColorControl.Enabled = !bIsEmpty;
			m_BtnDel.IsDisabled = bIsEmpty;
			m_extensionMenu.IsDisabled = bIsEmpty;
			m_btnNotes.IsDisabled = bIsEmpty;
			m_btnDuration.IsDisabled = bIsEmpty;
			m_btnR.IsDisabled = bIsEmpty;
			m_btnG.IsDisabled = bIsEmpty;
			m_btnB.IsDisabled = bIsEmpty;
			m_btnHex.IsDisabled = bIsEmpty;
			m_btnLeft.IsDisabled = bIsEmpty;
			m_btnRight.IsDisabled = bIsEmpty;
			m_btnColorTool.IsDisabled = bIsEmpty;			
			
			foreach (BitmapBtn btn in m_BtnColor)
				btn.IsDisabled = bIsEmpty;
			m_btnCtlAdd.IsDisabled = bIsEmpty;
			m_btnCtlSub.IsDisabled = bIsEmpty;

			m_SdRed.IsDisabled = bIsEmpty; 
			m_SdGreen.IsDisabled = bIsEmpty; 
			m_SdBlue.IsDisabled = bIsEmpty; 
		}

		// Extension Menu Event
		void MenuExtension_Click(Object sender, EventArgs e)
		{
			m_extensionMenu.Visible = false;
			if (m_extensionMenu.SelectedItemObj is ListItem)
			{
				ListItem obj = m_extensionMenu.SelectedItemObj as ListItem;				
				ExtensionMenu.MenuIndex value = (ExtensionMenu.MenuIndex)obj.value;

				if (value == ExtensionMenu.MenuIndex.CopyMenu)	
				{
					if (m_extensionMenu.Parent == m_BtnExt)
					{
						// Copy returns the new file's name. That copy is loaded and given a fresh
						// create ID.
						String strNewName = m_fileManage.Copy(m_BtnName.Text);
						m_BtnName.Text = strNewName;
						RefreshDoc();
						m_effDoc.SetCreateID();
					}
					
					Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
				}
				else if (value == ExtensionMenu.MenuIndex.ImportMenu)	
				{
					if (m_extensionMenu.Parent == m_BtnExt)
					{
						// An empty return leaves the current name loaded.
						String strNewName = m_fileManage.ImportFile();
						if (strNewName != "")
						{
							m_BtnName.Text = strNewName;
							RefreshDoc();
							m_effDoc.SetCreateID();
						}

						// The wait flag is set whether or not a file was imported, and it blocks
						// the color picker until OnTimedEvent clears it. The Interval assignment
						// makes that one second.
						m_bWaitImport = true;
						m_importTimer = new System.Timers.Timer(10000);
						m_importTimer.Elapsed += OnTimedEvent;
						m_importTimer.Interval = 1000;
						m_importTimer.Enabled = true;
					}

					Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
				}
				else if (value == ExtensionMenu.MenuIndex.ExportMenu)	
				{
					if (m_extensionMenu.Parent == m_BtnExt)
					{
						m_fileManage.ExportFile(m_BtnName.Text);						
					}
				}
			}
			m_extensionMenu.Parent = null;
		}
		/// <summary>
		/// Clears the import wait and stops the timer, so it fires once per import.
		/// </summary>
		private void OnTimedEvent(Object source, ElapsedEventArgs e)
		{
			m_bWaitImport = false;
				m_importTimer.Enabled = false;
		}
		

		/// <summary>
		/// Branches fall through to one effect refresh at the end. The name selector and the
		/// extension button return early without refreshing.
		/// </summary>
		void Btn_MouseClick(Object sender, MouseEventArgs e )
		{
			// 進行頁切換
			if ( m_BtnTab.Contains(sender) )	
			{
				SwitchTab(sender as BitmapBtn);			
			}
			else if (m_BtnSelName == sender)
			{				
				Boolean bVisible = ddmMenuSelect.Visible;
				bVisible = !bVisible;
				if (bVisible)
				{
					Point pt = new Point(m_BtnName.Left + 2, m_BtnName.Top + m_BtnName.Height);				
					ShowFileNameMenu(pt, m_fileManage);
					return;
				}
				else
				{
					ddmMenuSelect.Visible = false;	
					return;
				}
			}
			else if (m_BtnName == sender)
			{
				EditName(m_BtnName, m_BtnSelNameEdit );
			}
			else if (m_btnAdd == sender)
			{
				// AddFiles returns the created name. It is loaded and opened straight into rename.
				String strCreate = m_fileManage.AddFiles();
				m_BtnName.Text = strCreate;
				RefreshDoc();
				EditName(m_BtnName, m_BtnSelNameEdit );
				RefreshBtnStatus();
			}
			else if (m_BtnDel == sender)
			{
				String strCurrent = m_BtnName.Text;

				if (strCurrent != "")
				{
					WarnPopDlg oWarnPopDlg = new WarnPopDlg("DELETE_WARN_DLG");
					if (oWarnPopDlg.ShowDialog(this) == DialogResult.OK)
					{
						// The returned index picks the name to show next through GetNameByIndex;
						// -1 leaves the name empty.
						int index = m_fileManage.DelFile(strCurrent);
						
						if (index != -1)
						{
							m_BtnName.Text = m_fileManage.GetNameByIndex(index);
						}else{
							m_BtnName.Text = "";
						}
						ModeData dtCurrent = Main_Control.g_Setting.currentModeData;
						dtCurrent.VerifyEffect();

						RefreshBtnStatus();
						RefreshDoc();
					}
				}
			}
			else if (m_BtnExt == sender)
			{		
				m_extensionMenu.Visible = !m_extensionMenu.Visible;
				if (m_extensionMenu.Visible)
				{
					m_extensionMenu.Parent = sender as Control;
				}else{
					m_extensionMenu.Parent = null;
				}
				return;
			}
			// Apply Color			
			else if (m_BtnColor.Contains(sender))
			{
				SetColorFromBtn(sender as BitmapBtn);
			}
			else if (m_btnColorTool == sender)
			{
				if (m_bWaitImport == false)
				{
					// Copies the screen pixel under the cursor into the selected point.
					Color pixel = DrawingControl.GetPixelColor(Cursor.Position);
					EffectData.ControlData color = m_effData.controlList[m_ColorControl.CurSel];
					color.r = pixel.R;
					color.g = pixel.G;
					color.b = pixel.B;
				}
			}
			else if (m_btnLeft == sender)
			{
				m_effData.direction = EffectData.EffectDirection.EffectLeft;
			}
			else if (m_btnRight == sender)
			{
				m_effData.direction = EffectData.EffectDirection.EffectRight;
			}
			else if (m_btnCtlAdd == sender)
			{
				m_ColorControl.Add();
			}
			else if (m_btnCtlSub == sender)
			{
				m_ColorControl.Del();
			}	

			Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT, sender));
		}

		/// <summary>
		/// Swaps the button for the edit box, focuses it with all text selected, and saves the
		/// current name into the document.
		/// </summary>
		void EditName(BitmapBtn targetBtn, BitmapEdit editBtn)
		{
			editBtn.txtEdit.Text = targetBtn.Text;
			targetBtn.Visible = false;
			editBtn.Visible = true;
			editBtn.txtEdit.Focus();
			editBtn.txtEdit.SelectAll();			
			m_effData.name = editBtn.txtEdit.Text;
			OnSaveEffData();
		}

		// show name menu
		private void ShowFileNameMenu(Point pt, FileManage fileManage)
		{
			// The point is converted from m_pnlEffBreathing coordinates to screen coordinates
			// before the menu is placed.
			Rectangle pos = new Rectangle(pt.X, pt.Y, 0, 0);

			pos = m_pnlEffBreathing.RectangleToScreen(pos);
			ddmMenuSelect.Left = pos.Left; ;ddmMenuSelect.Top = pos.Top;
			
			fileManage.GetFiles();
			ddmMenuSelect.Items.Clear();
			int iCount = fileManage.fileList.Count;
			// The current name is left out of the list. With 20 files including the current one,
			// 19 items are added and 17 rows are shown; with no other files the menu stays hidden.
			for (int i = 0; i < fileManage.fileList.Count; i++)
			{
				String strItem = (String)fileManage.fileList[i];
				if (strItem != m_BtnName.Text)
					ddmMenuSelect.Items.Add(strItem);
				else
					iCount--;
			}

			if (iCount <= 17)
				ddmMenuSelect.ShowItemCount = iCount;
			else
				ddmMenuSelect.ShowItemCount = 17;

			if (ddmMenuSelect.Items.Count > 0)
			{
				ddmMenuSelect.Visible = true;
			}
			else
			{
				ddmMenuSelect.Visible = false;
			}
		}

		// Set Color control From Color Select Button.
		void SetColorFromBtn(BitmapBtn btn)
		{
			int x = btn.BmpNormal.Width  / 2;
			int y = btn.BmpNormal.Height / 2;
			Color color = btn.BmpNormal.GetPixel(x, y);
			EffectData.ControlData control = m_effData.controlList[m_ColorControl.CurSel];
			control.r = color.R;
			control.g = color.G;
			control.b = color.B;
		}

		/// <summary>
		/// Buttons outside m_BtnTab are ignored. Selecting breathing shows the shared panel and the
		/// continue skips the cycle entry. Selecting cycle first hides it via breathing, then shows
		/// it again.
		/// </summary>
		public void SwitchTab(BitmapBtn clickBtn)
		{
			bool bSearch = false;
			foreach (BitmapBtn src in m_BtnTab)
			{
				if (src == clickBtn)
				{
					bSearch = true;
					break;
				}
			}
			if (bSearch)
			{
				DrawingControl.SuspendDrawing(this);
				foreach (BitmapBtn btn in m_BtnTab)
					btn.IsSelected = (btn == clickBtn);							
				

				Panel pnl = null;
				foreach (BitmapBtn btn in m_BtnTab)
				{
					if (m_Switch.ContainsKey(btn))
					{
						if (btn.IsSelected)
						{
							pnl = m_Switch[btn];
						}else if (pnl == m_Switch[btn]) continue;						
						
						m_Switch[btn].Visible = btn.IsSelected;
					}
				}

				// Direction buttons and the cycle background appear only on the cycle tab.
				bool bEqCycle = (clickBtn == m_btnCycle);

				m_btnLeft.Visible = bEqCycle;
				m_btnRight.Visible = bEqCycle;

				this.m_pnlEffBreathing.BackgroundImage = bEqCycle?m_bmpCycle:m_bmpBreathing;
				
				DrawingControl.ResumeDrawing(this);
				String strDefName = "";
				if (clickBtn == m_btnBreathing)
				{
					m_fileManage = Main_Control.g_Setting.m_BreathingManage;
					m_effDoc.kind = EffectData.EffectModeKind.EffectModeBreathing;
					strDefName = "Breathing";
				}
				else if (clickBtn == m_btnCycle)
				{
					m_fileManage = Main_Control.g_Setting.m_CycleManage;
					m_effDoc.kind = EffectData.EffectModeKind.EffectModeCycle;
					strDefName = "Cycle";
				}

				// Each tab switch points FileManage's create callback back at this panel. The
				// remembered file is reloaded only when the tab has a remembered name and the
				// manager's DefaultName matches the tab.
				m_fileManage.OnCreateFile = new FileManage.CallBackCreateFile(OnCreateFile);
				if (m_SwitchName.ContainsKey(clickBtn) && strDefName == m_fileManage.DefaultName)
				{
					m_fileManage.GetFiles();
					m_BtnName.Text = m_SwitchName[clickBtn];
					RefreshDoc();
				}
			}
		}

		/// <summary>
		/// Uses the given name as the document's full path.
		/// </summary>
		private void OnCreateFile(int iIndex, String name)
		{
			m_effDoc.FullFilePathName = name;
		}


		#region CustomPaint
		/// <summary>
		/// Fills the swatch with the selected point's color; the brush is disposed after each
		/// paint.
		/// </summary>
		protected void OnPaintColor(PaintEventArgs e)
		{
			EffectData.ControlData color = m_effData.controlList[m_ColorControl.CurSel];
			Graphics g = e.Graphics;		
			Color tempColor = Color.FromArgb(color.r, color.g, color.b);
			using (SolidBrush brush = new SolidBrush(tempColor))
				g.FillRectangle(brush, m_colorRect);
		}
		#endregion

		#region Class member
		private IContainer components = null;
		private Bitmap m_bmpBreathing;
		private Bitmap m_bmpCycle;
		public BitmapBtn[] m_BtnTab;
		public FileManage m_fileManage;

		CustomPanel m_pnlEffBreathing = new CustomPanel();
		public BitmapBtn m_btnBreathing = new BitmapBtn();
		public BitmapBtn m_btnCycle = new BitmapBtn();

		/// <summary>
		/// Maps each tab button to the panel it shows.
		/// </summary>
		Dictionary<BitmapBtn, Panel> m_Switch = new Dictionary<BitmapBtn, Panel>();
		/// <summary>
		/// Remembers the file name last shown on each tab, so switching tabs returns to it.
		/// </summary>
		public Dictionary<BitmapBtn, String> m_SwitchName = new Dictionary<BitmapBtn, String>();

		public BitmapBtn m_BtnName = new BitmapBtn();
		BitmapBtn m_BtnSelName = new BitmapBtn();
		BitmapEdit m_BtnSelNameEdit = new BitmapEdit();

		BitmapBtn m_btnAdd = new BitmapBtn();
		BitmapBtn m_BtnDel = new BitmapBtn();
		BitmapBtn m_BtnExt = new BitmapBtn();
		PngHSliderBar m_SdRed = new PngHSliderBar();
		PngHSliderBar m_SdGreen = new PngHSliderBar();
		PngHSliderBar m_SdBlue = new PngHSliderBar();
		BitmapBtn m_btnColorTool = new BitmapBtn();
		BitmapEdit m_btnR = new BitmapEdit();
		BitmapEdit m_btnG = new BitmapEdit();
		BitmapEdit m_btnB = new BitmapEdit();
		BitmapEdit m_btnHex = new BitmapEdit();
		BitmapEdit m_btnNotes = new BitmapEdit();
		BitmapEdit m_btnDuration = new BitmapEdit();
		BitmapBtn m_btnLeft = new BitmapBtn();
		BitmapBtn m_btnRight = new BitmapBtn();
		/// <summary>
		/// Preset color buttons; SetColorFromBtn reads each one's color from its bitmap.
		/// </summary>
		BitmapBtn[] m_BtnColor = new BitmapBtn[CommDefine.COLOR_DEFAULT_NUM];
		BitmapBtn m_btnCtlAdd = new BitmapBtn();
		BitmapBtn m_btnCtlSub = new BitmapBtn();

		Rectangle m_colorRect;
		Rectangle m_controlRect;

		DropDownMenu ddmMenuSelect;				
		ExtensionMenu m_extensionMenu;
		ToolTip toolTip1 = new ToolTip();
		System.Timers.Timer m_importTimer;
		/// <summary>
		/// True from an import until the timer fires; while true, the color picker does nothing.
		/// </summary>
		bool m_bWaitImport = false;

		/// <summary>
		/// The effect being edited. RefreshDoc replaces this object, and ColorControl gets the new
		/// one.
		/// </summary>
		EffectData m_effData = new EffectData();
		EffDocument m_effDoc = new EffDocument();
		ColorControl m_ColorControl;
		#endregion

		/// <summary>
		/// components is the container created in InitializeComponent.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

	}
}

/*
 * Shows and edits the mouse profiles of the settings held in Main_Control.g_Setting: the current
 * profile name, selecting, adding, deleting, renaming, copying, importing and exporting profiles,
 * linking a profile to a program, and assigning profiles to firmware switch slots. Every skinned
 * button reports to Btn_MouseClick, which either acts at once or opens a drop-down; menu choices
 * return through MenuSelect_Click or MenuExtension_Click, with m_menuBtn or the menu's Parent
 * telling which button opened it. Most changes end in SwitchProfile, which updates the controls,
 * may send a profile ID to the device through Main_Control.hid and broadcasts MSG_REFRESH_ALL.
 * Import and export move macro, text and effect files between the global file stores and a single
 * profile file, renaming on name clashes. LoadSkin must run before anything reads button
 * positions, because it places the buttons and creates the drop-downs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using GARREVEX;

namespace App
{
	public class ProfilePanel : Panel
	{
		/// <summary>
		/// Shows the current profile name; its BmpIcon set to m_bmpKeyboard marks the profile as
		/// one written to the device, which also blocks deleting it in Btn_MouseClick.
		/// </summary>
		public BitmapBtn m_BtnProf = new BitmapBtn();
		/// <summary>
		/// Rename box laid over m_BtnProf while editing; EditName shows it and EndEdit hides it and
		/// commits the text.
		/// </summary>
		BitmapEdit m_BtnProfNameEdit = new BitmapEdit();
		BitmapBtn m_BtnProfSel = new BitmapBtn();
		BitmapBtn m_BtnProfAdd = new BitmapBtn();
		BitmapBtn m_BtnProfDel = new BitmapBtn();
		BitmapBtn m_BtnProfExt = new BitmapBtn();
		BitmapBtn m_BtnProfLink = new BitmapBtn();
		BitmapBtn m_BtnProfSave = new BitmapBtn();
		BitmapBtn m_BtnProfEnable = new BitmapBtn();
		/// <summary>
		/// Read as x, y, width, height: the 275 by 236 pixel area at (35, 217) that OnPaint fills
		/// from m_profBK while profile switching is on.
		/// </summary>
		Rectangle m_profEnableRect = new Rectangle(35, 217, 275, 236);
		BitmapBtn m_BtnNumbProfSel = new BitmapBtn();
		/// <summary>
		/// One button per switch slot, holding the profile name chosen for that slot; loops up to
		/// CommDefine.PROFILE_NUM index this array and m_BtnSwitchProf, so that count must stay
		/// within their five entries.
		/// </summary>
		public BitmapBtn[] m_BtnSwitchProfSel = new BitmapBtn[] { new BitmapBtn(), new BitmapBtn(), new BitmapBtn(), new BitmapBtn(), new BitmapBtn() };
		BitmapBtn[] m_BtnSwitchProf = new BitmapBtn[] { new BitmapBtn(), new BitmapBtn(), new BitmapBtn(), new BitmapBtn(), new BitmapBtn() };

		ToolTip toolTip1 = new ToolTip();

		/// <summary>
		/// Choices for how many switch slots are active; MenuSelect_Click parses the chosen caption
		/// back with Convert.ToInt16.
		/// </summary>
		string[] NumberTypesAry = new string[] { "2", "3", "4", "5" };

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// The button that opened the drop-down now shown; clicking it again toggles the menu,
		/// MenuSelect_Click reads it to decide what a choice means, and it is reset to null after a
		/// choice or an outside click.
		/// </summary>
		BitmapBtn m_menuBtn = null;
		Bitmap m_profBK;
		/// <summary>
		/// Slot-count menu, filled from NumberTypesAry once in SetMenu.
		/// </summary>
		DropDownMenu ddmMenuProfSel = null;
		ProfileManage m_profileManage = null;
		/// <summary>
		/// Shared by the profile picker and the five slot pickers; its items are rebuilt each time
		/// one of them opens it.
		/// </summary>
		public DropDownMenu ddmMenuSelect = null;
		App.Popup.ExtensionMenu m_extensionMenu = null;
		/// <summary>
		/// Stays null when the skin has no KEY_ICON_SMALL node.
		/// </summary>
		public Bitmap m_bmpKeyboard;
		/// <summary>
		/// One-shot delay for the firmware write asked for by MSG_REFRESH_APPLY; the Tick handler
		/// stops it before writing.
		/// </summary>
		System.Windows.Forms.Timer m_RunApplyTimer;

		public ProfilePanel(ProfileManage profileManage)
		{
			this.InitializeComponent();

			// Created stopped with a 100 ms interval, so a write starts about 100 ms after
			// PutAllSetting calls Start.
			m_RunApplyTimer = new System.Windows.Forms.Timer();
			m_RunApplyTimer.Interval = 100;
			m_RunApplyTimer.Tick += new System.EventHandler(m_RunApplyTimer_Tick);
			m_RunApplyTimer.Stop();

			// LoadSkin places the buttons and builds the drop-downs; the extension menu rectangle
			// below and SwitchProfile both read those positions.
			this.LoadSkin();
			
			toolTip1.AutoPopDelay = 5000;
			toolTip1.InitialDelay = 100;
			toolTip1.ReshowDelay = 100;
			toolTip1.ShowAlways = true;

			// Same size as the extension button and directly below it.
			Rectangle rc = new Rectangle(m_BtnProfExt.Left, m_BtnProfExt.Height + m_BtnProfExt.Top,
				m_BtnProfExt.Width, m_BtnProfExt.Height);
			m_extensionMenu = new App.Popup.ExtensionMenu();
			m_extensionMenu.InitMenu(null, rc);
			m_extensionMenu.Click += new EventHandler(MenuExtension_Click);
			
			App.Struct.ProfileData profileData = Main_Control.g_Setting.profileData;
			XmlDocument xmlSkin = Main_Control.g_Setting.xmlSkinSet;
			string LangDir = Main_Control.g_Setting.CurrentLangFolder;

			// 鍵盤小圖(TLI)
			XmlNode xmlNode = xmlSkin.SelectSingleNode("root/KEY_ICON_SMALL");
			if (xmlNode != null)
			{
				MouseKey mouseKey = new MouseKey();
				this.m_bmpKeyboard = PublicObj.GetImageFile(mouseKey.GetBaseName(), xmlNode,
					LangDir + "Skins\\mouse icon\\FuncIcon\\");
			}

			// The panel works on the manager passed in by the caller.
			this.m_profileManage = profileManage;
			// Starts on the profile last written to the device when one is recorded, otherwise on
			// the current profile; refresh true makes SwitchProfile broadcast MSG_REFRESH_ALL.
			if (profileData.FwProfileName.Length > 0)
			{
				SwitchProfile(profileData.FwProfileName, true);
			}
			else
			{
				SwitchProfile(profileData.CurProfileName, true);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ProfilePanel
			// 
			this.ResumeLayout(false);

		}

		private void LoadSkin()
		{
			XmlDocument xmlSkin = Main_Control.g_Setting.xmlSkinSet;
			string LangDir = Main_Control.g_Setting.CurrentLangFolder;
			Bitmap nor = PublicObj.GetImageFile("root/PROFILE/NORMAL", xmlSkin, LangDir + "Skins\\");
			Bitmap ovr = PublicObj.GetImageFile("root/PROFILE/OVER", xmlSkin, LangDir + "Skins\\");
			Bitmap dwn = PublicObj.GetImageFile("root/PROFILE/DOWN", xmlSkin, LangDir + "Skins\\");
			Bitmap dsb = PublicObj.GetImageFile("root/PROFILE/DISABLE", xmlSkin, LangDir + "Skins\\");
			BitmapRegion.CreateControlRegion(this, nor);

			// This one ButtonInfo is reused: buttons initialised before SetBmp further down get
			// the PROFILE bitmaps, the rest get the PROFILE_ENABLE bitmaps, so moving an InitBtn
			// call across it changes that button's look.
			ButtonInfo btnInfo = new ButtonInfo(nor, ovr, dwn, dsb, dwn, null);
			XmlDocument xmlBtnSet = Main_Control.g_Setting.xmlBtnSet;
			btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/PROFILE");
			// Every button set up from this info reports clicks to Btn_MouseClick, which tells
			// them apart by sender.
			btnInfo.clickCallback = new MouseEventHandler(Btn_MouseClick);
			btnInfo.parent = this;

			m_BtnProf.InitBtn(btnInfo, "BTN_PROFILE");
			// Uses the same BTN_PROFILE entry as m_BtnProf so the rename box covers the name
			// button exactly; Enter in its text box is handled by keyPressEventHandler.
			m_BtnProfNameEdit.InitBtn(btnInfo, "BTN_PROFILE");
			m_BtnProfNameEdit.Visible = false;
			m_BtnProfNameEdit.IsSelected = true;
			m_BtnProfNameEdit.IsFileName = true;
			m_BtnProfNameEdit.txtEdit.KeyPress += new KeyPressEventHandler(keyPressEventHandler);
			m_BtnProfSel.InitBtn(btnInfo, "BTN_PROFILE_SEL");
			m_BtnProfAdd.InitBtn(btnInfo, "BTN_PROFILE_ADD");
			m_BtnProfDel.InitBtn(btnInfo, "BTN_PROFILE_DEL");
			m_BtnProfExt.InitBtn(btnInfo, "BTN_PROFILE_EXT");
			m_BtnProfLink.InitBtn(btnInfo, "BTN_PROFILE_LINK");
			m_BtnProfSave.InitBtn(btnInfo, "BTN_PROFILE_SAVE");

			m_BtnProfEnable.InitBtn(btnInfo, "BTN_PROFILE_ENABLE");
			nor = PublicObj.GetImageFile("root/PROFILE_ENABLE/NORMAL", xmlSkin, LangDir + "Skins\\");
			ovr = PublicObj.GetImageFile("root/PROFILE_ENABLE/OVER", xmlSkin, LangDir + "Skins\\");
			dwn = PublicObj.GetImageFile("root/PROFILE_ENABLE/DOWN", xmlSkin, LangDir + "Skins\\");
			dsb = PublicObj.GetImageFile("root/PROFILE_ENABLE/DISABLE", xmlSkin, LangDir + "Skins\\");
			btnInfo.SetBmp(nor, ovr, dwn, dsb, dwn, null);
			btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/PROFILE");
			btnInfo.parent = this;
			// Kept for OnPaint, which copies part of it onto the panel while switching is on.
			m_profBK = nor;
			m_BtnNumbProfSel.InitBtn(btnInfo, "BTN_NUMBER_PROFILE_SEL");

			// Builds names BTN_PROFILE_SEL_1, BTN_PROFILE_1 and so on; hover and paint on each
			// slot re-apply RefreshProfNumbStatus so slots beyond AllowProfile keep their disabled
			// look.
			for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
			{
				string ctlName = string.Format("BTN_PROFILE_SEL_{0}", (i + 1).ToString());
				m_BtnSwitchProfSel[i].InitBtn(btnInfo, ctlName);
				m_BtnSwitchProfSel[i].MouseEnter += new EventHandler(SwitchProfSel_Mouse);
				m_BtnSwitchProfSel[i].MouseLeave += new EventHandler(SwitchProfSel_Mouse);
				m_BtnSwitchProfSel[i].Paint += new PaintEventHandler(SwitchProfSel_Paint);
				
				ctlName = string.Format("BTN_PROFILE_{0}", (i + 1).ToString());
				m_BtnSwitchProf[i].InitBtn(btnInfo, ctlName);
			}

			// SetMenu reads button positions, so it has to follow the InitBtn calls above.
			SetMenu();    
		}

		private void SetMenu()
		{
			Font menuFont = new Font(this.Font.Name, 9.0f, FontStyle.Regular);
			// Placed 2 px in and 2 px below the name button, spanning the name and selector
			// buttons less 4 px; ProfileSelect_Update later resets its width and position.
			ddmMenuSelect = new DropDownMenu(new Rectangle(this.m_BtnProf.Left + 2,
				this.m_BtnProf.Top + this.m_BtnProf.Height + 2, this.m_BtnProf.Width + this.m_BtnProfSel.Width - 4, 100),
				Color.FromArgb(42, 42, 42), Color.FromArgb(255, 0, 0), menuFont, 19, 10);
			ddmMenuProfSel = new DropDownMenu(new Rectangle(this.m_BtnNumbProfSel.Left + 2,
				this.m_BtnNumbProfSel.Top + this.m_BtnNumbProfSel.Height + 2,
				this.m_BtnNumbProfSel.Width + 2, 100), Color.FromArgb(42, 42, 42), Color.FromArgb(255, 0, 0), menuFont, 19, 4);

			for (int i = 0; i < this.NumberTypesAry.Length; i++)
				this.ddmMenuProfSel.Items.Add(NumberTypesAry[i]);
			// Both menus share one handler; MenuSelect_Click uses m_menuBtn to tell which list the
			// choice came from.
			this.ddmMenuSelect.Click += new System.EventHandler(this.MenuSelect_Click);
			this.ddmMenuProfSel.Click += new System.EventHandler(this.MenuSelect_Click);
			// The global click event closes open menus and commits a pending rename through
			// ClickAutoEvent.
			Main_Control.ClickAutoEvent += new EventHandler(this.ClickAutoEvent);
		}
		
		private void MenuExtension_Click(object sender, EventArgs e)
		{
			// The menu hides on any choice, and only acts when its Parent is the extension button,
			// as set by ShowExtensionMenu.
			m_extensionMenu.Visible = false;
			if (m_extensionMenu.SelectedItemObj is ListItem)
			{
				ListItem listItem = m_extensionMenu.SelectedItemObj as ListItem;
				App.Popup.ExtensionMenu.MenuIndex index = (App.Popup.ExtensionMenu.MenuIndex)listItem.value;

				App.Struct.MouseProfileManage mouprofileManage = m_profileManage.mouseProfileManage;
				if (m_extensionMenu.Parent == this.m_BtnProfExt)
				{
					if (index == App.Popup.ExtensionMenu.MenuIndex.CopyMenu)
					{
						// Copy returns the new profile's name; the rename box text is set so it
						// holds that name if editing starts.
						string strCopy = mouprofileManage.Copy(m_BtnProf.Text);
						m_BtnProfNameEdit.txtEdit.Text = strCopy;
						SwitchProfile(strCopy, true);
					}
					else if (index == App.Popup.ExtensionMenu.MenuIndex.ImportMenu)
					{
						// 匯入
						string str = mouprofileManage.ImportFile();
						// ImportFile returns the imported profile's name, or an empty string when
						// nothing was imported.
						if (str != "")
						{
							App.Struct.ModeData importModeData = new App.Struct.ModeData();
							// Points at the imported profile file, e.g. name "P2" gives FilePath +
							// "P2" + FileExtension.
							importModeData.FullFilePathName = mouprofileManage.FilePath + str +
								mouprofileManage.FileExtension;
							#region 巨集
							// Maps "KeyType,old name" to the name the macro or text was saved
							// under, so several keys referring to one clashing entry share a
							// single new file.
							Dictionary<string, string> macroDic = new Dictionary<string, string>();   // 檢查是否有相同名稱檔名舊的檔名取代新名稱
							string importName = mouprofileManage.FilePath + str +
								mouprofileManage.FileExtension;
							
							// Macros and effects are extracted first, while the embedded content
							// is still in the file. The keys in importModeData are renamed here before
							// saving.
							this.ImportModeMacro(importName, importModeData.mousenormalkeys, macroDic);
							#endregion
							
							#region 效果
							Dictionary<string, string> effDic = new Dictionary<string, string>();   // 檢查是否有相同名稱檔名舊的檔名取代新名稱
							// Effects use their own map; their keys start with the effect kind
							// rather than a key type.
							this.ImportEffect(importName, importModeData.lightData, effDic);
							#endregion
							
							// The embedded effect, macro and text sections are dropped after the
							// steps above copied them into the stores, so the saved profile keeps
							// only references.
							importModeData.RemoveContentInMode("EffectModeBreathing");
							importModeData.RemoveContentInMode("EffectModeCycle");
							importModeData.RemoveContentInMode("Macro");
							importModeData.RemoveContentInMode("TextMacro");

							importModeData.Save();
							App.Struct.FileManage macroManage = Main_Control.g_Setting.m_MacroManage;
							App.Struct.FileManage textManage = Main_Control.g_Setting.m_TextManage;
							// Reloads the store lists so the new files appear, then the refresh
							// messages let other panels pick them up.
							macroManage.GetFiles();
							textManage.GetFiles();

							App.Struct.FileManage breathingManage = Main_Control.g_Setting.m_BreathingManage;
							App.Struct.FileManage cycleManage = Main_Control.g_Setting.m_CycleManage;
							breathingManage.GetFiles();
							cycleManage.GetFiles();

							Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_MACRO));
							Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT));
							SwitchProfile(str, true);
							RefreshBtnStatus();
						}
					}
					else if (index == App.Popup.ExtensionMenu.MenuIndex.ExportMenu)
					{
						// 匯出
						string str = mouprofileManage.ExportFile(this.m_BtnProf.Text);
						// ExportFile returns the export target path, or null or empty when no
						// export takes place.
						if (!string.IsNullOrEmpty(str))
						{
							App.Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;
							#region 巨集
							// Embeds every macro and text used by the current keys, then every
							// effect, into the exported file.
							ExportModeMacro(str, modeData.mousenormalkeys);
							#endregion
							#region 效果
							App.Struct.LightingData lightData = modeData.lightData;
							ExportEffect(str, lightData);
							#endregion
						}
					}
				}
			}
			m_extensionMenu.Parent = null;

		}

		/// <summary>
		/// Copies the effects embedded in an imported profile into the effect stores and repoints
		/// each checked effect key. For each key it loads the embedded effect under its name and
		/// compares it with the store file of the same name: identical data reuses the store file;
		/// different data is saved under a new name from GetNewFileName the first time, and later
		/// keys with the same kind and name reuse that name from newEffDic.
		/// </summary>
		private void ImportEffect(string importName,
			App.Struct.LightingData lightData, Dictionary<string, string> newEffDic)
		{
			// 效果燈號 
			for (int i = 0; i < lightData.mouselightingkeys.Length; i++)
			{
				// 檢查是否為效果燈光
				if (lightData.lightKind == App.Struct.LightingData.LightKind.EffectLighting)
				{
					LightingBtnKey keyEff = lightData.mouselightingkeys[i];
					if (lightData.btnEffectCheck[i])
					{
						App.Struct.EffDocument effDoc = new App.Struct.EffDocument();
						// An effectKind other than these two leaves effDoc.kind at its default.
						switch (keyEff.effectKind)
						{
							case "EffectModeBreathing":
								effDoc.kind = App.Struct.EffectData.EffectModeKind.EffectModeBreathing;
								break;
							case "EffectModeCycle":
								effDoc.kind = App.Struct.EffectData.EffectModeKind.EffectModeCycle;
								break;
						}
						effDoc.SubNameInMode = keyEff.effectname;
						effDoc.FullFilePathName = importName;
						App.Struct.EffectData newData = effDoc.LoadData();
						// 獲取該模式的檔案管理
						App.Struct.FileManage effManage =
							LightingPanel.GetEffFileManage(effDoc.kind);

						App.Struct.EffDocument modeDoc = new App.Struct.EffDocument();
						modeDoc.kind = effDoc.kind;
						modeDoc.FullFilePathName =
							effManage.FilePath + keyEff.effectname + effManage.FileExtension;
						if (!modeDoc.IsSameData(newData))
						{
							// Key joins kind and name, e.g. "EffectModeBreathing,Wave", so a
							// breathing and a cycle effect with the same name are tracked apart.
							string newKey = modeDoc.kind + "," + keyEff.effectname;
							if (!newEffDic.ContainsKey(newKey))
							{
								keyEff.effectname = effManage.GetNewFileName(keyEff.effectname);
								newEffDic[newKey] = keyEff.effectname;
								modeDoc.FullFilePathName = effManage.FilePath + keyEff.effectname +
									effManage.FileExtension;
								modeDoc.SetData(newData);
								modeDoc.Save();
								// Reloads the store list so the next GetNewFileName call sees the
								// file just written.
								effManage.GetFiles();
							}
							else
							{
								keyEff.effectname = newEffDic[newKey];
								modeDoc.FullFilePathName = effManage.FilePath + keyEff.effectname +
									effManage.FileExtension;
							}
						}
						// The ID comes from the file modeDoc points at: the existing store file
						// when data matched, otherwise the renamed file.
						keyEff.effectID = modeDoc.GetCreateID();
					}
				}
			}

		}

		/// <summary>
		/// Reverse of ImportEffect: each checked effect key's store file is loaded by name and
		/// written into the export file as an entry under the same name.
		/// </summary>
		private void ExportEffect(string exportPath,
			App.Struct.LightingData lightData)
		{
			// 效果燈號 
			for (int i = 0; i < lightData.mouselightingkeys.Length; i++)
			{
				// 檢查是否為效果燈光
				if (lightData.lightKind == App.Struct.LightingData.LightKind.EffectLighting)
				{
					LightingBtnKey keyEff = lightData.mouselightingkeys[i];
					if (lightData.btnEffectCheck[i])
					{
						App.Struct.EffDocument effDoc = new App.Struct.EffDocument();
						App.Struct.EffectData data = new App.Struct.EffectData();

						switch (keyEff.effectKind)
						{
							case "EffectModeBreathing":
								effDoc.kind = App.Struct.EffectData.EffectModeKind.EffectModeBreathing;
								break;
							case "EffectModeCycle":
								effDoc.kind = App.Struct.EffectData.EffectModeKind.EffectModeCycle;
								break;
						}

						// 獲取該模式的檔案管理
						App.Struct.FileManage effManage = LightingPanel.GetEffFileManage(effDoc.kind);
						effDoc.FullFilePathName = effManage.FilePath + keyEff.effectname +
							effManage.FileExtension;
						// Replaces the empty EffectData created above with the store file's
						// contents.
						data = effDoc.LoadData();

						App.Struct.EffDocument effDoc2 = new App.Struct.EffDocument();
						effDoc2.kind = effDoc.kind;
						effDoc2.SubNameInMode = keyEff.effectname;
						effDoc2.FullFilePathName = exportPath;
						effDoc2.SetData(data);
						effDoc2.Save();
					}
				}
			}

		}

		/// <summary>
		/// Copies macros and texts embedded in an imported profile into the macro and text stores,
		/// using the same compare, rename and reuse steps as ImportEffect. Both kinds share
		/// macroDic, but keys start with the type name, e.g. "MacroKey,Copy" and "TextKey,Copy", so
		/// equal names do not collide. Keys of other types are left untouched.
		/// </summary>
		private void ImportModeMacro(string importName, BtnKey[] BtnArr, Dictionary<string, string> macroDic)
		{
			App.Struct.FileManage macroManage = Main_Control.g_Setting.m_MacroManage;
			App.Struct.FileManage textManage = Main_Control.g_Setting.m_TextManage;

			for (int index = 0; index < BtnArr.Length; index++)
			{
				if (BtnArr[index] is MacroKey)
				{
					MacroKey macroKey = BtnArr[index] as MacroKey;
					// 抓匯入檔案裡的巨集資料作成的clone List
					App.Struct.MacroDocument macroDocClone = new App.Struct.MacroDocument();
					macroDocClone.SubNameInMode = macroKey.macroName;
					macroDocClone.FullFilePathName = importName;
					ArrayList clone = macroDocClone.OutputToArrayListKBhook();
					// 抓當前modeMacro的巨集資料作成的clone List
					App.Struct.MacroDocument macroDoc = new App.Struct.MacroDocument();
					macroDoc.FullFilePathName = macroManage.FilePath + macroKey.macroName +
						macroManage.FileExtension;
					// 兩個List比較
					if (!macroDoc.IsSameArrayList(clone))
					{
						Type type = typeof(MacroKey);
						string newKey = type.Name + "," + macroKey.macroName;
						if (!macroDic.ContainsKey(newKey))
						{
							macroKey.macroName = macroManage.GetNewFileName(macroKey.macroName);
							macroDic[newKey] = macroKey.macroName;
							macroDoc.FullFilePathName = macroManage.FilePath + macroKey.macroName +
								macroManage.FileExtension;
							macroDoc.CopyFormArrayList(clone);
							macroDoc.Save();
							// Reloads the list so a later GetNewFileName avoids the name just
							// used.
							macroManage.GetFiles();
						}
						else
						{
							macroKey.macroName = macroDic[newKey];   // 取代巨集檔名
							macroDoc.FullFilePathName = macroManage.FilePath + macroKey.macroName +
								macroManage.FileExtension;
						}
					}
					// The ID is read from whichever file macroDoc now points at, renamed or not.
					macroKey.iID = macroDoc.GetCreateID();
				}
				else if (BtnArr[index] is TextKey)
				{
					TextKey textKey = BtnArr[index] as TextKey;
					// 抓匯入檔案裡的巨集文字作成的string
					App.Struct.TextDocument textDocClone = new App.Struct.TextDocument();
					textDocClone.SubNameInMode = textKey.textName;
					textDocClone.FullFilePathName = importName;
					string clone = textDocClone.OutputText();
					// 抓當前modeMacro的巨集文字作成的string
					App.Struct.TextDocument textdoc = new App.Struct.TextDocument();
					textdoc.FullFilePathName = textManage.FilePath + textKey.textName +
						textManage.FileExtension;
					// 兩個String比較
					if (!textdoc.IsSameContent(clone))
					{
						Type type = typeof(TextKey);
						string newKey = type.Name + "," + textKey.textName;
						// Text renames go into the same map as macros; the TextKey prefix keeps
						// them apart.
						if (!macroDic.ContainsKey(newKey))
						{
							textKey.textName = textManage.GetNewFileName(textKey.textName);
							macroDic[newKey] = textKey.textName;
							textdoc.FullFilePathName = textManage.FilePath + textKey.textName +
								textManage.FileExtension;
							textdoc.InputText(clone);
							textdoc.Save();
							textManage.GetFiles();
						}
						else
						{
							textKey.textName = macroDic[newKey];   // 取代巨集檔名
							textdoc.FullFilePathName = textManage.FilePath + textKey.textName +
								textManage.FileExtension;
						}
					}
					textKey.iID = textdoc.GetCreateID();
				}
			}

		}

		/// <summary>
		/// For each MacroKey and TextKey, reads the store file by name and writes its contents into
		/// the export file as an entry with that name; keys of other types add nothing.
		/// </summary>
		private void ExportModeMacro(string exportPath, BtnKey[] BtnArr)
		{
			App.Struct.FileManage macroManage = Main_Control.g_Setting.m_MacroManage;
			App.Struct.FileManage textManage = Main_Control.g_Setting.m_TextManage;

			for (int index = 0; index < BtnArr.Length; index++)
			{
				if (BtnArr[index] is MacroKey)
				{
					MacroKey macroKey = BtnArr[index] as MacroKey;
					App.Struct.MacroDocument macroDoc = new App.Struct.MacroDocument();
					macroDoc.FullFilePathName = macroManage.FilePath + macroKey.macroName +
						macroManage.FileExtension;
					ArrayList clone = macroDoc.OutputToArrayListKBhook();
					App.Struct.MacroDocument macroDocEx = new App.Struct.MacroDocument();
					macroDocEx.SubNameInMode = macroKey.macroName;
					macroDocEx.FullFilePathName = exportPath;
					macroDocEx.CopyFormArrayList(clone);
					macroDocEx.Save();
				}
				else if (BtnArr[index] is TextKey)
				{
					TextKey textKey = BtnArr[index] as TextKey;
					App.Struct.TextDocument textDoc = new App.Struct.TextDocument();
					textDoc.FullFilePathName = textManage.FilePath + textKey.textName +
						textManage.FileExtension;
					string clone = textDoc.OutputText();
					App.Struct.TextDocument textDocEx = new App.Struct.TextDocument();
					textDocEx.SubNameInMode = textKey.textName;
					textDocEx.FullFilePathName = exportPath;
					textDocEx.InputText(clone);
					textDocEx.Save();
				}
			}
		}

		/// <summary>
		/// Handles settings broadcasts; when raised off the UI thread it re-runs itself on the UI
		/// thread through Invoke before touching controls.
		/// </summary>
		public void PutAllSetting(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				Action<object, EventArgs> action = new Action<object, EventArgs>(PutAllSetting);
				this.Invoke(action, new object[] { sender, e });
			}
			else
			{
				if (e is SettingEvent)
				{
					SettingEvent settingEvent = e as SettingEvent;
					if (settingEvent.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_ALL)
					{
						App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
						App.Struct.ModeData Moddata = Main_Control.g_Setting.currentModeData;
						// Rebuilds the mode file path from the profile folder and current name,
						// e.g. "Game" gives ProfilePath + "Game.xml".
						Moddata.FullFilePathName = ProfileData.ProfilePath + ProfileData.CurProfileName + ".xml";

						App.Struct.ProfilePanelData profilepanelData = Moddata.profilepanelData;
						m_BtnProfLink.IsSelected = profilepanelData.bLinkProgram;   // 是否連結設定應用程式
						if (profilepanelData.bLinkProgram)
						{
							toolTip1.SetToolTip(m_BtnProfLink, profilepanelData.LinkProgramPath);
						}
						else
						{
							toolTip1.SetToolTip(m_BtnProfLink, "");
						}

						this.VisibleProfileSwitch(ProfileData.enableProfileSwitch);
						this.m_BtnNumbProfSel.Text = ProfileData.AllowProfile.ToString();
						this.m_BtnProf.Text = ProfileData.CurProfileName;
						// 設定鍵盤小icon
						string[] FWSwitchName = Main_Control.g_Setting.profileData.FwProfileSwitchName;
						// With switching on and a first device slot filled, the icon marks every
						// profile in the device slot list; otherwise it marks only FwProfileName.
						if ((FWSwitchName[0] != string.Empty) && ProfileData.enableProfileSwitch)
						{
							// 有Profile切換
							if (FWSwitchName.Contains(this.m_BtnProf.Text))
							{
								this.m_BtnProf.BmpIcon = m_bmpKeyboard;
							}
							else
							{
								this.m_BtnProf.BmpIcon = null;
							}
						}
						else
						{
							if (this.m_BtnProf.Text == Main_Control.g_Setting.profileData.FwProfileName)
							{
								this.m_BtnProf.BmpIcon = m_bmpKeyboard;
							}
							else
							{
								this.m_BtnProf.BmpIcon = null;
							}
						}
					}
					if (settingEvent.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_HID)
					{
						if (this.InvokeRequired)
						{
							Action<object, EventArgs> action = new Action<object, EventArgs>(PutAllSetting);
							this.Invoke(action, new object[] { sender, e });
						}
						else
						{
							// SwitchProfile broadcasts MSG_REFRESH_ALL, which comes back to this
							// handler and redraws the panel.
							this.SwitchProfile(this.m_profileManage.CurrentProfile, true);
						}
					}
					if (settingEvent.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_APPLY)
					{
						// The firmware write happens in the timer's Tick on the UI thread.
						m_RunApplyTimer.Start();
					}
				}
			}
		}

		/// <summary>
		/// Makes profileName the shown and current profile and brings every control in line with
		/// the settings: link state and tooltip, switch-slot visibility and texts, the firmware
		/// icon, and the device profile ID. With refresh true it also broadcasts MSG_REFRESH_ALL;
		/// RefreshBtnStatus runs last so delete and select match the new name.
		/// </summary>
		private void SwitchProfile(string profileName, bool refresh)
		{
			this.m_BtnProf.Text = profileName;
			this.m_profileManage.CurrentProfile = profileName;
			App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
			App.Struct.ModeData Moddata = Main_Control.g_Setting.currentModeData;
			// The path is built from ProfileData.CurProfileName, not from the profileName
			// argument.
			Moddata.FullFilePathName = ProfileData.ProfilePath + ProfileData.CurProfileName + ".xml";

			bool IsLink = false;
			string LinkProgram = "";

			App.Struct.ProfilePanelData profilepanelData = Moddata.profilepanelData;
			IsLink = profilepanelData.bLinkProgram;   
			LinkProgram = profilepanelData.LinkProgramPath;
			this.m_BtnProfLink.IsSelected = IsLink;   
			if (IsLink)
			{
				this.toolTip1.SetToolTip(this.m_BtnProfLink, LinkProgram);
			}
			else
			{
				this.toolTip1.SetToolTip(this.m_BtnProfLink, "");
			}
			
			this.m_BtnProfEnable.IsSelected = ProfileData.enableProfileSwitch;
			this.VisibleProfileSwitch(ProfileData.enableProfileSwitch);
			this.m_BtnNumbProfSel.Text = ProfileData.AllowProfile.ToString();
			this.RefreshProfNumbStatus(ProfileData.AllowProfile.ToString());
			string[] ModFWSwitchName = Main_Control.g_Setting.profileData.CURfwProfileSwitchName;
			// Fills the first AllowProfile slot buttons from the current slot list, so
			// AllowProfile must not exceed the number of slot buttons.
			for (int index = 0; index < ProfileData.AllowProfile; index++)
			{
				this.m_BtnSwitchProfSel[index].Text = ModFWSwitchName[index];
			}

			string[] FWSwitchName = Main_Control.g_Setting.profileData.FwProfileSwitchName;
			// Same icon rule as in PutAllSetting, applied to the incoming name.
			if ((FWSwitchName[0] != string.Empty) && ProfileData.enableProfileSwitch)
			{
				// 有Profile切換
				if (FWSwitchName.Contains(profileName))
				{
					this.m_BtnProf.BmpIcon = m_bmpKeyboard;
				}
				else
				{
					this.m_BtnProf.BmpIcon = null;
				}
			}
			else
			{
				if (profileName == Main_Control.g_Setting.profileData.FwProfileName)
				{
					this.m_BtnProf.BmpIcon = m_bmpKeyboard;
				}
				else
				{
					this.m_BtnProf.BmpIcon = null;
				}
			}

			if (ProfileData.enableProfileSwitch)
			{
				// Sends the index of each device slot holding this name, e.g. slots {"A","B","C"}
				// and "B" send SetProfileID(1); with duplicates the last match is sent last.
				for (int index = 0; index < CommDefine.PROFILE_NUM; index++)
				{
					if (Main_Control.g_Setting.profileData.FwProfileSwitchName[index] == profileName)
						Main_Control.hid.SetProfileID(index);
				}
			}

			if (refresh)
				Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_ALL));
			RefreshBtnStatus();
		}

		/// <summary>
		/// Closes the open drop-down unless the click came from the button that opened it, whose
		/// own handler toggles it. When ddmMenuSelect is visible, ddmMenuProfSel is not checked. A
		/// pending rename is committed in either case.
		/// </summary>
		private void ClickAutoEvent(object sender, EventArgs e)
		{
			if (this.ddmMenuSelect.Visible)
			{
				if (sender != m_menuBtn)
				{

					this.ddmMenuSelect.Visible = false;
					m_menuBtn = null;
				}
			}
			else
			{
				if (this.ddmMenuProfSel.Visible)
				{
					if (sender != m_menuBtn)
					{
						this.ddmMenuProfSel.Visible = false;
						m_menuBtn = null;
					}
				}
			}
			EndEdit();
		}

		private void keyPressEventHandler(object sender, KeyPressEventArgs e)
		{
			if (m_BtnProfNameEdit.txtEdit == sender)
			{
				// Character 13 is Enter, which commits the rename.
				if (e.KeyChar == 13)
				{
					EndEdit();
				}
			}
		}

		/// <summary>
		/// Commits the rename box when it is shown: empty or unchanged text just closes it.
		/// Otherwise the file is renamed and the old name is replaced in the device slot list, the
		/// current slot list and FwProfileName, the device is told the new name, the profile data
		/// is saved and the panel switches to the new name.
		/// </summary>
		private void EndEdit()
		{
			if (m_BtnProfNameEdit.Visible)
			{
				m_BtnProfNameEdit.Visible = false;
				m_BtnProf.Visible = true;
				//檔名驗證
				if (m_BtnProfNameEdit.txtEdit.Text.Length > 0)
				{
					if (m_BtnProfNameEdit.txtEdit.Text != m_BtnProf.Text)
					{
						// 取出當前text
						string OldText = m_BtnProf.Text;
						// 先取代檔案名稱
						string NewText = m_profileManage.mouseProfileManage.RenameFile(m_BtnProf.Text,
							m_BtnProfNameEdit.txtEdit.Text);

						// 新名稱取代FW內定的名字
						string[] FWSwitchName = Main_Control.g_Setting.profileData.FwProfileSwitchName;
						if (FWSwitchName.Contains(OldText))
						{
							for (int index = 0; index < CommDefine.PROFILE_NUM; index++)
							{
								if (FWSwitchName[index] == OldText)
								{
									FWSwitchName[index] = NewText;
									// Saved after every matching slot, so a name held in several
									// slots is written each time.
									Main_Control.g_Setting.profileData.SetFWUsedName(FWSwitchName);
									// 切換FW的所有Profile名稱
									Main_Control.hid.SetEditProfileName(NewText);
								}
							}
						}
						// 修改RAM的Profile名稱參照
						string[] CurProItem = Main_Control.g_Setting.profileData.CURfwProfileSwitchName;
						if (CurProItem.Contains(OldText))
						{
							for (int index = 0; index < CommDefine.PROFILE_NUM; index++)
							{
								if (CurProItem[index] == OldText)
								{
									CurProItem[index] = NewText;
									Main_Control.g_Setting.profileData.SetCURFWUsedName(CurProItem);
								}
							}
						}
						// 若是FW的Profile參照則必須修改
						if (Main_Control.g_Setting.profileData.FwProfileName == m_BtnProf.Text)
						{
							Main_Control.g_Setting.profileData.FwProfileName = NewText;
							Main_Control.hid.SetEditProfileName(NewText);
						}

						m_BtnProf.Text = NewText;
						m_BtnProfNameEdit.txtEdit.Text = NewText;
						// 修改Profile記錄List

						App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
						ProfileData.Save();

						SwitchProfile(NewText, true);
						// The links are kept by profile name.
						Main_Control.hid.GetLinkList();
					}
				}
			}
		}

		/// <summary>
		/// Fills and shows the profile picker below the name button with every profile except the
		/// current one. Rows shown are the file count less one, capped at 17, e.g. 5 files give 4
		/// rows and 30 give 17. With switching on and a first device slot filled, names in the
		/// device slot list are added as ListItems with the keyboard icon; otherwise only
		/// FwProfileName gets the icon. The menu stays hidden when it would be empty.
		/// </summary>
		private void ProfileSelect_Update(Point pt)
		{
			this.ddmMenuSelect.Width = this.m_BtnProf.Width + this.m_BtnProfSel.Width;
			Rectangle rc = new Rectangle(pt.X, pt.Y, 0, 0);
			// Menu coordinates are screen coordinates, so the panel point is converted first.
			rc = this.RectangleToScreen(rc);
			this.ddmMenuSelect.Left = rc.Left;
			this.ddmMenuSelect.Top = rc.Top;

			List<object> items = new List<object>();
			int fileCount = m_profileManage.mouseProfileManage.fileList.Count - 1;
			if (fileCount <= 17)
			{
				this.ddmMenuSelect.ShowItemCount = fileCount;
			}
			else
			{
				this.ddmMenuSelect.ShowItemCount = 17;
			}

			this.ddmMenuSelect.Items.Clear();

			fileCount = m_profileManage.mouseProfileManage.fileList.Count;
			App.Struct.ModeData Moddata = Main_Control.g_Setting.currentModeData;
			App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
			for (int nIndex = 0; nIndex < fileCount; nIndex++)
			{
				string str = (string)m_profileManage.mouseProfileManage.fileList[nIndex];
				if (str != m_profileManage.CurrentProfile)   // 排除當前file
				{
					string[] FWSwitchName = Main_Control.g_Setting.profileData.FwProfileSwitchName;
					ListItem item = new ListItem();
					if ((FWSwitchName[0] != string.Empty) && ProfileData.enableProfileSwitch)
					{
						if (Main_Control.g_Setting.profileData.FwProfileSwitchName.Contains(str))
						{
							if (this.m_bmpKeyboard != null)
							{
								item.name = str;
								item.icon = m_bmpKeyboard;
								this.ddmMenuSelect.Items.Add(item);
							}
						}
						else
						{
							item.icon = null;
							this.ddmMenuSelect.Items.Add(str);
						}
					}
					else
					{
						if (str == Main_Control.g_Setting.profileData.FwProfileName)
						{
							if (this.m_bmpKeyboard != null)
							{
								item.name = str;
								item.icon = m_bmpKeyboard;
								this.ddmMenuSelect.Items.Add(item);
							}
							else
							{
								this.ddmMenuSelect.Items.Add(str);
							}
						}
						else
						{
							this.ddmMenuSelect.Items.Add(str);
						}
					}
				}
			}

			if (this.ddmMenuSelect.Items.Count > 0)
				this.ddmMenuSelect.Visible = true;
			else
				this.ddmMenuSelect.Visible = false;
		}

		/// <summary>
		/// Shows the slot-count menu at pt; its width comes from m_menuBtn, so that must be set
		/// before the call, as Btn_MouseClick does.
		/// </summary>
		private void ProfSwitchNumbSel_Update(Point pt)
		{
			this.ddmMenuProfSel.Width = this.m_menuBtn.Width + 2;
			Rectangle rc = new Rectangle(pt.X, pt.Y, 0, 0);
			rc = this.RectangleToScreen(rc);
			this.ddmMenuProfSel.Left = rc.Left;
			this.ddmMenuProfSel.Top = rc.Top;
			this.ddmMenuProfSel.Visible = true;
		}

		/// <summary>
		/// Applies a choice from either drop-down, according to the button stored in m_menuBtn: a
		/// profile to switch to, a slot count, or a profile for one switch slot.
		/// </summary>
		private void MenuSelect_Click(object sender, EventArgs e)
		{
			this.ddmMenuSelect.Visible = false;
			this.ddmMenuProfSel.Visible = false;

			if (this.m_menuBtn == this.m_BtnProfSel)
			{
				int index = this.ddmMenuSelect.SelectedItemIndex;
				string name = this.ddmMenuSelect.SelectedItemCaption;
				SwitchProfile(name, true);
			}
			else if (this.m_menuBtn == this.m_BtnNumbProfSel)
			{
				int index = this.ddmMenuProfSel.SelectedItemIndex;
				string name = this.ddmMenuProfSel.SelectedItemCaption;
				int fileCount = m_profileManage.mouseProfileManage.fileList.Count;
				// A count is accepted only when at least that many profiles exist, e.g. 3 files
				// accept "3" but ignore "4".
				if (fileCount >= Convert.ToInt16(name))
				{
					this.m_BtnNumbProfSel.Text = name;
					App.Struct.ProfileData profileData = Main_Control.g_Setting.profileData;
					profileData.AllowProfile = Convert.ToUInt16(name);
					this.RefreshProfNumbStatus(name);
					string[] ModFWSwitchName = Main_Control.g_Setting.profileData.CURfwProfileSwitchName;
					for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
					{
						// Empties slots beyond the new count, e.g. "3" clears indices 3 and 4,
						// both in the current list and on the buttons.
						if (Convert.ToInt16(name) <= i)
						{
							ModFWSwitchName[i] = string.Empty;
							this.m_BtnSwitchProfSel[i].Text = string.Empty;
						}
					}
					Main_Control.g_Setting.profileData.SetCURFWUsedName(ModFWSwitchName);

					profileData.Save();
				}
			}
			else
			{
				for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
				{
					if (this.m_menuBtn == this.m_BtnSwitchProfSel[i])
					{
						App.Struct.ProfileData profileData = Main_Control.g_Setting.profileData;
						// Slot choices change only the current list; ShowSaveDlgBox copies them to
						// the device list.
						string str = ddmMenuSelect.SelectedItemCaption;
						this.m_BtnSwitchProfSel[i].Text = str;
						// 儲存傳給FW用的Profile順序表
						string[] ModFWSwitchName = Main_Control.g_Setting.profileData.CURfwProfileSwitchName;
						ModFWSwitchName[i] = this.m_BtnSwitchProfSel[i].Text;
						Main_Control.g_Setting.profileData.SetCURFWUsedName(ModFWSwitchName);
					}
				}
			}
			m_menuBtn = null;
		}

		/// <summary>
		/// Fills ddmMenuSelect for one switch slot with the profiles not already in a slot, shown
		/// as plain names. Rows are capped at 17 and the menu stays hidden when every profile is
		/// already used.
		/// </summary>
		private void SwitchProfSelect_Update(Point pt)
		{
			// m_menuBtn is the slot button that opened the menu, set in Btn_MouseClick before this
			// call.
			this.ddmMenuSelect.Width = this.m_menuBtn.Width;
			Rectangle rc = new Rectangle(pt.X, pt.Y, 0, 0);
			rc = this.RectangleToScreen(rc);
			this.ddmMenuSelect.Left = rc.Left;
			this.ddmMenuSelect.Top = rc.Top;
			App.Struct.ModeData Moddata = Main_Control.g_Setting.currentModeData;
			App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
			// This array is a copy of the saved device list; only the copy's first AllowProfile
			// entries take the slot texts currently shown, to leave those profiles out of the menu.
			string[] ModFWSwitchName = Main_Control.g_Setting.profileData.FwProfileSwitchName;
			for (int i = 0; i < ProfileData.AllowProfile; i++)
			{
				ModFWSwitchName[i] = this.m_BtnSwitchProfSel[i].Text;
			}
			List<object> items = new List<object>();
			int fileCount = m_profileManage.mouseProfileManage.fileList.Count;
			for (int nIndex = 0; nIndex < fileCount; nIndex++)
			{
				string str = (string)m_profileManage.mouseProfileManage.fileList[nIndex];
				if (!ModFWSwitchName.Contains(str))   // 排除還沒用的file
				{
					items.Add(str);
				}
			}
			fileCount = items.Count;
			if (fileCount <= 17)
			{
				this.ddmMenuSelect.ShowItemCount = fileCount;
			}
			else
			{
				this.ddmMenuSelect.ShowItemCount = 17;
			}

			this.ddmMenuSelect.Items.Clear();

			foreach (object obj in items)
			{
				this.ddmMenuSelect.Items.Add(obj);
			}

			if (this.ddmMenuSelect.Items.Count > 0)
				this.ddmMenuSelect.Visible = true;
			else
				this.ddmMenuSelect.Visible = false;
		}

		/// <summary>
		/// Dispatches every button click by sender. Menu buttons toggle their drop-down when
		/// clicked again by the same opener and otherwise open it. Other buttons edit, add, delete,
		/// extend, link, save or enable profiles.
		/// </summary>
		private void Btn_MouseClick(object sender, MouseEventArgs e)
		{
			if (sender == m_BtnProfSel)
			{
				bool Visible = this.ddmMenuSelect.Visible;
				// Comparing with m_menuBtn makes a second click close the menu, while a click
				// coming from another opener reopens it for this button.
				if (m_menuBtn == sender)
					Visible = !Visible;
				else
					Visible = true;
				if (Visible)
				{
					m_menuBtn = this.m_BtnProfSel;
					Point pt = new Point(this.m_BtnProf.Left, this.m_BtnProf.Top + this.m_BtnProf.Height);
					ProfileSelect_Update(pt);
				}
				else
					this.ddmMenuSelect.Visible = Visible;
			}
			else if (sender == m_BtnNumbProfSel)
			{
				bool Visible = this.ddmMenuProfSel.Visible;
				if ((m_menuBtn == sender))
					Visible = !this.ddmMenuProfSel.Visible;
				else
					Visible = true;

				if (Visible)
				{
					m_menuBtn = this.m_BtnNumbProfSel;
					Point pt = new Point(this.m_BtnNumbProfSel.Left, this.m_BtnNumbProfSel.Top +
						this.m_BtnNumbProfSel.Height);
					ProfSwitchNumbSel_Update(pt);
				}
				else
					this.ddmMenuProfSel.Visible = Visible;
			}
			else if (sender == m_BtnProf)
			{
				EditName(this.m_BtnProf, this.m_BtnProfNameEdit);
			}
			else if (sender == m_BtnProfAdd)
			{
				// AddFiles returns the new profile's name; the rename box opens at once so the
				// user can name it.
				string strNewName = m_profileManage.mouseProfileManage.AddFiles();
				SwitchProfile(strNewName, true);
				RefreshBtnStatus();
				EditName(this.m_BtnProf, this.m_BtnProfNameEdit);
			}
			else if (sender == m_BtnProfDel)
			{
				App.Popup.WarnPopDlg dlg = new App.Popup.WarnPopDlg("DELETE_WARN_DLG");
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					string nameStr = m_BtnProf.Text;
					// A profile marked with the keyboard icon is not deleted; only the button
					// states are refreshed.
					if (m_BtnProf.BmpIcon == null)
					{
						// DelFile returns the index of the profile to show next, or -1 when
						// nothing was deleted.
						int newIndex = m_profileManage.mouseProfileManage.DelFile(nameStr);
						if (newIndex != -1)
						{
							// 刪除profile後的處理
							App.Struct.ProfileData profileData = Main_Control.g_Setting.profileData;
							nameStr = m_profileManage.mouseProfileManage.GetNameByIndex(newIndex);

							// 刪除RAM的參照
							if (Main_Control.g_Setting.profileData.CURfwProfileSwitchName.Contains(m_BtnProf.Text))
							{
								// m_BtnProf.Text still holds the deleted name here, before
								// SwitchProfile changes it.
								string[] CurProItem = Main_Control.g_Setting.profileData.CURfwProfileSwitchName;
								for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
								{
									if (CurProItem[i] == m_BtnProf.Text)
									{
										CurProItem[i] = string.Empty;
									}
								}
								Main_Control.g_Setting.profileData.SetCURFWUsedName(CurProItem);
							}
							SwitchProfile(nameStr, true);
							Main_Control.hid.GetLinkList();
						}
					}
					else
					{
						RefreshBtnStatus();
					}
				}
			}
			else if (sender == m_BtnProfExt)
			{
				// 顯示ExtensionMenu
				ShowExtensionMenu(sender as Control);
			}
			else if (sender == m_BtnProfLink)
			{
				// 顯示程式連結選單對話框
				ShowSelDialogBox();
			}
			else if (sender == m_BtnProfSave)
			{
				ShowSaveDlgBox();
			}
			else if (sender == m_BtnProfEnable)
			{
				// 開啟profile切換
				int filesCount = m_profileManage.mouseProfileManage.fileList.Count;
				// Switching needs at least two profiles; with exactly one, a dialog opens and
				// nothing changes.
				if (filesCount == 1)
				{
					App.Popup.ProfOne dlg1 = new App.Popup.ProfOne();
					dlg1.ShowDialog(this);
					return;
				}

				App.Struct.ProfileData profileData = Main_Control.g_Setting.profileData;

				// 檢查是否已經有設定數值
				if ((filesCount == 0) || (profileData.AllowProfile == 0))
				{
					// When no count is set yet it defaults to PROFILE_NUM, or to one less than the
					// file count when fewer files exist, e.g. 3 files give 2.
					if (filesCount >= CommDefine.PROFILE_NUM)
						profileData.AllowProfile = CommDefine.PROFILE_NUM;
					else
						profileData.AllowProfile = filesCount - 1;
				}
				this.m_BtnProfEnable.IsSelected = !this.m_BtnProfEnable.IsSelected;
				profileData.enableProfileSwitch = this.m_BtnProfEnable.IsSelected;
				VisibleProfileSwitch(profileData.enableProfileSwitch);
				// After the toggle the panel returns to the firmware profile, or, before anything was
				// written to the device, stays on the current one (as at start).
				SwitchProfile(profileData.FwProfileName.Length > 0 ? profileData.FwProfileName : profileData.CurProfileName, true);
			}
			else
			{
				for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
				{
					if (m_BtnSwitchProfSel[i] == sender)
					{
						bool Visible = ddmMenuSelect.Visible;

						if (this.m_menuBtn == sender)
							Visible = !Visible;
						else
							Visible = true;

						if (Visible)
						{
							this.m_menuBtn = this.m_BtnSwitchProfSel[i];
							Point pt = new Point(this.m_BtnSwitchProfSel[i].Left, this.m_BtnSwitchProfSel[i].Top 
								+ this.m_BtnSwitchProfSel[i].Height);
							SwitchProfSelect_Update(pt);
						}
						else
						{
							this.ddmMenuSelect.Visible = Visible;
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows or hides the slot-count button and all slot pairs together, and sets the enable
		/// button's selected state to match. Slot text turns black when hidden and gray when shown;
		/// the final Refresh lets OnPaint draw or skip the enable background.
		/// </summary>
		private void VisibleProfileSwitch(bool visible)
		{
			this.m_BtnProfEnable.IsSelected = visible;
			this.m_BtnNumbProfSel.Visible = visible;
			for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
			{
				this.m_BtnSwitchProfSel[i].Visible = visible;
				this.m_BtnSwitchProf[i].Visible = visible;
				if (!visible)
				{
					this.m_BtnSwitchProfSel[i].ForeColor = Color.Black;
				}
				else
				{
					this.m_BtnSwitchProfSel[i].ForeColor = Color.Gray;
				}
			}
			this.Refresh();
		}

		/// <summary>
		/// Draws the enable-state background only while switching is on; the same rectangle as
		/// source and destination copies pixels one to one.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			
			App.Struct.ModeData Moddata = Main_Control.g_Setting.currentModeData;
			App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
			if (ProfileData.enableProfileSwitch)
				g.DrawImage(this.m_profBK, m_profEnableRect, this.m_profEnableRect, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// Each slot repaint re-applies the enabled state for the current AllowProfile.
		/// </summary>
		private void SwitchProfSel_Paint(object sender, PaintEventArgs e)
		{
			App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
			RefreshProfNumbStatus(ProfileData.AllowProfile.ToString());
		}

		/// <summary>
		/// Swaps the button for the edit box with the name selected, so typing replaces it; EndEdit
		/// later applies the result.
		/// </summary>
		private void EditName(BitmapBtn targetBtn, BitmapEdit editBtn)
		{
			editBtn.txtEdit.Text = targetBtn.Text;
			targetBtn.Visible = false;
			editBtn.Visible = true;
			editBtn.txtEdit.Focus();
			editBtn.txtEdit.SelectAll();
		}

		/// <summary>
		/// Toggles the link between the current profile and a program. When unlinked it asks for a
		/// program: OK links it, cancel leaves it unlinked with an empty path. When linked, a click
		/// unlinks it. Mode data is saved in every case, while the device link list is fetched
		/// again only when the link state changed.
		/// </summary>
		private void ShowSelDialogBox()
		{
			bool IsLink = false;
			string LinkProgram = "";
			bool result = false;

			App.Struct.ModeData Moddata = Main_Control.g_Setting.currentModeData;

			App.Struct.ProfilePanelData profilepanelData = Moddata.profilepanelData;
			IsLink = profilepanelData.bLinkProgram;   // 是否連結設定應用程式
			LinkProgram = profilepanelData.LinkProgramPath;
			
			if (!IsLink)
			{
				App.Popup.SelProgramDlg dlg = new App.Popup.SelProgramDlg();
				dlg.LinkProgram = LinkProgram;
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					LinkProgram = dlg.LinkProgram;
					IsLink = true;
					result = true;
				}
				else
				{
					LinkProgram = string.Empty;
				}
				dlg.Dispose();
			}
			else
			{
				LinkProgram = string.Empty;
				IsLink = false;
				result = true;
			}
			profilepanelData.bLinkProgram = IsLink;
			profilepanelData.LinkProgramPath = LinkProgram;
			this.m_BtnProfLink.IsSelected = IsLink;   // 是否連結設定應用程式
			if (IsLink)
			{
				toolTip1.SetToolTip(m_BtnProfLink, LinkProgram);
			}
			else
			{
				toolTip1.SetToolTip(m_BtnProfLink, "");
			}

			Moddata.Save();

			if (result)
			{
				Main_Control.hid.GetLinkList();
			}
		}

		/// <summary>
		/// After the user confirms, writes the profile setup to the device. With switching on,
		/// every active slot must name a profile: each empty one shows a message and nothing is
		/// written, e.g. AllowProfile 3 with {"A","","C"} shows one message. Otherwise the slot
		/// names become the device list and the firmware write starts. With switching off, the
		/// current profile becomes the device profile at ID 0.
		/// </summary>
		public void ShowSaveDlgBox()
		{
			App.Popup.SaveDeviceDlg dlg = new App.Popup.SaveDeviceDlg();
			App.Struct.ModeData Moddata = Main_Control.g_Setting.currentModeData;
			App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				if (ProfileData.enableProfileSwitch)
				{
					string[] ModFWSwitchName = Main_Control.g_Setting.profileData.CURfwProfileSwitchName;
					int check = 0;
					for (int index = 0; index < ProfileData.AllowProfile; index++)
					{
						if (ModFWSwitchName[index] == string.Empty)
						{
							MessageBox.Show("Profile不可為空!");
							check += 1;
						}
					}
					if (check == 0)
					{
						Main_Control.g_Setting.profileData.SetFWUsedName(
							Main_Control.g_Setting.profileData.CURfwProfileSwitchName);
						string[] FWSwitchName = Main_Control.g_Setting.profileData.FwProfileSwitchName;
						// Taken from the first slot of the list just copied, e.g. {"A","B"} makes
						// "A" the firmware profile.
						Main_Control.g_Setting.profileData.FwProfileName = FWSwitchName[0];
						for (int index = 0; index < CommDefine.PROFILE_NUM; index++)
						{
							// Slots past AllowProfile are emptied so the device list holds exactly
							// the active slots.
							if (index < ProfileData.AllowProfile)
							{
								// 依照Profile順序來轉換存檔，切換Profile存檔需要用index來拿取對應的名字
								FWSwitchName[index] = this.m_BtnSwitchProfSel[index].Text;
								Main_Control.g_Setting.profileData.SetFWUsedName(FWSwitchName);
							}
							else
							{
								FWSwitchName[index] = string.Empty;
								Main_Control.g_Setting.profileData.SetFWUsedName(FWSwitchName);
							}
						}
						if (Main_Control.g_Setting.profileData.FwProfileSwitchName.Contains(m_BtnProf.Text))
						{
							this.m_BtnProf.BmpIcon = m_bmpKeyboard;
						}
						else
						{
							this.m_BtnProf.BmpIcon = null;
						}
						Main_Control.RunApplyProcess(Hid.HidProcess.WM_WRITEFW, 0, 0, 2000, "SAVE_DLG");
					}
				}
				else
				{
					Main_Control.hid.SetProfileID(0);
					BtnKey TmpKey = null;

					// 清除profile切換巨集,若不清除更新時會再重新加入
					for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
					{
						TmpKey = Moddata.mousenormalkeys[i];
						string strCom = TmpKey.GetBaseName();
						if (strCom == "PROFILE_SWITCH")
						{
							Moddata.mousenormalkeys[i] = new DefaultKey();
						}
					}
					Moddata.Save();

					Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_CUSTOMIZE));   //下送Get light

					Main_Control.g_Setting.profileData.FwProfileName = this.m_BtnProf.Text;
					// SelectedItemIndex of -1 means no selection, in which case CurProfile is left
					// as it was.
					if (this.ddmMenuSelect.SelectedItemIndex != -1)
						Main_Control.g_Setting.profileData.CurProfile = ddmMenuSelect.SelectedItemIndex;
					this.m_BtnProf.BmpIcon = m_bmpKeyboard;
					Main_Control.RunApplyProcess(Hid.HidProcess.WM_WRITEFW, 0, 0, 2000, "SAVE_DLG");
				}
			}
			dlg.Dispose();
		}

		private void m_RunApplyTimer_Tick(object sender, EventArgs e)
		{
			// Stopped first so each Start from PutAllSetting produces one write.
			m_RunApplyTimer.Stop();
			Main_Control.RunApplyProcess(Hid.HidProcess.WM_WRITEFW, 0, 0, 2000, "SAVE_DLG");
		}

		/// <summary>
		/// Toggles the extension menu when the same control opens it again and otherwise shows it.
		/// Parent records the opener, which MenuExtension_Click checks; the menu is placed at the
		/// sender's lower left corner in screen coordinates.
		/// </summary>
		private void ShowExtensionMenu(Control sender)
		{
			if (this.m_extensionMenu.Parent == sender)
			{
				this.m_extensionMenu.Visible = !this.m_extensionMenu.Visible;
			}
			else
				this.m_extensionMenu.Visible = true;
			if (this.m_extensionMenu.Visible)
			{
				this.m_extensionMenu.Parent = sender;
			}
			else
			{
				this.m_extensionMenu.Parent = null;
			}
			Point pt = new Point(sender.Left, sender.Bottom);
			pt = this.PointToScreen(pt);

			this.m_extensionMenu.Left = pt.X;
			this.m_extensionMenu.Top = pt.Y;
		}

		/// <summary>
		/// Delete and profile select are disabled with one profile or fewer. Delete is also
		/// disabled for the firmware profile and, while switching is on, for any profile named in
		/// CurfwProfileSwitchName.
		/// </summary>
		private void RefreshBtnStatus()
		{
			this.m_BtnProfDel.IsDisabled = (m_profileManage.mouseProfileManage.fileList.Count <= 1);
			this.m_BtnProfSel.IsDisabled = (m_profileManage.mouseProfileManage.fileList.Count <= 1);

			if (!m_BtnProfDel.IsDisabled)
			{
				// 禁止刪除內定 profile
				m_BtnProfDel.IsDisabled = (m_BtnProf.Text == Main_Control.g_Setting.profileData.FwProfileName);

				// 當有開啟profile switch時
				App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
				if (ProfileData.enableProfileSwitch)
				{
					// 禁止刪除 profile switch 內參照的profile
					string[] str = Main_Control.g_Setting.profileData.CurfwProfileSwitchName;
					if (str.Contains(m_BtnProf.Text))
					{
						m_BtnProfDel.IsDisabled = true;
					}
				}
			}
		}

		/// <summary>
		/// Enables the first N slot pairs, N parsed from text, and disables the rest, e.g. "3"
		/// enables indices 0 to 2 in gray and disables 3 and 4 in black; text must be numeric for
		/// Convert.ToUInt16.
		/// </summary>
		private void RefreshProfNumbStatus(string text)
		{
			for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
			{
				if (i + 1 <= Convert.ToUInt16(text))
				{
					this.m_BtnSwitchProf[i].IsDisabled = false;
					this.m_BtnSwitchProfSel[i].IsDisabled = false;
					this.m_BtnSwitchProfSel[i].ForeColor = Color.Gray;
				}
				else
				{
					this.m_BtnSwitchProf[i].IsDisabled = true;
					this.m_BtnSwitchProfSel[i].IsDisabled = true;
					this.m_BtnSwitchProfSel[i].ForeColor = Color.Black;
				}
			}
		}

		/// <summary>
		/// Hover in or out of a slot re-applies the enabled states for the current AllowProfile.
		/// </summary>
		private void SwitchProfSel_Mouse(object sender, EventArgs e)
		{
			App.Struct.ProfileData ProfileData = Main_Control.g_Setting.profileData;
			this.RefreshProfNumbStatus(ProfileData.AllowProfile.ToString());
		}

	}
}

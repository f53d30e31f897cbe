/*
 * A borderless, skinned dialog for choosing what one button does and editing the details of that
 * choice. The choice lives in m_funcKey, a BtnKey subclass. Menu picks, text edits, file choices
 * and recorded keystrokes change it or replace it, and then PutAllSettingToControl calls
 * SwitchMainFunc, which shows only the controls for that key type, picks the background and
 * recomputes which buttons are enabled. One shared DropDownMenu serves every picker, and m_menuBtn
 * records which button opened it, so MenuSelect_Click knows which field the chosen item updates.
 * Save closes with DialogResult.OK, while the macro and text Add and Edit buttons set flags on the
 * current mode's custom data and close without it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GARREVEX;
using App.Struct;
using static App.MacroPanel;
namespace App.Popup
{
	/// <summary>
	/// KeyAssign 的摘要描述。
	/// </summary>
	public class KeyAssign:Form
	{
		#region 成員變數
		/// <summary>
		/// Drag state used by Control_MouseMove: isFirst marks the first move of a left-button
		/// drag, firstMouseX/Y hold the grab point in client coordinates, and toBlock makes the
		/// form move only on every other move event.
		/// </summary>
		bool			isFirst = true;
		bool			toBlock = true;
		int				firstMouseX;
		int				firstMouseY;

		/// <summary>
		/// Records a single keystroke when a KeyboardKey is assigned and calls EndEditKeyCode once
		/// recording ends. Its bounds come from the BUTTON_KEYBOARD skin entry.
		/// </summary>
		private MacroEditRec m_keyRec;
		/// <summary>
		/// Target rectangle for BmpKeyPic in OnPaint, parsed from the BUTTON_PIC node of the
		/// KEY_ASSIGNMENT button settings.
		/// </summary>
		private Rectangle m_rectPic = new Rectangle();
		
		BitmapBtn		m_CloseBtn		 = new BitmapBtn();
        BitmapBtn		m_BtnAssign		 = new BitmapBtn();
		BitmapBtn		m_BtnSave		 = new BitmapBtn();
		BitmapBtn		m_BtnCancel		 = new BitmapBtn();
		
		BitmapBtn		m_BtnMouse		 = new BitmapBtn();
		BitmapBtn		m_BtnMulti		 = new BitmapBtn();
		BitmapBtn		m_BtnMacro		 = new BitmapBtn();
		BitmapBtn		m_BtnPlayback	 = new BitmapBtn();
        BitmapEdit		m_BtnPlayTimes	 = new BitmapEdit();
		BitmapBtn		m_BtnMacro_Add	 = new BitmapBtn();
		BitmapBtn		m_BtnMacro_Delete = new BitmapBtn();
		BitmapBtn		m_BtnMacro_Edit	 = new BitmapBtn();
        BitmapBtn		m_BtnShortcuts	 = new BitmapBtn();
		BitmapBtn		m_BtnLaunchSel	 = new BitmapBtn();
		BitmapBtn		m_BtnLaunch		 = new BitmapBtn();
		BitmapBtn		m_BtnWebsiteSel	 = new BitmapBtn();
		BitmapEdit		m_BtnWebsite	 = new BitmapEdit();
		BitmapBtn		m_BtnText		 = new BitmapBtn();
		BitmapBtn		m_BtnText_Add	 = new BitmapBtn();
		BitmapBtn		m_BtnText_Delete = new BitmapBtn();
		BitmapBtn		m_BtnText_Edit	 = new BitmapBtn();
		BitmapBtn		m_BtnDpi		 = new BitmapBtn();
        BitmapBtn       m_BtnDpiStage = new BitmapBtn();
        BitmapBtn       m_BtnDpiStagelab = new BitmapBtn();
		
		FelineSlider    m_Slider;
		BitmapBtn		m_BtnEnableXY	 = new BitmapBtn();
        FelineLabel     lblSettingSensitivitySliderChange;
		
		/// <summary>
		/// The assignment being edited. Every control reads from it and writes back to it, and a
		/// change of function group replaces the whole object with a new subclass instance.
		/// </summary>
		BtnKey			m_funcKey		 = new DefaultKey();
		Bitmap           m_bmpMacroOnce;

		PngHSliderBar   m_SniperSlider = new PngHSliderBar();
        BitmapBtn       m_BtnProfileSwitch = new BitmapBtn();

		public Control	TargetParent;
		private IContainer components;
		private ToolTip	toolTip1 = new ToolTip();
		#endregion

		#region 成員變數
		DropDownMenu	ddmMenuSelect;
		/// <summary>
		/// The button that opened ddmMenuSelect, or null when no picker is open. MenuSelect_Click
		/// uses it to decide which field the selected item applies to, and the Show/Set menu
		/// methods use it to toggle the menu closed.
		/// </summary>
		BitmapBtn		m_menuBtn = null;
		
		/// <summary>
		/// Background bitmap per BtnKey subclass, filled by LoadSkin. SwitchMainFunc indexes it
		/// with m_funcKey.GetType(), so a key type with no entry here throws KeyNotFoundException.
		/// </summary>
		Dictionary<Type, Bitmap> m_dictionaryBK = new Dictionary<Type, Bitmap>();

        /// <summary>
        /// Picture of the button being assigned, drawn by OnPaint when it is not null.
        /// </summary>
        public Bitmap BmpKeyPic { get; set; }
		UsbDriver		m_usbDriver = new UsbDriver();
		
		/// <summary>
		/// Set this before the form loads: OnLoad is where the key is first pushed into the
		/// controls. Assigning it later does not refresh the display.
		/// </summary>
		public BtnKey funcKey
		{
			get
			{
				return m_funcKey;
			}
			set
			{
				m_funcKey = value;
			}
		}

		Feline feline = new Feline();
		#endregion 

		#region 成員函數
		/// <summary>
		/// Loads the skin and creates the menu before the form is shown. InitMenu runs after
		/// LoadSkin so that m_BtnAssign has already been initialized when its width sizes the menu.
		/// </summary>
		public KeyAssign()
		{
			//
			// Windows 表單設計工具支援的必要項
			//
			InitializeComponent();
			// Double-buffered user painting keeps the bitmap skin from flickering on redraw.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true); 
			UpdateStyles(); 

			LoadSkin();
			InitMenu();
			// Manual placement here is overridden in OnLoad, which centres the form on its parent.
			StartPosition = FormStartPosition.Manual; 

			ShowInTaskbar = false;

			//加入load事件 , 用來作位置的初始化
			Load += OnLoad;
			// The slider reports each new position through this callback, which writes it into the
			// SniperKey.
			m_SniperSlider.callbackMove = OnSniperSliderMove;

			this.MouseMove += new MouseEventHandler(Control_MouseMove);
			// Any click on the form's own surface closes an open drop-down menu.
			this.MouseDown += new MouseEventHandler(this.ClickAutoEvent);

			XmlDocument skinSet = Main_Control.g_Setting.xmlSkinSet;
			string curLang = Main_Control.g_Setting.CurrentLangFolder;
			//-----------------
			Bitmap bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/KEY_ASSIGNMENT/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			Bitmap bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/KEY_ASSIGNMENT/OVER" , skinSet , curLang + @"Skins\KeyFunc\");
			Bitmap bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/KEY_ASSIGNMENT/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			Bitmap disable = PublicObj.GetImageFile("root/KEY_FUNC/KEY_ASSIGNMENT/DISABLE", skinSet, curLang + @"Skins\KeyFunc\");
			BitmapRegion.CreateControlRegion(this , bmpBack);
			toolTip1.AutoPopDelay = 5000;
			toolTip1.InitialDelay = 100;
			toolTip1.ReshowDelay = 100;
			toolTip1.ShowAlways = true;
		}

        /// <summary>
        /// Pushes the slider position into the current key and shows it as a tooltip on both the
        /// track and the head. It casts m_funcKey to SniperKey because SwitchMainFunc shows the
        /// slider only for that key type.
        /// </summary>
        private void OnSniperSliderMove(object sender, int iValue)
        {
            SniperKey skey=this.funcKey as SniperKey;
			skey.SliderValue = iValue;
			this.toolTip1.SetToolTip(this.m_SniperSlider, skey.SliderValue.ToString());
			this.toolTip1.SetToolTip(this.m_SniperSlider.ControlBar, skey.SliderValue.ToString());
		}
		
		/// <summary>
		/// Runs once the parent is known: centres the form and fills every control from m_funcKey.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			CenterToParent();
			PutAllSettingToControl();
		}
				
		/// <summary>
		/// Builds every skinned control from the skin and button XML. configInfo is a single
		/// template that is reused throughout: before each InitBtn call, its bitmaps and then its
		/// btnStr (the node name that locates the button) are set, so reordering these pairs would
		/// give a button the wrong images or position. Dictionary.Add throws on a repeated key
		/// type, so this method must run only once per instance.
		/// </summary>
		private void LoadSkin()
		{
			XmlDocument skinSet = Main_Control.g_Setting.xmlSkinSet;
			string curLang = Main_Control.g_Setting.CurrentLangFolder;
			//-----------------
			Bitmap bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/KEY_ASSIGNMENT/NORMAL", skinSet, curLang + @"Skins\KeyFunc\");
			Bitmap bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/KEY_ASSIGNMENT/OVER", skinSet , curLang + @"Skins\KeyFunc\");
			Bitmap bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/KEY_ASSIGNMENT/DOWN", skinSet , curLang + @"Skins\KeyFunc\");
			Bitmap disable = PublicObj.GetImageFile("root/KEY_FUNC/KEY_ASSIGNMENT/DISABLE" , skinSet , curLang + @"Skins\KeyFunc\");
			BitmapRegion.CreateControlRegion(this, bmpBack , null);
			//-------------------
			m_dictionaryBK.Add(typeof(DefaultKey)	 , bmpBack);
			m_dictionaryBK.Add(typeof(DisableKey)	 , bmpBack);

			// Normal, over, down and disable images, with the down image also passed in the fifth
			// slot. Every button built from this template reports clicks to Btn_MouseClick.
			ButtonInfo configInfo = new ButtonInfo(
				bmpBack ,
				bmpOver , 
				bmpDown , 
				disable ,
                bmpDown,
                null);

            XmlDocument xmlButton = Main_Control.g_Setting.xmlBtnSet;
            configInfo.xmlNode = xmlButton.SelectSingleNode("root/KEY_ASSIGNMENT");
            configInfo.clickCallback = Btn_MouseClick;
			// close
			configInfo.btnStr = "BUTTON_CLOSE";
			m_CloseBtn.InitBtn(configInfo ,this);
			// key func menu
			configInfo.btnStr = "BUTTON_ASSIGN";
			m_BtnAssign.InitBtn(configInfo , this);
			// save
			configInfo.btnStr = "BUTTON_SAVE";
			m_BtnSave.InitBtn(configInfo , this);
			// cancel
			configInfo.btnStr = "BUTTON_CANCEL";
			m_BtnCancel.InitBtn(configInfo , this);
			// key press
			string strPos = configInfo.xmlNode.SelectSingleNode("BUTTON_PIC").InnerText;
			m_rectPic = BitmapBtn.StringToPos(strPos);
			//-------------------
			//键盘
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/KEYBOARD/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/KEYBOARD/OVER", skinSet, curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/KEYBOARD/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , null , bmpDown , null);
			m_dictionaryBK.Add(typeof(KeyboardKey)	 , bmpBack);
			configInfo.btnStr = "BUTTON_KEYBOARD";
			XmlNode keyboardRec = configInfo.xmlNode.SelectSingleNode(configInfo.btnStr);
			Rectangle recKeyboard = BitmapBtn.StringToPos(keyboardRec.InnerText);
            // The keyboard recorder is built directly rather than through InitBtn, with keyboard
            // recording on and mouse recording off.
            m_keyRec = new MacroEditRec(this, EndEditKeyCode);
            m_keyRec.IsAutoVis = false;
            m_keyRec.IsRecordKeys = true;
            m_keyRec.IsRecordMouseKeys = false;
            m_keyRec.Bounds = recKeyboard;
            m_keyRec.BackColor = Color.FromArgb(42, 42, 42);
            m_keyRec.FontBrush = Brushes.White;

			//滑鼠
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/MOUSE_FUNCTION/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/MOUSE_FUNCTION/OVER", skinSet, curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/MOUSE_FUNCTION/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , null , bmpDown , null);
			m_dictionaryBK.Add(typeof(MouseKey)		 , bmpBack);
			configInfo.btnStr = "BUTTON_MOUSE";
			m_BtnMouse.InitBtn(configInfo , this);
			//多媒体
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/MULTIMEDIA/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/MULTIMEDIA/OVER", skinSet, curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/MULTIMEDIA/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , null , bmpDown , null);
			m_dictionaryBK.Add(typeof(MultimediaKey) , bmpBack);
			configInfo.btnStr = "BUTTON_MULTIMEDIA";
			m_BtnMulti.InitBtn(configInfo , this);
			//巨集
			m_bmpMacroOnce = PublicObj.GetImageFile("root/KEY_FUNC/MACRO/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/MACRO_TIME/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/MACRO_TIME/OVER", skinSet, curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/MACRO_TIME/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			disable = PublicObj.GetImageFile("root/KEY_FUNC/MACRO_TIME/DISABLE" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , disable , bmpDown , null);
			m_dictionaryBK.Add(typeof(MacroKey)		 , bmpBack);
			configInfo.btnStr = "BUTTON_MACRO";
			m_BtnMacro.InitBtn(configInfo , this);
			// 巨集演奏方式
			configInfo.btnStr = "BUTTON_PLAYBACK";
			m_BtnPlayback.InitBtn(configInfo , this);
			configInfo.btnStr = "BUTTON_PLAY_TIMES";
			m_BtnPlayTimes.InitBtn(configInfo , this);
			// The repeat count entered here is limited to 1 through 255, and each text change is
			// copied into the MacroKey by OnEditTextChanged.
			m_BtnPlayTimes.SetMinToMaxNumber(1 , 255);
            m_BtnPlayTimes.txtEdit.TextChanged+=OnEditTextChanged;

			// 巨集編輯區
			configInfo.btnStr = "BUTTON_MACRO_ADD";
			m_BtnMacro_Add.InitBtn(configInfo , this);
			configInfo.btnStr = "BUTTON_MACRO_DELETE";
			m_BtnMacro_Delete.InitBtn(configInfo , this);
			configInfo.btnStr = "BUTTON_MACRO_EDIT";
			m_BtnMacro_Edit.InitBtn(configInfo , this);
			//快捷鍵
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/SHORTCUTS/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/SHORTCUTS/OVER", skinSet, curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/SHORTCUTS/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , null , bmpDown , null);
			m_dictionaryBK.Add(typeof(ShortcutKey)	 , bmpBack);
			configInfo.btnStr = "BUTTON_SHORTCUTS";
			m_BtnShortcuts.InitBtn(configInfo , this);
			//啟動
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/LAUNCH/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/LAUNCH/OVER", skinSet, curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/LAUNCH/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , null , bmpDown , null);
			m_dictionaryBK.Add(typeof(LaunchKey)	 , bmpBack);
			configInfo.btnStr = "BUTTON_LAUNCH_SEL";
			m_BtnLaunchSel.InitBtn(configInfo , this);
			configInfo.btnStr = "BUTTON_LAUNCH";
			m_BtnLaunch.InitBtn(configInfo , this);
			configInfo.btnStr = "BUTTON_WEBSITE_SEL";
			m_BtnWebsiteSel.InitBtn(configInfo , this);			
			configInfo.btnStr = "BUTTON_WEBSITE";
			m_BtnWebsite.InitBtn(configInfo , this);
            m_BtnWebsite.txtEdit.TextChanged += OnEditTextChanged;

			//文字編輯
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/TEXT/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/TEXT/OVER" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/TEXT/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			disable = PublicObj.GetImageFile("root/KEY_FUNC/TEXT/DISABLE" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , disable , bmpDown , null);
			m_dictionaryBK.Add(typeof(TextKey)		 , bmpBack);
			configInfo.btnStr = "BUTTON_TEXT";
			m_BtnText.InitBtn(configInfo , this);
			configInfo.btnStr = "BUTTON_TEXT_ADD";
			m_BtnText_Add.InitBtn(configInfo , this);
			configInfo.btnStr = "BUTTON_TEXT_DELETE";
			m_BtnText_Delete.InitBtn(configInfo , this);
			configInfo.btnStr = "BUTTON_TEXT_EDIT";
			m_BtnText_Edit.InitBtn(configInfo , this);
			//DPI
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/DPI/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/DPI/OVER" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/DPI/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , null , bmpDown , null);
			m_dictionaryBK.Add(typeof(DpiKey)		 , bmpBack);
			configInfo.btnStr = "BUTTON_DPI";
			m_BtnDpi.InitBtn(configInfo , this);
            bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/DPI_STAGE/NORMAL", skinSet, curLang + @"Skins\KeyFunc\");
            bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/DPI_STAGE/OVER", skinSet, curLang + @"Skins\KeyFunc\");
            bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/DPI_STAGE/DOWN", skinSet, curLang + @"Skins\KeyFunc\");
            configInfo.SetBmp(bmpBack, bmpOver, bmpDown, null, bmpDown, null);
            configInfo.btnStr = "BUTTON_DPI_STAGE";
            m_BtnDpiStage.InitBtn(configInfo, this);

            configInfo.btnStr = "BUTTON_DPI_STAGE_LAB";
            m_BtnDpiStagelab.InitBtn(configInfo, this);

			//PROFILE SWITCH
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/PROFILE_SWITCH/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/PROFILE_SWITCH/OVER" , skinSet , curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/PROFILE_SWITCH/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , null , bmpDown , null);
			m_dictionaryBK.Add(typeof(ProfileSwitchKey)	 , bmpBack);
			configInfo.btnStr = "BUTTON_PROFILE_SWITCH";
			m_BtnProfileSwitch.InitBtn(configInfo , this);

			//狙撃鍵
			bmpBack = PublicObj.GetImageFile("root/KEY_FUNC/SNIPER/NORMAL" , skinSet , curLang + @"Skins\KeyFunc\");            
            bmpOver = PublicObj.GetImageFile("root/KEY_FUNC/SNIPER/OVER", skinSet, curLang + @"Skins\KeyFunc\");
			bmpDown = PublicObj.GetImageFile("root/KEY_FUNC/SNIPER/DOWN" , skinSet , curLang + @"Skins\KeyFunc\");
			configInfo.SetBmp(bmpBack , bmpOver , bmpDown , null , bmpDown , null);
			// Resets the node to KEY_ASSIGNMENT before the slider is initialized, because the
			// slider head below switches the template to SLIDER_HEAD.
			configInfo.xmlNode = xmlButton.SelectSingleNode("root/KEY_ASSIGNMENT");
			m_dictionaryBK.Add(typeof(SniperKey)	 , bmpBack);
			configInfo.btnStr = "SLIDER_SNIPER";
			configInfo.parent = this;
			m_SniperSlider.init(configInfo , false);

			BitmapBtn sliderHead = m_SniperSlider.ControlBar;
			bmpBack = PublicObj.GetImageFile("root/SLIDER_HEAD/NORMAL" , skinSet , curLang + @"Skins\");
			configInfo.SetBmp(bmpBack , null , null , null, null , null);
			configInfo.xmlNode = xmlButton.SelectSingleNode("root/SLIDER_HEAD");
			configInfo.parent = m_SniperSlider;
			// The slider head reuses the same template, now pointing at the SLIDER_HEAD node and
			// with the slider as its parent.
			sliderHead.InitBtn(configInfo , "BTN");
			
            //设置滑块的范围
			m_SniperSlider.MinSliderValue = 100;
            m_SniperSlider.MaxSliderValue = 8200;
		}
		
		/// <summary>
		/// Draws the key picture before the base painting so that it appears on top of the
		/// background image.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if(BmpKeyPic != null)
			{
				e.Graphics.DrawImage(BmpKeyPic , m_rectPic);
			}
			base.OnPaint (e);
		}

		/// <summary>
		/// Creates the single shared drop-down. Position, width and items are reset on every open
		/// by the Show/Set menu methods.
		/// </summary>
		private void InitMenu()
		{
			Font menuFont = new Font(this.Font.Name , 9F , FontStyle.Regular);
			// 所有提供選擇的功能表
			ddmMenuSelect = new DropDownMenu(new Rectangle(0 , 0 , m_BtnAssign.Width , 100) , 
				Color.FromArgb(42 , 42 , 42) , Color.FromArgb(0 , 0 , 0) , menuFont , 19 , 10);
			ddmMenuSelect.Click += MenuSelect_Click;
		}

		/// <summary>
		/// Hides the drop-down and clears its owner. It is called with null arguments from several
		/// places, since neither argument is used.
		/// </summary>
		private void ClickAutoEvent(object sender , EventArgs e)
		{
			if(ddmMenuSelect.Visible)
			{
				ddmMenuSelect.Visible = false;
				m_menuBtn = null;
			}
		}
		
		// 用來初始化設定
		private void PutAllSettingToControl()
		{
            // SwitchMainFunc already ends with RefreshSaveBtnStatus, so the state is recomputed
            // twice here.
            SwitchMainFunc();
			RefreshSaveBtnStatus();
		}

        /// <summary>
        /// Copies edits from the two text boxes into the current key. Each cast matches the key
        /// type for which SwitchMainFunc shows that box.
        /// </summary>
        private void OnEditTextChanged(object sender, EventArgs e)
        {
            if (m_BtnPlayTimes.txtEdit == sender)
            {
                // An empty box is skipped and leaves repeatTimes at its last value, so clearing
                // the field while retyping does not fail Convert.ToInt32.
                if (m_BtnPlayTimes.txtEdit.Text != string.Empty)
                {
                    MacroKey macroKey = (MacroKey)m_funcKey;
                    macroKey.repeatTimes = Convert.ToInt32(m_BtnPlayTimes.txtEdit.Text);
                }
            }
            else if (m_BtnWebsite.txtEdit == sender)
            {
                LaunchKey launchKey = (LaunchKey)m_funcKey;
                launchKey.webPath = m_BtnWebsite.txtEdit.Text;
            }
            RefreshSaveBtnStatus();
        }

		/// <summary>
		/// Called by m_keyRec when recording finishes. It replaces the key with a new KeyboardKey
		/// built from the recorded byte, so any earlier KeyboardKey object is dropped, and it keeps
		/// recording on for further keystrokes.
		/// </summary>
		private void EndEditKeyCode()
		{
			m_keyRec.IsRecord = true;
            m_funcKey = new KeyboardKey((Keys)m_keyRec.map);
			RefreshSaveBtnStatus();
		}
		
		/// <summary>
		/// Makes the controls reflect m_funcKey. The assign button shows the function group's name
		/// and icon, and each type-specific group of controls is shown only when m_funcKey is of
		/// that type, with its current values filled in. The background is then chosen, and the
		/// Save and edit-button states are refreshed.
		/// </summary>
		private void SwitchMainFunc()
		{
			XmlDocument skinSet = Main_Control.g_Setting.xmlSkinSet;
			string curLang = Main_Control.g_Setting.CurrentLangFolder;
			// icon
			XmlNode nodeIcon = skinSet.SelectSingleNode("root/KEY_ICON_SMALL");
			if (nodeIcon != null)
			{
				// The icon is looked up by the key's base name under KEY_ICON_SMALL. If that skin
				// node is missing, the assign button keeps its previous icon.
				Bitmap icon = PublicObj.GetImageFile(m_funcKey.GetBaseName(), nodeIcon, curLang + @"Skins\mouse icon\FuncIcon\");
				m_BtnAssign.BmpIcon = icon;
			}
			XmlDocument stringSet = Main_Control.g_Setting.xmlString;
			XmlNode node = stringSet.SelectSingleNode("root/BUTTONPAGE");
			string str = m_funcKey.GetBaseName();
			XmlNode btnSet = node.SelectSingleNode(str);
			m_BtnAssign.Text = btnSet.InnerText;
			// btnSet now holds the caption for the specific function. The same text is written to
			// the mouse, multimedia, profile-switch, DPI and shortcut buttons, and only the one
			// that matches the key type is made visible.
			str = m_funcKey.GetName();
			btnSet = node.SelectSingleNode(str);
			bool isVisible = (m_funcKey is KeyboardKey);
			m_keyRec.IsVisible = isVisible;
			m_keyRec.IsRecord = isVisible;
			if(m_funcKey is KeyboardKey)
			{
				KeyboardKey keyboard = (KeyboardKey)m_funcKey;
				// Gives the recorder the key that is already assigned, so it shows that key as its
				// current value.
				m_keyRec.map = Convert.ToByte(keyboard.map);
			}
			m_BtnMouse.Text = btnSet.InnerText;
			m_BtnMouse.Visible = (m_funcKey is MouseKey);
			m_BtnMulti.Text = btnSet.InnerText;
			m_BtnMulti.Visible = (m_funcKey is MultimediaKey);
			m_BtnProfileSwitch.Text = btnSet.InnerText;
			m_BtnProfileSwitch.Visible = (m_funcKey is ProfileSwitchKey);
			isVisible = m_funcKey is SniperKey;
			m_SniperSlider.Visible = isVisible;
			if (isVisible)
			{
				SniperKey sKey = m_funcKey as SniperKey;
				m_SniperSlider.Value = sKey.SliderValue;
			}
			isVisible = m_funcKey is LaunchKey;
			
			if (isVisible)
			{
				LaunchKey launch = m_funcKey as LaunchKey;
				if (launch.func == (byte)LaunchKey.FuncTypes.LaunchProgram)
				{
					m_BtnLaunchSel.IsSelected = true;
					m_BtnWebsiteSel.IsSelected = false;
				}
				else
				{
					m_BtnLaunchSel.IsSelected = false;
					m_BtnWebsiteSel.IsSelected = true;
				}
				m_BtnLaunch.Text = launch.launchPath;
				// The tooltip is set only when it differs, which avoids resetting it on every
				// refresh.
				if(this.toolTip1.GetToolTip(m_BtnLaunch) != m_BtnLaunch.Text)
				{
					this.toolTip1.SetToolTip(m_BtnLaunch,m_BtnLaunch.Text);
				}
				m_BtnWebsite.txtEdit.Text  = launch.webPath;
			}
			m_BtnLaunchSel.Visible = isVisible;
			m_BtnLaunch.Visible = isVisible;
			m_BtnWebsiteSel.Visible = isVisible;
			m_BtnWebsite.Visible = isVisible;
			isVisible = m_funcKey is TextKey;
			m_BtnText.Visible = isVisible;
			if (isVisible)
			{
				TextKey textKey = (TextKey)m_funcKey;
				m_BtnText.Text = textKey.textName;
			}
			m_BtnText_Add.Visible = isVisible;
			m_BtnText_Delete.Visible = isVisible;
			m_BtnText_Edit.Visible = isVisible;
			isVisible = m_funcKey is DpiKey;
			m_BtnDpi.Text = btnSet.InnerText;
			m_BtnDpi.Visible = isVisible;
			if (isVisible)
			{
				DpiKey dpiKey = (DpiKey)m_funcKey;
                m_BtnDpiStage.Text = dpiKey.Stage.ToString();
				//因為service要求DPI switch功能不作變更,所以還是用Direct DPI Change那個替代輸入dpi stage欄位

                if (dpiKey.func == (byte)DpiKey.FuncTypes.DirectDpiChange)
                {
                    m_BtnDpiStagelab.Visible = true;
                    m_BtnDpiStage.Visible = true;
                }
                else
                {
                    m_BtnDpiStagelab.Visible = false;
                    m_BtnDpiStage.Visible = false;
                }
            }
            else
            {
                m_BtnDpiStagelab.Visible = false;
                m_BtnDpiStage.Visible = false;
            }
			isVisible = m_funcKey is MacroKey;
			bool isPlayTimes = false;
			if (isVisible)
			{
				MacroKey macroKey = (MacroKey)m_funcKey;
				m_BtnPlayback.Text = MacroKey.GetPlayBackName(macroKey.playType);
				// true for every playback mode except PlayMultiTimes. In that case the
				// repeat-count box is hidden and the alternate background is used.
				isPlayTimes = macroKey.playType != MacroKey.PlaybackType.PlayMultiTimes;
				m_BtnPlayTimes.Visible = !isPlayTimes;
				m_BtnPlayTimes.txtEdit.Text = (macroKey.repeatTimes).ToString();
				m_BtnMacro.Text = macroKey.macroName;
			}
			else
			{
				m_BtnPlayTimes.Visible = false;
			}
			m_BtnMacro.Visible = isVisible;
			m_BtnPlayback.Visible = isVisible;
			m_BtnMacro_Add.Visible = isVisible;
			m_BtnMacro_Delete.Visible = isVisible;
			m_BtnMacro_Edit.Visible = isVisible;
			m_BtnShortcuts.Text = btnSet.InnerText;
			m_BtnShortcuts.Visible = (m_funcKey is ShortcutKey);
			// Example: a MacroKey in PlayMultiTimes mode gets its dictionary background, which
			// includes the repeat-count area, while any other macro mode gets m_bmpMacroOnce.
			if(isPlayTimes)
			{
				BackgroundImage = m_bmpMacroOnce;
			}
			else
			{
				BackgroundImage = m_dictionaryBK[m_funcKey.GetType()];
			}
			RefreshSaveBtnStatus();
		}

		/// <summary>
		/// Save is disabled while the required data is missing: no recorded key, an empty program
		/// path or web address for the selected launch mode, or an empty macro or text name. Other
		/// key types can always be saved. A LaunchKey whose func is neither launch mode leaves
		/// Save's state unchanged.
		/// </summary>
		private void RefreshSaveBtnStatus()
		{
			if(m_funcKey is KeyboardKey)
			{
				KeyboardKey key = m_funcKey as KeyboardKey;
				m_BtnSave.IsDisabled = (key.map == Keys.None);
			}
			else if(m_funcKey is LaunchKey)
			{
				LaunchKey key = m_funcKey as LaunchKey;
				if (key.func == (byte)LaunchKey.FuncTypes.LaunchProgram)
				{
					m_BtnSave.IsDisabled = (key.launchPath.Length <= 0);
				}
				else if (key.func == (byte)LaunchKey.FuncTypes.LaunchWebsite)
				{
					m_BtnSave.IsDisabled = (key.webPath.Length <= 0);
				}
			}
			else if(m_funcKey is MacroKey)
			{
				MacroKey key = m_funcKey as MacroKey;
				m_BtnSave.IsDisabled = (key.macroName.Length <= 0);
				FileManage files = Main_Control.g_Setting.m_MacroManage;
				// Delete and Edit need a selected name and more than one file in the list. With a
				// single file, for example, both stay disabled, so the last file cannot be removed
				// from here.
				if ((files.fileList.Count <= 1) || (m_BtnMacro.Text == string.Empty))
				{
					m_BtnMacro_Delete.IsDisabled = true;
					m_BtnMacro_Edit.IsDisabled = true;
				}
				else
				{
					m_BtnMacro_Delete.IsDisabled = false;
					m_BtnMacro_Edit.IsDisabled = false;
				}
			}
			else if(m_funcKey is TextKey)
			{
				TextKey key = m_funcKey as TextKey;
				m_BtnSave.IsDisabled = (key.textName.Length <= 0);
				FileManage files = Main_Control.g_Setting.m_TextManage;
				if ((files.fileList.Count <= 1) || (m_BtnText.Text == string.Empty))
				{
					m_BtnText_Delete.IsDisabled = true;
					m_BtnText_Edit.IsDisabled = true;
				}
				else
				{
					m_BtnText_Delete.IsDisabled = false;
					m_BtnText_Edit.IsDisabled = false;
				}
			}
			else
			{
				m_BtnSave.IsDisabled = false;
			}
		}

		/// <summary>
		/// Single click handler for every skinned button, dispatched by comparing sender with each
		/// button field.
		/// </summary>
		private void Btn_MouseClick(object sender, MouseEventArgs e)
		{
			// If the drop-down is open, it is closed and its owner cleared before the click is
			// handled.
			ClickAutoEvent(null , null);
			if (sender == m_CloseBtn)
			{
				m_keyRec.IsRecord = false;
				Close();
			}
			else if (sender == m_BtnSave)
			{
				Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;
				Struct.ProfileData profileData = Main_Control.g_Setting.profileData;
				// A profile-switch assignment can only be saved once profile switching is enabled.
				// Otherwise a ProfEnable dialog is shown and the form still closes, without
				// setting OK.
				if (funcKey is ProfileSwitchKey)
				{
					if (!profileData.enableProfileSwitch)
					{
                        ProfEnable profEnableDlg = new ProfEnable();
                        profEnableDlg.ShowDialog(this);
					}
					else
					{
						if (funcKey is LaunchKey)
						{
							LaunchKey launchKey = funcKey as LaunchKey;
							launchKey.webPath = m_BtnWebsite.txtEdit.Text;
						}
						m_keyRec.IsRecord = false;
						DialogResult = DialogResult.OK;
					}
				}
				else
				{
					if (funcKey is LaunchKey)
					{
						LaunchKey launchKey = funcKey as LaunchKey;
						launchKey.webPath = m_BtnWebsite.txtEdit.Text;
					}
					m_keyRec.IsRecord = false;
					DialogResult = DialogResult.OK;
				}
				Close();
			}
			else if (sender == m_BtnCancel)
			{
				m_keyRec.IsRecord = false;
				Close();
			}
			else if (sender == m_BtnAssign)
			{
				// The assign button opens the list of function groups; the other picker buttons
				// open the sub-functions or files of the current group.
				ShowFuncMenu((BitmapBtn)sender);
			}
			else if (m_BtnMouse == sender)
			{
				SetBtnSubFunMenu(m_BtnMouse , new MouseKey());
			}
			else if (m_BtnDpi == sender)
			{
				SetBtnSubFunMenu(m_BtnDpi , new DpiKey());
			}
			else if (m_BtnMulti == sender)
			{
				SetBtnSubFunMenu(m_BtnMulti , new MultimediaKey());
			}
			else if (m_BtnProfileSwitch == sender)
			{
				SetBtnSubFunMenu(m_BtnProfileSwitch , new ProfileSwitchKey());
			}
			else if (m_BtnMacro == sender)
			{
				SetBtnSubFunMenu(m_BtnMacro , new MacroKey());
			}
			else if (m_BtnText == sender)
			{
				SetBtnSubFunMenu(m_BtnText , new TextKey());
			}
			else if (m_BtnPlayback == sender)
			{
				SetPlayBackMenu(m_BtnPlayback);
			}
			else if (m_BtnShortcuts == sender)
			{
				SetBtnSubFunMenu(m_BtnShortcuts , new ShortcutKey());
			}
			else if (m_BtnLaunch == sender)
			{
				// Program path selection goes through a file dialog and is not typed in.
				SelectFile();
			}
			else if (m_BtnLaunchSel == sender)
			{
				// Switches the LaunchKey between program and website mode and refreshes, so that
				// Save's enabled state follows the field the new mode requires.
				LaunchKey launch = m_funcKey as LaunchKey;
				launch.func = (byte)LaunchKey.FuncTypes.LaunchProgram;
				PutAllSettingToControl();
			}
			else if (m_BtnWebsiteSel == sender)
			{
				LaunchKey launch = m_funcKey as LaunchKey;
				launch.func = (byte)LaunchKey.FuncTypes.LaunchWebsite;
				PutAllSettingToControl();
			}
			else if (m_BtnDpiStage == sender)
			{
				SetDpiStageMenu(m_BtnDpiStage);
			}
			//巨集編輯區 切換設定頁
			else if (m_BtnMacro_Add == sender)
			{
				// Add and Edit do not open an editor here. They set a change flag on the current
				// mode's custom data and close the form without setting OK.
				Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;
				Struct.CustomizeData cust = modeData.custData;
				cust.changeUpdate.Add = true;
				Close();
			}
			else if (m_BtnMacro_Delete == sender)
			{
				Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;
				Struct.CustomizeData cust = modeData.custData;
				Struct.FileManage files = Main_Control.g_Setting.m_MacroManage;
				string willDelFile = m_BtnMacro.Text;
				if (willDelFile != "")
				{
					WarnPopDlg warnPopDlg = new WarnPopDlg("DELETE_WARN_DLG");
					if (warnPopDlg.ShowDialog(this) == DialogResult.OK)
					{
						// DelFile returns the index of a file to select next, or -1 when none
						// remains. The deleted name is then reported to the macro panel, the key
						// is pointed at the new selection, and its ID is recomputed from that
						// file's path.
						int index = files.DelFile(willDelFile);
						if (index != -1)
						{
							m_BtnMacro.Text = files.GetNameByIndex(index);
						}
						else
						{
							m_BtnMacro.Text = "";
						}
						Main_Control.hid.m_MainUI.pnlMacro.CheckMacroExist(false , willDelFile);
						MacroKey macroKey = (MacroKey)m_funcKey;
						macroKey.macroName = m_BtnMacro.Text;
						MacroDocument macroDoc = new MacroDocument();
						FileManage macroMgr = Main_Control.g_Setting.m_MacroManage;
						macroDoc.FullFilePathName = macroMgr.GetNamePath(m_BtnMacro.Text);
						macroKey.iID = macroDoc.GetCreateID();
						RefreshSaveBtnStatus();
					}
				}
			}
			else if (m_BtnMacro_Edit == sender)
			{
				Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;
				Struct.CustomizeData cust = modeData.custData;
				cust.changeUpdate.Edit = true;
				Close();
			}
			//文字編輯區
			else if (m_BtnText_Add == sender)
			{
				Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;
				Struct.CustomizeData cust = modeData.custData;
				cust.changeUpdate.Add = true;
				Close();
			}
			else if (m_BtnText_Delete == sender)
			{
				Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;
				Struct.CustomizeData cust = modeData.custData;
				Struct.FileManage files = Main_Control.g_Setting.m_TextManage;
				string willDelFile = m_BtnText.Text;
				if (willDelFile != "")
				{
					WarnPopDlg warnPopDlg = new WarnPopDlg("DELETE_WARN_DLG");
					if (warnPopDlg.ShowDialog(this) == DialogResult.OK)
					{
						int index = files.DelFile(willDelFile);
						if (index != -1)
						{
							m_BtnText.Text = files.GetNameByIndex(index);
						}
						else
						{
							m_BtnText.Text = "";
						}
						// Passing true tells the macro panel's check that a text file was deleted;
						// the macro branch above passes false.
						Main_Control.hid.m_MainUI.pnlMacro.CheckMacroExist(true , willDelFile);
						TextKey textKey = (TextKey)m_funcKey;
						textKey.textName = m_BtnText.Text;
						TextDocument textDoc = new TextDocument();
						FileManage textMgr = Main_Control.g_Setting.m_TextManage;
						textDoc.FullFilePathName = textMgr.GetNamePath(m_BtnText.Text);
						textKey.iID = textDoc.GetCreateID();
						RefreshSaveBtnStatus();
					}
				}
			}
			else if (m_BtnText_Edit == sender)
			{
				Struct.ModeData modeData = Main_Control.g_Setting.currentModeData;
				Struct.CustomizeData cust = modeData.custData;
				cust.changeUpdate.Edit = true;
				Close();
			}
		}
		
		/// <summary>
		/// The first filter lists .exe files, the second every file. Cancelling changes nothing.
		/// </summary>
		private void SelectFile()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "All files (*.exe)|*.exe|All files (*.*)|*.*";
			dlg.FilterIndex = 1;
			dlg.RestoreDirectory = true;
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				LaunchKey launch = m_funcKey as LaunchKey;
				launch.launchPath = dlg.FileName;
				PutAllSettingToControl();
			}
			// The dialog is disposed whether or not a file was chosen.
			dlg.Dispose();
		} 
				
		//功能按鈕點到之後顯示可以選擇的功能
		private void ShowFuncMenu(BitmapBtn btn)
		{
			// A second call while this button still owns the menu closes it instead of reopening
			// it.
			if (m_menuBtn == btn)
			{
				ClickAutoEvent(null , null);
				return;
			}
			m_menuBtn = btn;
			Rectangle rectBtn = new Rectangle(btn.Left , btn.Top , btn.Width , btn.Height);
			// The drop-down is placed in screen coordinates, directly below the button and as wide
			// as it.
			rectBtn = RectangleToScreen(rectBtn);
			ddmMenuSelect.Left = rectBtn.Left;
			ddmMenuSelect.Top = rectBtn.Top + rectBtn.Height;
			ddmMenuSelect.Width = rectBtn.Width;
			ddmMenuSelect.Items.Clear();
			// 放要選擇的功能
			SetMainMenu((byte)FuncGroup.UnDefine);
			SetMainMenu((byte)FuncGroup.KeyboardFunc);
			SetMainMenu((byte)FuncGroup.MouseFunc);
			SetMainMenu((byte)FuncGroup.MultimediaFunc);
			SetMainMenu((byte)FuncGroup.MacroFunc);
			SetMainMenu((byte)FuncGroup.ShortcutFunc);
			SetMainMenu((byte)FuncGroup.LaunchFunc);
            SetMainMenu((byte)FuncGroup.ProfileSwitch);
			SetMainMenu((byte)FuncGroup.TextFunc);
			SetMainMenu((byte)FuncGroup.DpidownFunc);
			SetMainMenu((byte)FuncGroup.Sniper);
			SetMainMenu((byte)FuncGroup.Disable);

			int itemCount = ddmMenuSelect.Items.Count;
			// Up to 17 rows are shown at once; for example 12 items show 12 rows, while 20 items
			// show 17 rows.
			if (itemCount <= 17)
			{
				ddmMenuSelect.ShowItemCount = itemCount;
			}
			else
			{
				ddmMenuSelect.ShowItemCount = 17;
			}
			ddmMenuSelect.Visible = true;
		}
		
		// 設定可選擇功能表的說明及圖示
		private void SetMainMenu(byte byFunc)
		{
			// Adds one function-group entry: a caption from BUTTONPAGE, an icon from
			// KEY_ICON_SMALL, both looked up by the derived key's GetName, and that key's func as
			// the value.
			XmlDocument stringSet = Main_Control.g_Setting.xmlString;
			XmlNode node = stringSet.SelectSingleNode("root/BUTTONPAGE");
			// Creates a temporary key object only to read its name and func; the object itself is
			// not kept.
			BtnKey btnKey = BtnKey.GetDeriveObj(byFunc);
			string str = btnKey.GetName();
			XmlNode btnSet = node.SelectSingleNode(str);
			ListItem item = new ListItem();
			item.name = btnSet.InnerText;
			item.value = btnKey.func;
			XmlDocument skinSet = Main_Control.g_Setting.xmlSkinSet;
			string curLang = Main_Control.g_Setting.CurrentLangFolder;
			node = skinSet.SelectSingleNode("root/KEY_ICON_SMALL");
			Bitmap icon = PublicObj.GetImageFile(btnKey.GetName() , node , curLang + @"Skins\mouse icon\FuncIcon\");
			item.icon = icon;
			ddmMenuSelect.Items.Add(item);
		}
		//巨集 滑鼠點擊顯示可以選擇的子功能
		private void SetBtnSubFunMenu(BitmapBtn btn , BtnKey key)
		{
			// Fills the menu for the button's sub-choices. Macro and text pickers list file names
			// as plain strings, and the other pickers list one ListItem per FuncTypes value of the
			// given key type. The key passed in is a fresh object used only to look up captions,
			// so m_funcKey is not changed here.
			if (m_menuBtn == btn)
			{
				ClickAutoEvent(null , null);
				return;
			}
			m_menuBtn = btn;
			Rectangle rectBtn = new Rectangle(btn.Left , btn.Top , btn.Width , btn.Height);
			rectBtn = RectangleToScreen(rectBtn);
			ddmMenuSelect.Left = rectBtn.Left;
			ddmMenuSelect.Top = rectBtn.Top + rectBtn.Height;
			ddmMenuSelect.Width = rectBtn.Width;
			ddmMenuSelect.Items.Clear();
			if (key is MacroKey)
			{
				FillFileMenu(btn , Main_Control.g_Setting.m_MacroManage);
			}
			else if (key is TextKey)
			{
				FillFileMenu(btn , Main_Control.g_Setting.m_TextManage);
			}
			else
			{
				XmlDocument stringSet = Main_Control.g_Setting.xmlString;
				XmlNode node = stringSet.SelectSingleNode("root/BUTTONPAGE");
				Array typeValues = null;
				// A key type not listed here leaves typeValues null.
				if (key is DefaultKey)
				{
					typeValues = Enum.GetValues(typeof(DefaultKey.FuncTypes));
				}
				else if (key is MouseKey)
				{
					typeValues = Enum.GetValues(typeof(MouseKey.FuncTypes));
				}
				else if (key is MultimediaKey)
				{
					typeValues = Enum.GetValues(typeof(MultimediaKey.FuncTypes));
				}
				else if (key is ShortcutKey)
				{
					typeValues = Enum.GetValues(typeof(ShortcutKey.FuncTypes));
				}
				else if (key is LaunchKey)
				{
					typeValues = Enum.GetValues(typeof(LaunchKey.FuncTypes));
				}
				else if (key is DisableKey)
				{
					typeValues = Enum.GetValues(typeof(DisableKey.FuncTypes));
				}
				else if (key is DpiKey)
				{
					typeValues = Enum.GetValues(typeof(DpiKey.FuncTypes));
				}
				else if (key is SniperKey)
				{
					typeValues = Enum.GetValues(typeof(SniperKey.FuncTypes));
				}
				else if (key is ProfileSwitchKey)
				{
					typeValues = Enum.GetValues(typeof(ProfileSwitchKey.FuncTypes));
				}
				// When an enum has more than one value its first value is skipped. For example, an
				// enum with three values yields two items (the second and third values), while an
				// enum with a single value keeps it.
				int iCount=0;
				foreach (var typeValue in typeValues)
				{
					iCount++;
					if ((typeValues.GetLength(0) <= 1 ) ||	// 如果列舉超過一個要排除 undefine
						(iCount != 1))
					{
						// func is set on the temporary key so that GetName returns the caption of
						// this value.
						key.func = Convert.ToByte(typeValue);
						string str = key.GetName();
						XmlNode btnSet = node.SelectSingleNode(str);
						ListItem item = new ListItem();
						item.name = btnSet.InnerText;
						item.value = key.func;
						ddmMenuSelect.Items.Add(item);
					}
				}
			}
			int itemCount = ddmMenuSelect.Items.Count;
			if (itemCount <= 17)
			{
				ddmMenuSelect.ShowItemCount = itemCount;
			}
			else
			{
				ddmMenuSelect.ShowItemCount = 17;
			}
			// An empty list, such as when the only file is the current one, leaves the menu closed
			// and clears its owner, so the next click opens it again.
			if (itemCount <= 0)
			{
				m_menuBtn = null;
				ddmMenuSelect.Visible = false;
			}
			else
			{
				ddmMenuSelect.Visible = true;
			}
			// Refreshed here because FillFileMenu may have re-read the file list that the Delete
			// and Edit states depend on.
			RefreshSaveBtnStatus();
		}
		
		private void FillFileMenu(BitmapBtn btn , FileManage fileManage)
		{
			// Re-reads the file list from disk before building the menu, so files that were added
			// or removed elsewhere appear.
			fileManage.GetFiles();
			ddmMenuSelect.Items.Clear();
			for (int i = 0 ; i < fileManage.fileList.Count ; i++)
			{
				string str = (string)fileManage.fileList[i];
				// 不能與現在的一樣
				if (str != btn.Text)
				{
					// Entries are plain strings rather than ListItems, which sends the selection
					// to MenuSelect_Click's string branch. The name already on the button is left
					// out, so reselecting it is not offered.
					ddmMenuSelect.Items.Add(str);
				}
			}
		}
		// 巨集演奏方式
		private void SetPlayBackMenu(BitmapBtn btn)
		{
			// Lists every PlaybackType with its display name; the value is the enum's integer
			// value.
			if (m_menuBtn == btn)
			{
				ClickAutoEvent(null , null);
				return;
			}
			m_menuBtn = btn;
			Rectangle rectBtn = new Rectangle(btn.Left , btn.Top , btn.Width , btn.Height);
			rectBtn = RectangleToScreen(rectBtn);
			ddmMenuSelect.Left = rectBtn.Left;
			ddmMenuSelect.Top = rectBtn.Top + rectBtn.Height;
			ddmMenuSelect.Width = rectBtn.Width;
			ddmMenuSelect.Items.Clear();
			Array typeValues;
			typeValues = Enum.GetValues(typeof(MacroKey.PlaybackType));
			foreach (MacroKey.PlaybackType type in typeValues)
			{
				string str = MacroKey.GetPlayBackName(type);
				ListItem item = new ListItem();
				item.name = str;
				item.value = (int)type;
				ddmMenuSelect.Items.Add(item);
			}
			int itemCount = ddmMenuSelect.Items.Count;
			if (itemCount <= 17)
			{
				ddmMenuSelect.ShowItemCount = itemCount;
			}
			else
			{
				ddmMenuSelect.ShowItemCount = 17;
			}
			ddmMenuSelect.Visible = true;
		}
		
		private void SetDpiStageMenu(BitmapBtn btn)
		{
			if (m_menuBtn == btn)
			{
				ClickAutoEvent(null , null);
				return;
			}
			m_menuBtn = btn;
			Rectangle rectBtn = new Rectangle(btn.Left , btn.Top , btn.Width , btn.Height);
			rectBtn = RectangleToScreen(rectBtn);
			ddmMenuSelect.Left = rectBtn.Left;
			ddmMenuSelect.Top = rectBtn.Top + rectBtn.Height;
			ddmMenuSelect.Width = rectBtn.Width;
			ddmMenuSelect.Items.Clear();
            // A temporary DpiKey is used only for its StageTypesAry entries, which are added to
            // the menu directly.
            DpiKey dpi = new DpiKey();
            for (int i = 0; i < dpi.StageTypesAry.Length;i++ )
            {
                ListItem item = new ListItem();
                item.name = dpi.StageTypesAry[i].ToString();
                item.value = i;
                ddmMenuSelect.Items.Add(dpi.StageTypesAry[i]);
            }
                        
			int itemCount = ddmMenuSelect.Items.Count;
			if (itemCount <= 17)
			{
				ddmMenuSelect.ShowItemCount = itemCount;
			}
			else
			{
				ddmMenuSelect.ShowItemCount = 17;
			}
			ddmMenuSelect.Visible = true;
		}
		
		/// <summary>
		/// Applies the chosen item according to m_menuBtn and then refreshes every control.
		/// ListItem values carry a function or playback code, and string items carry a file name or
		/// a DPI stage.
		/// </summary>
		private void MenuSelect_Click(object sender , EventArgs e)
		{
			ddmMenuSelect.Visible = false;
			object selObj = ddmMenuSelect.SelectedItemObj;
			if (selObj is ListItem)
			{
				ListItem item = selObj as ListItem;
				// The value is cast to byte, so it has to fit the func field's range.
				byte byFunc = (byte)item.value;
				if (m_BtnAssign == m_menuBtn)
				{
					// Choosing a group replaces the whole key with a new derived object, and
					// NextFunc is called on it before display, so settings from the previous type
					// are not carried over.
					m_funcKey = BtnKey.GetDeriveObj(byFunc);
					m_funcKey.NextFunc();
				}
				else if (m_BtnMouse == m_menuBtn)
				{
					m_funcKey.func = byFunc;
				}
				else if (m_BtnMulti == m_menuBtn)
				{
					m_funcKey.func = byFunc;
				}
				else if (m_BtnProfileSwitch == m_menuBtn)
				{
					m_funcKey.func = byFunc;
				}
				else if (m_BtnShortcuts == m_menuBtn)
				{
					m_funcKey.func = byFunc;
				}
				else if (m_BtnPlayback == m_menuBtn)
				{
					MacroKey macroKey = (MacroKey)m_funcKey;
					macroKey.playType = (MacroKey.PlaybackType)byFunc;
				}
				else if (m_BtnDpi == m_menuBtn)
				{
					m_funcKey.func = byFunc;
				}
				PutAllSettingToControl();
			}
			else if (selObj is string)
			{
				string str = selObj as string;
				if (m_BtnMacro == m_menuBtn)
				{
					MacroKey macroKey = (MacroKey)m_funcKey;
					macroKey.macroName = str;
					MacroDocument macroDoc = new MacroDocument();
					FileManage macroMgr = Main_Control.g_Setting.m_MacroManage;
					macroDoc.FullFilePathName = macroMgr.GetNamePath(str);
					// The key stores both the chosen name and an ID read from the matching file,
					// which is resolved through the manager's path lookup.
					macroKey.iID = macroDoc.GetCreateID();
				}
				else if (m_BtnText == m_menuBtn)
				{
					TextKey textKey = (TextKey)m_funcKey;
					textKey.textName = str;
					TextDocument textDoc = new TextDocument();
					FileManage textMgr = Main_Control.g_Setting.m_TextManage;
					textDoc.FullFilePathName = textMgr.GetNamePath(str);
					textKey.iID = textDoc.GetCreateID();
				}
				else if (m_BtnDpiStage == m_menuBtn)
				{
					DpiKey dpiKey = (DpiKey)m_funcKey;
                    // The chosen text is parsed as an integer, so it has to be numeric.
                    dpiKey.Stage = int.Parse(str);
				}
				PutAllSettingToControl();
			}
			// Cleared after every selection so that the next click on any picker opens a fresh
			// menu.
			m_menuBtn = null;
		}
		
		/// <summary>
		/// Drags the borderless form with the left button. For example, grabbed at (10,10) and
		/// moved to (15,12), the form shifts by (5,2), which brings the cursor back over the grab
		/// point.
		/// </summary>
		private void Control_MouseMove(object sender , MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				if(isFirst == true)
				{
					isFirst = false;
					firstMouseX = e.X;
					firstMouseY = e.Y;
				}
				else
				{
					// Moving only on alternate events skips the move event that the form's own
					// relocation produces, and releasing the button resets isFirst for the next
					// drag.
					if(toBlock == false)
						Location = new Point(Location.X + e.X - firstMouseX , Location.Y + e.Y - firstMouseY);
					toBlock = !toBlock;
				}
			}
			else
			{
				isFirst = true;
			}
		}

		/// <summary>
		/// Disposes the designer container when one exists, then lets the base Form release its own
		/// resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer setup: a 282×255 client area with no border, because the skin supplies the
		/// frame and the close button.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new SizeF(8F, 15F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(282, 255);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "KeyAssign";
			this.Text = "KeyAssign";
			this.ResumeLayout(false);
		}
		#endregion
	}
}

/*
 * Builds and runs the main window of a mouse configuration tool: a skinned, borderless-style form
 * with title buttons, five tab buttons and lazily created panels that show and edit the current
 * mode's data. The shared settings object g_Setting supplies skins, strings and profile data, and
 * raises DataEvent, which the panels and this form subscribe to. The static hid object is the link
 * to the device; closing, applying and restart handling all go through it, so it must be assigned
 * before the form is used. CloseUI compares the device's saved data with the current profile file
 * and only asks to write firmware when they differ.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using GARREVEX;
using GARREVEX.DLL;
using App;
using App.Popup;
using App.Struct;
using App.Hid;

namespace App
{
    public class Main_Control : Form
    {
        /// <summary>
        /// Settings, skin XML and profile data shared by the whole program; created once when the
        /// class is first used.
        /// </summary>
        public static readonly ZalleRa g_Setting = new ZalleRa();
        /// <summary>
        /// Stays null until assigned from outside; WndProc, OnRefreshSetting, CloseUI,
        /// CreateSubPanel and RunApplyProcess all dereference it.
        /// </summary>
        public static HidProcess hid = null;

        private System.ComponentModel.IContainer components = null;

        public Main_Control()
        {
            // Runs first, so the Name and Text it sets are overwritten a few lines below.
            this.InitializeComponent();
            Icon = new System.Drawing.Icon(g_Setting.CurrentFolder + "logo.ico");
            // Tooltip timings are in milliseconds: shown for 5 s, after 0.1 s of hovering.
            this.toolTip1.AutoPopDelay = 5000;
            this.toolTip1.InitialDelay = 100;
            this.toolTip1.ReshowDelay = 100;
            this.toolTip1.ShowAlways = true;
            // Double buffering with all painting in WM_PAINT lets the skin bitmaps draw without
            // flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
            this.Text = this.Name = "G.SKILL RIPJAWS MX780";

#region init Skin
            // Must run before SetAutoEvent and before any record-status event, because it creates
            // m_BtnTab, which ChangeRecordStatus loops over.
            LoadSkin();
#endregion
            KBHook.RecordStatusChange += new EventHandler(this.ChangeRecordStatus);
            // Wires drag and click forwarding into whatever Panel, Form or BitmapBtn children
            // exist now; panels created later are wired in CreateSubPanel.
            SetAutoEvent(this);
            // Memory is flushed every 15000 ms, i.e. every 15 seconds, for as long as the form
            // lives; Close disposes the timer.
            Garbage.Interval=15000;
            Garbage.Tick+=new EventHandler(Garbage_Tick);
            Garbage.Start();
        }

        private void Garbage_Tick(object Sender, EventArgs e)
        {
            FlushMemory();
        }

        public static void GarbageCollect()
        {
            // Collecting, waiting for finalizers and collecting again also reclaims objects that
            // only became unreachable once their finalizers ran.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        public static void FlushMemory()
        {
            GarbageCollect();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Only on NT-family Windows does the code set a minimum working-set size, here 5,
                // on the current process.
                Process.GetCurrentProcess().MinWorkingSet = (IntPtr)(5);
            }
        }

        protected override void WndProc(ref Message m)
        {
            const int WM_CLOSE = 0x10;
            // WM_CLOSE (0x10) is reported to hid as the UI closing before the default handling
            // closes the window.
            if (m.Msg == WM_CLOSE)
            {
                hid.OnOpenUI(false);
            }
            base.WndProc(ref m);
        }

#region public
        public void ShowUI()
        {
            // Called from another thread, it re-enters itself on the UI thread through Invoke and
            // returns, so the window changes below always run on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(ShowUI), null);
                return;
            }
            // Restores the window if it was minimized, then raises and focuses it.
            this.WindowState = FormWindowState.Normal;
            this.TopLevel = true;
            this.BringToFront();
            this.Activate();
        }

        /// <summary>
        /// Each panel's handler is removed before the form is disposed, so DataEvent no longer
        /// reaches disposed panels; the record-status handler and the memory timer go too. A fresh delegate removes the old one because delegates compare
        /// equal by target and method.
        /// </summary>
        public virtual void Close()
        {
            // The same marshalling as ShowUI: unhooking and disposing must happen on the UI thread
            // that owns the form.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(Close), null);
                return;
            }
            if (pnlProfile != null)
            {
                g_Setting.DataEvent -= new EventHandler(pnlProfile.PutAllSetting);
            }
            if (pnlCustomize != null)
            {
                g_Setting.DataEvent -= new EventHandler(pnlCustomize.PutAllSetting);
            }
            if(pnlSetting != null)
            {
                g_Setting.DataEvent -= new EventHandler(pnlSetting.PutAllSetting);
            }
            if (pnlLighting != null)
            {
                g_Setting.DataEvent -= new EventHandler(pnlLighting.PutAllSetting);
            }
            if (pnlMacro != null)
            {
                g_Setting.DataEvent -= new EventHandler(pnlMacro.PutAllSetting);
            }
            if (pnlEffect != null)
            {
                g_Setting.DataEvent -= new EventHandler(pnlEffect.PutAllSetting);
            }

            // This handler may already have removed itself in OnRefreshSetting; removing a
            // delegate that is not in the list leaves the event unchanged.
            g_Setting.DataEvent -= new EventHandler(this.OnRefreshSetting);
            KBHook.RecordStatusChange -= new EventHandler(this.ChangeRecordStatus);
            // The timer is disposed before the form so Garbage_Tick no longer fires on a disposed
            // form.
            Garbage.Dispose();
            this.Hide();
            base.Dispose();
        }
#endregion

#region private
        private void LoadSkin()
        {
            Bitmap bmpRegion, bmpNormal, bmpOver, bmpDown, bmpDisable;
            System.Xml.XmlDocument xmlSkinSet = g_Setting.xmlSkinSet;

            // Every main-window bitmap is read from the Skins folder under the current language
            // folder, so each language can have its own skin.
            bmpNormal = PublicObj.GetImageFile("root/MAIN/NORMAL", xmlSkinSet, g_Setting.CurrentLangFolder + "Skins\\");
            bmpOver = PublicObj.GetImageFile("root/MAIN/OVER", xmlSkinSet, g_Setting.CurrentLangFolder + "Skins\\");
            bmpDown = PublicObj.GetImageFile("root/MAIN/DOWN", xmlSkinSet, g_Setting.CurrentLangFolder + "Skins\\");
            bmpDisable = PublicObj.GetImageFile("root/MAIN/DISABLE", xmlSkinSet, g_Setting.CurrentLangFolder + "Skins\\");

            // The MASK bitmap is used with the normal bitmap to give the window a non-rectangular
            // region.
            bmpRegion = PublicObj.GetImageFile("root/MAIN/MASK", xmlSkinSet, g_Setting.CurrentLangFolder + "Skins\\");
            BitmapRegion.CreateControlRegion(this, bmpNormal, bmpRegion);

            // One ButtonInfo object is reused for every button; a field set on it carries on to
            // every later InitBtn call until it is changed again, so the order of the steps below
            // matters.
            ButtonInfo btnInfo = new ButtonInfo(bmpNormal, bmpOver, bmpDown, bmpDisable, bmpDown, null);

            System.Xml.XmlDocument xmlBtnSet = g_Setting.xmlBtnSet;
            btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/MAIN");
            btnInfo.clickCallback = new MouseEventHandler(this.Btn_MouseClick);

            btnInfo.btnStr = "BUTTON_MIN";
            m_MinBtn.InitBtn(btnInfo, this);

            btnInfo.btnStr = "BUTTON_CLOSE";
            m_CloseBtn.InitBtn(btnInfo, this);

            btnInfo.btnStr = "BUTTON_SET";
            m_SetBtn.InitBtn(btnInfo, this);

            btnInfo.btnStr = "BUTTON_LINK";
            m_LinkBtn.InitBtn(btnInfo, this);

            btnInfo.btnStr = "BUTTON_HELP";
            m_HelpBtn.InitBtn(btnInfo, this);

            btnInfo.btnStr = "BUTTON_MACRO";
            m_MacroBtn.InitBtn(btnInfo, this);

            btnInfo.btnStr = "BUTTON_EFFECTS";
            m_EffectBtn.InitBtn(btnInfo, this);

            // Only the three main tabs (Customize, Setting, Lighting) get BtnMask.bmp; the mask is
            // cleared again after them so later buttons are built without it.
            bmpRegion = PublicObj.GetImageFileByFileName(g_Setting.CurrentLangFolder + "Skins\\BtnMask.bmp");
            btnInfo.bmpMask = bmpRegion;
            btnInfo.btnStr = "BUTTON_CUSTOMIZE";
            m_CustomizeBtn.InitBtn(btnInfo, this);

            btnInfo.btnStr = "BUTTON_SETTING";
            m_SettingBtn.InitBtn(btnInfo, this);

            btnInfo.btnStr = "BUTTON_LIGHTING";
            m_LightingBtn.InitBtn(btnInfo, this);

            // The order here is the tab order: index 0 is Customize, which PutSettingToControl
            // opens first, and ChangeRecordStatus and SwitchTab walk this array.
            this.m_BtnTab = new BitmapBtn[]{ this.m_CustomizeBtn, this.m_SettingBtn, this.m_LightingBtn, this.m_MacroBtn , this.m_EffectBtn };
            btnInfo.bmpMask = null;


            btnInfo.xmlNode = xmlBtnSet.SelectSingleNode("root/DEV_ICON");
            // The device-name button reads its node from root/DEV_ICON and is marked as a label,
            // and its caption is taken from the string XML rather than the skin.
            m_DevNameBtn.InitBtn(btnInfo, this, "BUTTON_NAME");
            System.Xml.XmlDocument xmlString = g_Setting.xmlString;
            System.Xml.XmlNode xmlNode = xmlString.SelectSingleNode("root/DEV_ICON");
            System.Xml.XmlNode xmlNodeTemp;
            // SelectSingleNode returns null when the node is missing, so a string file without
            // DEV_ICON/BUTTON_NAME makes the next line throw.
            xmlNodeTemp = xmlNode.SelectSingleNode("BUTTON_NAME");
            m_DevNameBtn.Text = xmlNodeTemp.InnerText;
            m_DevNameBtn.IsLabel = true;

            bmpNormal = PublicObj.GetImageFile("root/DEV_ICON/NORMAL", xmlSkinSet, g_Setting.CurrentLangFolder + "Skins\\Icon\\");
            bmpOver = PublicObj.GetImageFile("root/DEV_ICON/OVER", xmlSkinSet, g_Setting.CurrentLangFolder + "Skins\\Icon\\");
            bmpDown = PublicObj.GetImageFile("root/DEV_ICON/DOWN", xmlSkinSet, g_Setting.CurrentLangFolder + "Skins\\Icon\\");
            // The device icon switches the shared ButtonInfo to the icon bitmaps, and the picture
            // offset and transparent background below apply only to buttons initialised after this
            // point.
            btnInfo.SetBmp(bmpNormal, bmpOver, bmpDown, null, null, null);
            btnInfo.offsetPicPos = new Point(-880, -654);
            btnInfo.bTransparentBG = true;
            m_DevBtn.InitBtn(btnInfo, this, "BUTTON_DEV");
            m_DevBtn.IsLabel = true;
            // The device icon is shown as selected permanently and acts as a label; its tooltip
            // text comes from DEV_ICON/BUTTON_NAME_TIP.
            m_DevBtn.IsSelected = true;
            xmlNodeTemp = xmlNode.SelectSingleNode("BUTTON_NAME_TIP");
            this.toolTip1.SetToolTip(this.m_DevBtn, xmlNodeTemp.InnerText);
        }

        /// <summary>
        /// Called for each keyboard-hook record status change: while recording, the title buttons
        /// and every tab are disabled, and they are enabled again when recording stops.
        /// </summary>
        public void ChangeRecordStatus(object sender, EventArgs e)
        {
            // Event args of any other type are ignored, so only a RecordEvent changes button
            // state.
            if (e is KBHook.RecordEvent)
            {
                KBHook.RecordEvent eRecord = e as KBHook.RecordEvent;
                this.m_MinBtn.IsDisabled = eRecord.IsRecord;
                this.m_CloseBtn.IsDisabled = eRecord.IsRecord;
                this.m_SetBtn.IsDisabled = eRecord.IsRecord;
                this.m_LinkBtn.IsDisabled = eRecord.IsRecord;
                this.m_HelpBtn.IsDisabled = eRecord.IsRecord;
                foreach (BitmapBtn btn in m_BtnTab)
                {
                    btn.IsDisabled = eRecord.IsRecord;
                }
            }
        }

        /// <summary>
        /// Walks the control tree recursively, but only through Panel, Form and BitmapBtn children,
        /// so controls inside other container types are not reached.
        /// </summary>
        private void SetAutoEvent(Control target)
        {
            if (target is BitmapBtn)
            {
                // Buttons only forward clicks; they get no drag handler, so dragging starts only
                // from panels or the form itself.
                target.MouseDown += new MouseEventHandler(this.Main_Control_Click);
            }
            else if (target is Panel || target is Form)
            {
                // Panels and the form both drag the window and forward MouseDown to ClickAutoEvent
                // subscribers.
                target.MouseMove += new MouseEventHandler(this.Main_Control_MouseMove);
                target.MouseDown += new MouseEventHandler(this.Main_Control_Click);
            }

            foreach (Control item in target.Controls)
            {
                if (item is Panel || item is Form || item is BitmapBtn)
                {
                    SetAutoEvent(item);
                }
            }
        }

        /// <summary>
        /// Runs once when the form loads: checks the active mouse profile, subscribes this form to
        /// DataEvent, builds the first panels, then handles a pending restart.
        /// </summary>
        private void Main_Control_Load(object sender, EventArgs e)
        {
            FileManage macroManage = g_Setting.m_MacroManage;
            FileManage textManage = g_Setting.m_TextManage;

            ModeData profileData = g_Setting.profileData.UsedMouseProfileManage.MouseProfileData;
            // The profile's button assignments are checked against the macro and text file lists,
            // and its effect data is checked too, before any panel reads them.
            profileData.VerifyBtns(macroManage, textManage);
            profileData.VerifyEffect();


            // Subscribed before PutSettingToControl so refreshes raised while the panels are built
            // already reach this form.
            g_Setting.DataEvent += new EventHandler(this.OnRefreshSetting);

            PutSettingToControl();

            // When the saved profile asks for a restart, an apply dialog with WM_NULL and a 500 ms
            // auto-progress runs once, then the flag is cleared and saved so the dialog does not
            // show on the next start.
            if (g_Setting.profileData.restart)
            {
                Icon = new System.Drawing.Icon(g_Setting.CurrentFolder + "logo.ico");
                RunApplyProcess(HidProcess.WM_NULL, 0, 0, 500, "REST_DLG");
                g_Setting.profileData.restart = false;
                g_Setting.profileData.Save(); 
            }
        }

        /// <summary>
        /// Stands in for panels that are not created yet: for each category whose panel is still
        /// null it pushes the current mode's data to the device or OS itself, and once the Setting,
        /// Lighting and Effect panels all exist it unsubscribes.
        /// </summary>
        public void OnRefreshSetting(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                // Marshals the call to the UI thread with the same sender and args, then returns
                // so the body runs only once.
                this.Invoke((Action<object, System.EventArgs>)OnRefreshSetting, sender, e);
                return;
            }

            ModeData curModeData = g_Setting.currentModeData;

            if( pnlLighting == null )
            {
                SettingEvent ev = e as SettingEvent;
                // Both MSG_REFRESH_ALL and the category's own message trigger the push; other
                // messages are ignored here.
                if (ev.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_ALL || ev.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_LIGHTING)
                {
                    LightingData lightData = curModeData.lightData;
                    hid.SetPreviewLedStatus(lightData);
                }
            }
            if (pnlSetting == null)
            {
                SettingEvent ev = e as SettingEvent;
                if (ev.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_ALL || ev.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_SETTING)
                {
                    SettingsData settingData = curModeData.settingsData;
                    // Pointer speed, double-click time and wheel scroll speed from the mode's
                    // settings are applied to the operating system through hid.
                    hid.SetOSPointerSpeed(settingData.pointerPrecision, settingData.enablePointerPrecision);
                    hid.SetOSDoubleClick(settingData.doubleClick);
                    hid.SetOSWheelScrollSpeed(settingData.scrollSpeed, settingData.enablePerpage);
                }
            }
            if (pnlEffect == null)
            {
                SettingEvent ev = e as SettingEvent;
                if (ev.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_ALL || ev.Msg == SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT)
                {
                    EffectData effectData = new EffectData();
                }
            }

            // Once all three panels exist they receive DataEvent themselves, so this form no
            // longer needs to.
            if (this.pnlSetting != null && this.pnlLighting != null && this.pnlEffect != null) 
            {
                g_Setting.DataEvent -= new EventHandler(this.OnRefreshSetting);
            }
        }

        /// <summary>
        /// Opens the first tab (Customize), which also creates the shared profile panel, and then
        /// creates the Setting and Lighting panels hidden so they already receive refreshes; Macro
        /// and Effect panels are created only on first click.
        /// </summary>
        private void PutSettingToControl()
        {
            this.SwitchTab(m_BtnTab[0]);
            CreateSubPanel(this.m_SettingBtn);
            CreateSubPanel(this.m_LightingBtn);
        }

        /// <summary>
        /// Creates, at most once each, the panel belonging to the given tab button, and then
        /// refreshes the Macro or Effect panel every time that tab is chosen.
        /// </summary>
        private void CreateSubPanel(BitmapBtn selBtn)
        {
            // The profile panel is shared by the Customize, Setting and Lighting tabs and is
            // created the first time any of them is chosen.
            if (selBtn == m_CustomizeBtn || selBtn == m_SettingBtn || selBtn == m_LightingBtn)
            {
                if (this.pnlProfile == null)
                {
                    ProfileManage profileMng = g_Setting.m_profileManage;
                    this.pnlProfile = new ProfilePanel( profileMng );
                    g_Setting.DataEvent += new EventHandler(this.pnlProfile.PutAllSetting);
                    this.pnlProfile.Visible = false;
                    this.pnlProfile.Top = 159;
                    this.Controls.Add(this.pnlProfile);
                    SetAutoEvent(this.pnlProfile);
                }
            }

            // The null check makes the panel creation happen once; for a panel that already exists
            // the chain falls through to the refresh steps below.
            if (selBtn == m_CustomizeBtn && this.pnlCustomize == null)
            {
                this.pnlCustomize = new CustomizePanel();
                g_Setting.DataEvent += new EventHandler(this.pnlCustomize.PutAllSetting);
                this.pnlCustomize.Visible = false;
                this.pnlCustomize.Top = 160;
                this.pnlCustomize.Left = 314;
                // Customize, Setting and Lighting panels are filled once with a full refresh
                // before being added, because they subscribe after any earlier DataEvent.
                this.pnlCustomize.PutAllSetting(null, new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_ALL));
                this.Controls.Add(this.pnlCustomize);
                // Registering the button and panel in m_Switch is what lets SwitchTab show and
                // hide the panel.
                this.m_Switch.Add(m_CustomizeBtn, pnlCustomize);
                SetAutoEvent(this.pnlCustomize);
            }
            else if (selBtn == m_SettingBtn && this.pnlSetting == null)
            {
                this.pnlSetting = new SettingPanel();
                g_Setting.DataEvent += new EventHandler(this.pnlSetting.PutAllSetting);
                this.pnlSetting.Visible = false;
                this.pnlSetting.Top = 160;
                this.pnlSetting.Left = 314;
                this.pnlSetting.PutAllSetting(null, new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_ALL));
                this.Controls.Add(this.pnlSetting);
                this.m_Switch.Add(m_SettingBtn, pnlSetting);
                SetAutoEvent(this.pnlSetting);
            }
            else if (selBtn == m_LightingBtn && this.pnlLighting == null)
            {
                this.pnlLighting = new LightingPanel();
                g_Setting.DataEvent += new EventHandler(this.pnlLighting.PutAllSetting);
                this.pnlLighting.Visible = false;
                this.pnlLighting.Top = 160;
                this.pnlLighting.Left = 314;
                this.pnlLighting.PutAllSetting(null, new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_ALL));
                this.Controls.Add(this.pnlLighting);
                this.m_Switch.Add(m_LightingBtn, pnlLighting);
                SetAutoEvent(this.pnlLighting);
            }
            else if (selBtn == m_MacroBtn && this.pnlMacro == null)
            {
                this.pnlMacro = new MacroPanel();
                g_Setting.DataEvent += new EventHandler(this.pnlMacro.PutAllSetting);
                this.pnlMacro.Visible = false;
                this.pnlMacro.Top = 159;
                this.Controls.Add(this.pnlMacro);
                this.m_Switch.Add(m_MacroBtn, pnlMacro);
                SetAutoEvent(this.pnlMacro);
            }
            else if (selBtn == m_EffectBtn && this.pnlEffect == null)
            {
                this.pnlEffect = new EffectPanel();
                g_Setting.DataEvent += new EventHandler(this.pnlEffect.PutAllSetting);
                this.pnlEffect.Visible = false;
                this.pnlEffect.Top = 159;
                this.Controls.Add(this.pnlEffect);
                this.m_Switch.Add(m_EffectBtn, pnlEffect);
                SetAutoEvent(this.pnlEffect);
            }

            ModeData curModeData = g_Setting.currentModeData;
            LightingData lightData = curModeData.lightData;
            CustomizeData custData = curModeData.custData;

            // The Effect and Macro panels are reached through hid.m_MainUI, so hid must be set
            // before these tabs are clicked.
            if (selBtn == m_EffectBtn)
            {
                Main_Control.hid.m_MainUI.pnlEffect.RefreshDoc();
                Main_Control.hid.m_MainUI.pnlEffect.RefreshBtnStatus();
                // Raises MSG_REFRESH_EFFECT to every DataEvent subscriber, including
                // OnRefreshSetting while it is still subscribed.
                g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_EFFECT));
            }

            if (selBtn == m_MacroBtn)
            {
                Main_Control.hid.m_MainUI.pnlMacro.RefreshMacro();
                Main_Control.hid.m_MainUI.pnlMacro.RefreshBtnStatus();
                Main_Control.hid.m_MainUI.pnlMacro.RefreshText();
                Main_Control.hid.m_MainUI.pnlMacro.RefreshTxtBtnStatus();
                g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_MACRO));
            }
        }

        /// <summary>
        /// Creates the clicked tab's panel if needed, then, only if the button is one of the five
        /// tabs, selects it and shows its panel and hides the others.
        /// </summary>
        public void SwitchTab(BitmapBtn clickBtn)
        {
            CreateSubPanel(clickBtn);

            bool bFind = false;
            // Buttons outside m_BtnTab can reach this method through Btn_MouseClick; for them
            // nothing below changes.
            foreach (BitmapBtn btn in m_BtnTab)
            {
                if (btn == clickBtn)
                { 
                    bFind = true;
                    break;
                }
            }

            if (bFind)
            {
                // Drawing is suspended while visibilities change so the old and new panels are not
                // painted half-switched.
                DrawingControl.SuspendDrawing(this);
                bool isSelect;
                foreach (BitmapBtn btn in m_BtnTab)
                {
                    isSelect = false;
                    if (btn == clickBtn)
                    {
                        isSelect = true;
                    }
                    btn.IsSelected = isSelect;
                    // A tab whose panel has not been created has no entry in m_Switch and only has
                    // its selected state changed.
                    if (this.m_Switch.ContainsKey(btn))
                    {
                        this.m_Switch[btn].Visible = isSelect;
                    }
                }

                if (this.pnlProfile != null)
                {
                    // The profile panel is shown only alongside Customize, Setting and Lighting;
                    // with Macro or Effect it is hidden.
                    if (clickBtn == m_CustomizeBtn || clickBtn == m_SettingBtn || clickBtn == m_LightingBtn)
                    {
                        this.pnlProfile.Visible = true;
                    }
                    else
                    {
                        this.pnlProfile.Visible = false;
                    }
                }

                DrawingControl.ResumeDrawing(this);
            }
        }

        /// <summary>
        /// Reads both files whole and compares their MD5 digests as uppercase hex strings (32
        /// characters each); equal digests count as identical files.
        /// </summary>
        private static bool CompareFile(string FilePath1, string FilePath2)
        {
            bool bSame = false;
            string hash1 = string.Empty;
            System.Security.Cryptography.HashAlgorithm hashAlg = System.Security.Cryptography.MD5.Create();
            byte[] bytes1 = hashAlg.ComputeHash(System.IO.File.ReadAllBytes(FilePath1));
            foreach (byte bt in bytes1)
            {
                hash1 += bt.ToString("X2");
            }

            string hash2 = string.Empty;
            byte[] bytes2 = hashAlg.ComputeHash(System.IO.File.ReadAllBytes(FilePath2));
            foreach (byte bt in bytes2)
            {
                hash2 += bt.ToString("X2");
            }
            if (hash1.Equals(hash2))
            {
                bSame = true;
            }
            else
            {
                bSame = false;
            }
            return bSame;
        }

        /// <summary>
        /// Called from the close button: it saves the device's copy of the data to a temporary
        /// fwData.xml, compares it with the current mode's file, and only when the profile name or
        /// the contents differ does it ask to write firmware before closing.
        /// </summary>
        public void CloseUI()
        {

            ProfileData prodata = g_Setting.profileData;
            string fwProfile = g_Setting.profileData.FwProfileName;
            string curProfile = g_Setting.profileData.CurProfileName;
            ModeData curModeData = g_Setting.currentModeData;
            string UDPath = curModeData.FullFilePathName;
            string fwDataPath = "";
            // With profile switching on, the slot whose name matches the current mode is saved;
            // for example, slot names A, B and current mode B save slot 1, otherwise slot 0 is
            // used.
            if (prodata.enableProfileSwitch == true)
            {
                string[] fwSlotNames = prodata.FwProfileSwitchName;
                bool slotFound = false;
                for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
                {
                    if (fwSlotNames[i] == curModeData.Name)
                    {
                        // Every matching slot writes to the same temporary path, so only the last
                        // matching slot's data is compared.
                        hid.m_fwModeData[i].SaveFwFullFilePathName = CommDefine.ProfilePath + "fwData.xml";
                        hid.m_fwModeData[i].Save();
                        fwDataPath = hid.m_fwModeData[i].SaveFwFullFilePathName;
                        slotFound = true;
                        // A profile found in a slot is on the mouse.
                        fwProfile = curProfile;
                    }
                }
                if (slotFound == false)
                {
                    hid.m_fwModeData[0].SaveFwFullFilePathName = CommDefine.ProfilePath + "fwData.xml";
                    hid.m_fwModeData[0].Save();
                    fwDataPath = hid.m_fwModeData[0].SaveFwFullFilePathName;
                }
            }
            else
            {
                hid.m_fwModeData[0].SaveFwFullFilePathName = CommDefine.ProfilePath + "fwData.xml";
                hid.m_fwModeData[0].Save();
                fwDataPath = hid.m_fwModeData[0].SaveFwFullFilePathName;
            }
            // The comparison has to run before the temporary file is deleted; a failed delete is
            // ignored.
            bool sameAsDevice = CompareFile(UDPath, fwDataPath);
            try
            {
                System.IO.File.Delete(fwDataPath);
            }
            catch (Exception)
            {
            }

            // Either a different profile on the device or different contents leads to the warning;
            // with the same profile and the same contents the UI just closes.
            if (fwProfile != curProfile || sameAsDevice == false)
            {
                WarnPopDlg appPopup = new WarnPopDlg("CLOSEAP_WARN_DLG");
                if (appPopup.ShowDialog(this) == DialogResult.OK)
                {
                    
                    ModeData curMode = g_Setting.currentModeData;
                    if (prodata.enableProfileSwitch == true)
                    {
                        string[] curSlotNames = g_Setting.profileData.CURfwProfileSwitchName;
                        int emptySlots = 0;

                        // Only the first AllowProfile slots must be filled; each empty one shows a
                        // message, and any empty slot stops the firmware write below, although the
                        // UI still closes afterwards.
                        for (int i = 0; i < prodata.AllowProfile; i++)
                        {
                            if (curSlotNames[i] == string.Empty)
                            {
                                System.Windows.Forms.MessageBox.Show("Profile不可為空!");
                                emptySlots++;
                            }
                        }
                        if (emptySlots == 0)
                        {
                            // Records the pending slot names as the device's names, and slot 0's
                            // name becomes the device profile name.
                            g_Setting.profileData.SetFWUsedName(g_Setting.profileData.CURfwProfileSwitchName);
                            string[] slotNames = g_Setting.profileData.FwProfileSwitchName;
                            g_Setting.profileData.FwProfileName = slotNames[0];

                            // Rewrites every slot name: the first AllowProfile take the texts of
                            // the profile panel's slot buttons and the rest are cleared, with the
                            // full array passed back each time.
                            for (int i = 0; i < CommDefine.PROFILE_NUM; i++)
                            {
                                if (i < prodata.AllowProfile)
                                {
                                    slotNames[i] = hid.m_MainUI.pnlProfile.m_BtnSwitchProfSel[i].Text;
                                    g_Setting.profileData.SetFWUsedName(slotNames);
                                }
                                else
                                {
                                    slotNames[i] = string.Empty;
                                    g_Setting.profileData.SetFWUsedName(slotNames);
                                }
                            }


                            //記錄下關閉Profile Picture
                            if (g_Setting.profileData.FwProfileSwitchName.Contains(hid.m_MainUI.pnlProfile.m_BtnProf.Text))
                            {
                                hid.m_MainUI.pnlProfile.m_BtnProf.BmpIcon = hid.m_MainUI.pnlProfile.m_bmpKeyboard;
                            }
                            else
                            {
                                hid.m_MainUI.pnlProfile.m_BtnProf.BmpIcon = null;
                            }
                            // The apply dialog sends WM_WRITEFW with a 2000 ms auto-progress to
                            // write the firmware.
                            RunApplyProcess(HidProcess.WM_WRITEFW, 0, 0, 2000, "SAVE_DLG");
                        }
                    }
                    else
                    { 
                        // Without profile switching the device is set to profile 0, so any key
                        // assigned to PROFILE_SWITCH is reset to the default key and the mode is
                        // saved before the write.
                        hid.SetProfileID(0);
                        BtnKey btnKey = null;
                        for (int i = 0; i < CommDefine.MOUSE_NORMAL_NUM; i++)
                        {
                            btnKey = curMode.mousenormalkeys[i];
                            string baseName = btnKey.GetBaseName();
                            if (baseName == "PROFILE_SWITCH")
                            {
                                curMode.mousenormalkeys[i] = new DefaultKey();
                            }
                        }
                        curMode.Save();
                        g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_CUSTOMIZE));

                        g_Setting.profileData.FwProfileName = Main_Control.hid.m_MainUI.pnlProfile.m_BtnProf.Text;
                        // SelectedItemIndex -1 means nothing is selected; the current profile
                        // index is only updated for a real selection.
                        if (Main_Control.hid.m_MainUI.pnlProfile.ddmMenuSelect.SelectedItemIndex != -1)
                            g_Setting.profileData.CurProfile = Main_Control.hid.m_MainUI.pnlProfile.ddmMenuSelect.SelectedItemIndex;

                        //記錄下關閉Profile Picture
                        Main_Control.hid.m_MainUI.pnlProfile.m_BtnProf.BmpIcon = Main_Control.hid.m_MainUI.pnlProfile.m_bmpKeyboard;
                        RunApplyProcess(HidProcess.WM_WRITEFW, 0, 0, 2000, "SAVE_DLG");

                    }

                    // Reached only when the warning is confirmed with OK; on any other result the
                    // window stays open.
                    hid.OnOpenUI(false);
                }
            }
            // fw == UI and I didn't change UI Setting
            else if (fwProfile == curProfile && sameAsDevice == true)
            {
                hid.OnOpenUI(false);
            }

            // Refresh Data
            g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_ALL));
        }

        /// <summary>
        /// Handles clicks from every skinned button: title buttons act directly, and any other
        /// BitmapBtn is treated as a tab.
        /// </summary>
        private void Btn_MouseClick(object sender, MouseEventArgs e)
        {
            if (sender == m_MinBtn)
            {
                this.WindowState = FormWindowState.Minimized;
                return;
            }
            else if (sender == m_CloseBtn)
            {
                CloseUI();
                return;
            }
            else if (sender == m_SetBtn)
            {
                ShowMyDialogBox();
                return;
            }
            else if (sender == m_LinkBtn)
            {
                string strLink = "";
                try
                {
                    // The link address comes from root/MAIN/LINK in the string XML; if the lookup
                    // or the start fails, the fallback passes whatever strLink holds to xdg-open,
                    // which is an empty string when the lookup failed.
                    System.Xml.XmlDocument xmlString = g_Setting.xmlString;
                    System.Xml.XmlNode xmlNode = xmlString.SelectSingleNode("root/MAIN");
                    System.Xml.XmlNode xmlNodeTemp = xmlNode.SelectSingleNode("LINK");
                    strLink = xmlNodeTemp.InnerText;
                    System.Diagnostics.Process.Start(strLink);
                }
                catch
                {
                    // Debian's Mono does not pass a file or URL on to the desktop: its opener does.
                    try
                    {
                        System.Diagnostics.Process.Start("xdg-open", strLink);
                    }
                    catch
                    {
                    }

                }
            }
            else if (sender == m_HelpBtn)
            {
                string strHelp = "";
                try
                {
                    // Same pattern as the link button, using root/MAIN/HELP as the address.
                    System.Xml.XmlDocument xmlString = g_Setting.xmlString;
                    System.Xml.XmlNode xmlNode = xmlString.SelectSingleNode("root/MAIN");
                    System.Xml.XmlNode xmlNodeTemp = xmlNode.SelectSingleNode("HELP");
                    strHelp = xmlNodeTemp.InnerText;
                    System.Diagnostics.Process.Start(strHelp);
                }
                catch
                {
                    // Debian's Mono does not pass a file or URL on to the desktop: its opener does.
                    try
                    {
                        System.Diagnostics.Process.Start("xdg-open", strHelp);
                    }
                    catch
                    {
                    }
                    return;
                }
            }
            else if (sender is BitmapBtn)
            {
                SwitchTab(sender as BitmapBtn);
            }
        }

        /// <summary>
        /// Shows a modal apply dialog that carries the message and its two parameters and
        /// progresses on its own for the given milliseconds; it is owned by hid.m_MainUI, so hid
        /// must be set.
        /// </summary>
        public static void RunApplyProcess(uint Message, int wParam, int lParam, int AutoProgressTimeMS, string skinPath)
        {
            ApplyPopDlg applyPopup = new ApplyPopDlg(skinPath);
            applyPopup.AutoProgressTime = AutoProgressTimeMS;
            applyPopup.Message = Message;
            applyPopup.wParam = wParam;
            applyPopup.lParam = lParam;
            applyPopup.StartPosition = FormStartPosition.CenterParent;
            applyPopup.ShowDialog(Main_Control.hid.m_MainUI);
            applyPopup.Dispose();
        }

        public void ShowMyDialogBox()
        {
            SettingDlg settingPopup = new SettingDlg();
            settingPopup.ShowDialog(this);
            settingPopup.Dispose();
        }

        private static EventHandler clickAutoHandler;

        /// <summary>
        /// Custom accessors combine and remove delegates on a static field; for static methods the
        /// Synchronized option locks on the type, so concurrent subscriptions do not lose each
        /// other.
        /// </summary>
        public static event EventHandler ClickAutoEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                clickAutoHandler = (EventHandler)Delegate.Combine(clickAutoHandler, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                clickAutoHandler = (EventHandler)Delegate.Remove(clickAutoHandler, value);
            }
        }

        /// <summary>
        /// Every MouseDown wired by SetAutoEvent is forwarded to ClickAutoEvent subscribers with
        /// the clicked control as sender and null event args.
        /// </summary>
        private void Main_Control_Click(object sender, MouseEventArgs e)
        {
            if (clickAutoHandler != null)
            {
                clickAutoHandler(sender, null);
            }
        }

        /// <summary>
        /// Drags the window with the left button: the first move event records the grab point, but
        /// only when it lies above y = 76, so dragging starts only from the top band; further moves
        /// shift the window by the pointer's offset from that point.
        /// </summary>
        private void Main_Control_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (isFirst)
                {
                    isFirst = false;
                    if (e.Y >= 76)
                    {
                        isFirst = true;
                        return;
                    }
                    firstMouseX = e.X;
                    firstMouseY = e.Y;
                    return;
                }
                // toBlock flips on every call, so the window moves on every second call; starting
                // from true, the first call after the grab is skipped and the next one moves.
                if (!toBlock)
                {
                    this.Location = new Point(this.Location.X + e.X - firstMouseX, this.Location.Y + e.Y - firstMouseY);
                }
                toBlock = !toBlock;
            }
            else
            {
                // Releasing the left button resets the grab, so the next drag records a new grab
                // point.
                isFirst = true;
            }
        }

        /// <summary>
        /// Drag state shared by every panel wired in SetAutoEvent: isFirst is true while no grab
        /// point is recorded.
        /// </summary>
        private bool isFirst = true;
        private bool toBlock = true;
        private int firstMouseX;
        private int firstMouseY;

        /// <summary>
        /// Filled in LoadSkin with the five tab buttons in tab order; null until then.
        /// </summary>
        private BitmapBtn[] m_BtnTab = null;

        private BitmapBtn m_CloseBtn = new BitmapBtn();
        private BitmapBtn m_MinBtn = new BitmapBtn();
        private BitmapBtn m_SetBtn = new BitmapBtn();
        private BitmapBtn m_LinkBtn = new BitmapBtn();
        private BitmapBtn m_HelpBtn = new BitmapBtn();

        private BitmapBtn m_CustomizeBtn = new BitmapBtn();
        private BitmapBtn m_SettingBtn = new BitmapBtn();
        private BitmapBtn m_LightingBtn = new BitmapBtn();
        public BitmapBtn m_MacroBtn = new BitmapBtn();
        public BitmapBtn m_EffectBtn = new BitmapBtn();
        private ToolTip toolTip1 = new ToolTip();
        private BitmapBtn m_DevNameBtn = new BitmapBtn();
        private BitmapBtn m_DevBtn = new BitmapBtn();

        /// <summary>
        /// Panels stay null until their tab is first chosen; Close and OnRefreshSetting test them
        /// for null.
        /// </summary>
        private ProfilePanel pnlProfile;
        private CustomizePanel pnlCustomize;
        private SettingPanel pnlSetting;
        private LightingPanel pnlLighting;
        public MacroPanel pnlMacro;
        public EffectPanel pnlEffect;

        /// <summary>
        /// Maps each tab button to its panel; an entry is added only when CreateSubPanel builds
        /// that panel.
        /// </summary>
        private Dictionary<BitmapBtn, Panel> m_Switch = new Dictionary<BitmapBtn, Panel>();
        private Timer Garbage=new Timer();

        /// <summary>
        /// Adds the minimize-box style to the window style that WinForms creates the window with.
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                System.Windows.Forms.CreateParams x = base.CreateParams;
                x.Style = x.Style | WS_MINIMIZEBOX;
                return x;
            }
        }

        private const int WS_MINIMIZEBOX = 0x20000;
        private const int WS_SYSMENU = 0x80000;
#endregion

        /// <summary>
        /// Disposes the designer container, if any, along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the form's client size to 843 by 336 and hooks Load and the drag handler; the Text
        /// and Name set here are replaced by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(843, 336);
            this.Name = "Main_Control";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Main_Control_Load);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Main_Control_MouseMove);
            this.ResumeLayout(false);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GARREVEX.DLL;
using App.HidStruct;
using App.Struct;

namespace App.Hid
{
    /// <summary>
    /// The hidden top-level window the program runs. It owns the mouse driver and the tray icon,
    /// opens and closes the main window, writes the profiles to the device when ApplyPopDlg posts
    /// 0x1407, and switches to the profile of a linked program while that program runs. Other code
    /// finds it by its title, CommDefine.PRODUCT_HID_NAME, and posts messages to it.
    /// </summary>
    public class HidProcess : Form
    {
        public const int WM_NULL = 0x0000;       // REST_DLG: the restart dialog only waits for 100
        public const int WM_OPENUI = 0x1405;     // from a second instance (Program.cs)
        public const int WM_WRITEFW = 0x1407;    // from ApplyPopDlg: write the profiles to the device

        private const uint SPI_SETMOUSE = 0x0004;
        private const uint SPI_SETWHEELSCROLLLINES = 0x0069;
        private const uint SPI_SETMOUSESPEED = 0x0071;
        private const uint SPIF_UPDATEINIFILE = 0x01;
        private const uint SPIF_SENDCHANGE = 0x02;
        private const uint WHEEL_PAGESCROLL = 0xFFFFFFFF;

        [DllImport("user32.dll")]
        private static extern int SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        [DllImport("user32.dll")]
        private static extern int SystemParametersInfo(uint uiAction, uint uiParam, int[] pvParam, uint fWinIni);

        [DllImport("user32.dll")]
        private static extern bool SetDoubleClickTime(uint uInterval);

        [DllImport("user32.dll")]
        private static extern bool SwapMouseButton(bool fSwap);

        /// <summary>
        /// The open main window, or null.
        /// </summary>
        public Main_Control m_MainUI = null;

        /// <summary>
        /// What each of the five device slots holds, as a profile; never null (defaults until read).
        /// </summary>
        public ModeData[] m_fwModeData = new ModeData[CommDefine.PROFILE_NUM];

        /// <summary>
        /// Progress of the write started by 0x1407: 0 to 100, 100 = done, below 0 = failed.
        /// </summary>
        public int ProgressWriteFW { get; set; }

        private App.UsbDriver usb;
        private SysTrayApp m_sysTray;
        // Every command sequence to the device runs under this lock: reads and writes run on workers.
        private readonly object m_usbLock = new object();
        // The block each slot last held (read or written), so a write keeps the bytes no setting covers.
        private byte[][] m_fwData = new byte[CommDefine.PROFILE_NUM][];
        private byte m_fwVersion;
        private string m_editMacroName = "";
        // The factory layout (ModeData.Verify): a DefaultKey button gets the function it has there.
        private ModeData m_defaultMode;

        // Profile name -> process name of its linked program.
        private Dictionary<string, string> m_linkList = new Dictionary<string, string>();
        private string m_linkProfile = null;
        private string m_linkBackProfile = null;
        private System.Windows.Forms.Timer m_linkTimer = new System.Windows.Forms.Timer();

        public HidProcess()
        {
            // First: this runs Main_Control's type initializer, which builds g_Setting.
            Main_Control.hid = this;
            ZalleRa gs = Main_Control.g_Setting;

            this.Text = CommDefine.PRODUCT_HID_NAME;
            this.ShowInTaskbar = false;
            this.Opacity = 0;
            this.Load += new EventHandler(HidProcess_Load);
            // The window is looked up by its title, so the handle must exist even while hidden.
            this.CreateHandle();

            m_defaultMode = new ModeData();
            for (int i = 0; i < m_fwModeData.Length; i++)
            {
                m_fwModeData[i] = new ModeData();
            }

            m_sysTray = new SysTrayApp(new Icon(gs.CurrentFolder + "logo.ico"));
            m_sysTray.CallbackOnSysTrayClick = new SysTrayApp.OnSysTrayClick(OnSysTrayClick);
            m_sysTray.Visible = true;

            usb = new App.UsbDriver();
            // The driver raises OnDeviceChange without a null check: subscribe before opening.
            usb.OnDeviceChange += new EventHandler(OnDeviceChange);
            usb.OpenUsbDriver();

            GetLinkList();
            m_linkTimer.Interval = 1000;
            m_linkTimer.Tick += new EventHandler(LinkTimer_Tick);
            m_linkTimer.Start();
        }

        /// <summary>
        /// Hidden only once loaded: under Mono a form run by Application.Run that stays hidden from
        /// the start stalls the message loop. The main window is opened once at start.
        /// </summary>
        private void HidProcess_Load(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(Hide));
            BeginInvoke(new MethodInvoker(delegate { OnOpenUI(true); }));
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_OPENUI)
            {
                OnOpenUI(true);
            }
            else if (m.Msg == WM_NULL)
            {
                ProgressWriteFW = 100;
            }
            else if (m.Msg == WM_WRITEFW)
            {
                // On a worker: every command sleeps, and the dialog's timer must keep running.
                ProgressWriteFW = 0;
                Thread thread = new Thread(WriteFW);
                thread.IsBackground = true;
                thread.Start();
            }
            base.WndProc(ref m);
        }

        #region main window and tray
        /// <summary>
        /// true: creates and shows the main window, or brings the open one up. false: closes it
        /// (Main_Control.Close, which also unhooks its panels) later, as it is also called from
        /// Main_Control.WndProc while that handles WM_CLOSE.
        /// </summary>
        public void OnOpenUI(bool show)
        {
            if (show)
            {
                if (m_MainUI == null)
                {
                    // Set before Show: Main_Control's Load already reaches it through hid.
                    m_MainUI = new Main_Control();
                    m_MainUI.Show();
                }
                else
                {
                    m_MainUI.ShowUI();
                }
            }
            else if (m_MainUI != null)
            {
                BeginInvoke(new MethodInvoker(CloseMainUI));
            }
        }

        private void CloseMainUI()
        {
            if (m_MainUI != null)
            {
                Main_Control ui = m_MainUI;
                m_MainUI = null;
                ui.Close();
            }
        }

        private void OnSysTrayClick(SysTrayApp.TRAY_CLICK iOption)
        {
            if (iOption == SysTrayApp.TRAY_CLICK.TRAY_OPEN)
            {
                OnOpenUI(true);
            }
            else if (iOption == SysTrayApp.TRAY_CLICK.TRAY_EXIT)
            {
                // Closed at once, not deferred as OnOpenUI(false) does: Application.Exit comes next.
                CloseMainUI();
                usb.CloseUsbDriver();
                m_sysTray.Visible = false;
                Application.Exit();
            }
        }
        #endregion

        #region device
        /// <summary>
        /// Raised on arrival (all four interfaces listed) and on removal. On arrival the firmware
        /// version and the five slots are read on a worker; after a removal usb.IsOpen is false and
        /// m_fwModeData keeps what the slots last held.
        /// </summary>
        private void OnDeviceChange(object sender, EventArgs e)
        {
            if (usb.IsOpen)
            {
                Thread thread = new Thread(ReadFW);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        private void ReadFW()
        {
            ProfileDATA pd = usb.GetProfileData();
            lock (m_usbLock)
            {
                usb.GetFWVersion(out m_fwVersion);
                for (int slot = 0; slot < CommDefine.PROFILE_NUM; slot++)
                {
                    if (!usb.ReadProfileData(slot))
                    {
                        m_fwData[slot] = (byte[])pd.FWData.Clone();
                    }
                }
            }
            // The profile files are read on the UI thread, which also saves them.
            BeginInvoke(new MethodInvoker(delegate
            {
                ProfileDATA block = new ProfileDATA();
                for (int slot = 0; slot < CommDefine.PROFILE_NUM; slot++)
                {
                    if (m_fwData[slot] != null)
                    {
                        block.SetData(m_fwData[slot]);
                        m_fwModeData[slot] = ToModeData(block);
                    }
                }
            }));
        }

        /// <summary>
        /// Writes each profile in use to its slot (the profile file, as ProfileDATA), then the
        /// macros of its buttons, then the number of slots to cycle through and the current slot.
        /// ProgressWriteFW goes from 0 to 100, or to -1 at the first failure.
        /// </summary>
        private void WriteFW()
        {
            ProfileData proData = Main_Control.g_Setting.profileData;
            string[] names = GetSlotNames(proData);
            ProfileDATA pd = usb.GetProfileData();
            int count = 0;
            int done = 0;
            int curSlot = Math.Max(Array.IndexOf(names, proData.CurProfileName), 0);
            bool bFail = false;

            foreach (string name in names)
            {
                if (!string.IsNullOrEmpty(name))
                    count++;
            }
            try
            {
                lock (m_usbLock)
                {
                    for (int slot = 0; slot < names.Length && !bFail; slot++)
                    {
                        if (string.IsNullOrEmpty(names[slot]))
                            continue;

                        ModeData modeData = new ModeData();
                        modeData.FullFilePathName = proData.ProfilePath + names[slot] + ".xml";
                        if (m_fwData[slot] != null)
                            pd.SetData(m_fwData[slot]);
                        List<KeyValuePair<int, MacroDATA>> macros = new List<KeyValuePair<int, MacroDATA>>();
                        FillProfileDATA(pd, modeData, slot, macros);
                        pd.ProfileName = names[slot];
                        bFail |= usb.WriteProfileData(slot);

                        foreach (KeyValuePair<int, MacroDATA> macro in macros)
                        {
                            byte[] frame = new byte[MacroDATA.SIZE];
                            macro.Value.OutData(frame);
                            usb.MacroData.SetData(frame);
                            bFail |= usb.WriteMacroData((byte)macro.Key);
                        }

                        if (!bFail)
                        {
                            m_fwData[slot] = (byte[])pd.FWData.Clone();
                            m_fwModeData[slot] = ToModeData(pd);
                            done++;
                            ProgressWriteFW = done * 99 / count;
                        }
                    }
                    if (!bFail)
                    {
                        bFail |= usb.SetCyclicProfile(count);
                        bFail |= usb.SetProfileID(curSlot);
                    }
                }
            }
            catch (Exception)
            {
                bFail = true;
            }
            ProgressWriteFW = bFail ? -1 : 100;
        }

        /// <summary>
        /// The profile each slot holds: the first AllowProfile names of the switch list when
        /// profile switching is on, else slot 0 only.
        /// </summary>
        private static string[] GetSlotNames(ProfileData proData)
        {
            string[] names = new string[CommDefine.PROFILE_NUM];
            if (proData.enableProfileSwitch)
            {
                Array.Copy(proData.FwProfileSwitchName, names, Math.Min(proData.AllowProfile, names.Length));
            }
            else
            {
                names[0] = proData.FwProfileName != "" ? proData.FwProfileName : proData.CurProfileName;
            }
            return names;
        }

        /// <summary>
        /// Puts a profile into the block of a slot. Buttons whose function is a macro are added to
        /// macros with their firmware index (UITOFWBTN); inside the block a button sits at its
        /// index in slot 0.
        /// </summary>
        private void FillProfileDATA(ProfileDATA pd, ModeData modeData, int slot, List<KeyValuePair<int, MacroDATA>> macros)
        {
            SettingsData sd = modeData.settingsData;
            pd.ReportRate = (ProfileDATA.REPORT_RATE)sd.pollingRate;
            pd.LiftOffEnable = sd.enablelifton;
            // The UI's 0..10 as the firmware's height 2..12.
            pd.LiftOffHeight = (byte)(sd.liftOff + 2);
            pd.CurrentDPI = (byte)sd.CurrentDPIStage;
            // AllowDPIStage is the stage count minus 1, so 0 is "no bit on, only the default level".
            pd.DPILevelAllow = (byte)sd.AllowDPIStage;
            for (int i = 0; i < CommDefine.DPI_STAGE; i++)
            {
                pd.SetDpi(i, sd.MouseDPIs[i].DPI_X, sd.MouseDPIs[i].DPI_Y, sd.enableXY);
            }

            for (int ui = 0; ui < CommDefine.MOUSE_NORMAL_NUM; ui++)
            {
                int fw = usb.UITOFWBTN(ui, 0);
                // Taken from the block so its redirection byte stays.
                ButtonData bd = pd.GetBtnData(fw);
                Array.Clear(bd.parameter, 0, bd.parameter.Length);
                bd.macro = new MacroDATA();
                SetButtonData(bd, modeData.mousenormalkeys[ui], ui);
                pd.SetBtnData(fw, bd);
                if (bd.Func == ButtonData.FUNC_TABLE.MacroFunc)
                    macros.Add(new KeyValuePair<int, MacroDATA>(usb.UITOFWBTN(ui, slot), bd.macro));
            }

            LightingData ld = modeData.lightData;
            pd.SetLightingSwitch((int)ld.lightKind);
            pd.SetlightingSyncWithSystem(ld.enableSyncWithSystem);
            for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
            {
                // A button without a colour is dark, as LightingPanel previews it.
                pd.SetBackgroundlight(i, ld.btnColorCheck[i] ? LightColor(ld.btnColor[i]) : Color.Black, ld.brightness, ld.enableDisLight);
            }
            for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
            {
                EffectData eff = LoadEffect(ld, i);
                if (eff == null)
                    continue;
                // The device has one cycle, shared by buttons 1 to 4.
                if (eff.effMode == EffectData.EffectModeKind.EffectModeBreathing)
                    pd.SetBreathinglight(eff, i, ld.enableDisLight);
                else if (i >= 1 && i <= 4)
                    pd.SetCyclelight(eff, ld.enableDisLight);
            }
        }

        /// <summary>
        /// The firmware function of one button. A DefaultKey has the function the factory layout
        /// gives the button (a DefaultKey there too means disabled). Keys the firmware has no
        /// function for are played as macros, the way ButtonData builds Copy and Paste.
        /// </summary>
        private void SetButtonData(ButtonData bd, BtnKey key, int ui)
        {
            if (key is DefaultKey)
                key = m_defaultMode.mousenormalkeys[ui];

            switch (key.func)
            {
                case (byte)MouseKey.FuncTypes.LeftClick: bd.SetDefaultFunc(ButtonData.DEF_Func.Left_Click); break;
                case (byte)MouseKey.FuncTypes.RightClick: bd.SetDefaultFunc(ButtonData.DEF_Func.Right_Click); break;
                case (byte)MouseKey.FuncTypes.ScrollClick: bd.SetDefaultFunc(ButtonData.DEF_Func.Scroll_Click); break;
                case (byte)MouseKey.FuncTypes.Back: bd.SetDefaultFunc(ButtonData.DEF_Func.BACKWARD); break;
                case (byte)MouseKey.FuncTypes.Foward: bd.SetDefaultFunc(ButtonData.DEF_Func.FORWARD); break;
                case (byte)MouseKey.FuncTypes.ScrollUp: bd.SetDefaultFunc(ButtonData.DEF_Func.Scroll_Up); break;
                case (byte)MouseKey.FuncTypes.ScrollDown: bd.SetDefaultFunc(ButtonData.DEF_Func.Scroll_Down); break;
                case (byte)MouseKey.FuncTypes.DoubleClick: SetMacroKeys(bd, 0x78, 0xF8, 0x78, 0xF8); break;

                case (byte)MultimediaKey.FuncTypes.VolumeUp: bd.SetDefaultFunc(ButtonData.DEF_Func.VolumUp); break;
                case (byte)MultimediaKey.FuncTypes.VolumeDown: bd.SetDefaultFunc(ButtonData.DEF_Func.VolumeDown); break;
                case (byte)MultimediaKey.FuncTypes.VolumeMute: bd.SetDefaultFunc(ButtonData.DEF_Func.MuteVolume); break;
                case (byte)MultimediaKey.FuncTypes.PlayPause: bd.SetDefaultFunc(ButtonData.DEF_Func.Play_Pause); break;
                case (byte)MultimediaKey.FuncTypes.PreviosTrack: bd.SetDefaultFunc(ButtonData.DEF_Func.Previous_Track); break;
                case (byte)MultimediaKey.FuncTypes.NextTrack: bd.SetDefaultFunc(ButtonData.DEF_Func.Next_Track); break;
                case (byte)MultimediaKey.FuncTypes.Stop:
                    bd.Func = ButtonData.FUNC_TABLE.ConsumerEmulation;
                    bd.parameter[0] = 183;  // consumer usage Stop
                    break;

                // Shortcuts: modifier codes of MacroDocument.FWMacroKeyCode, keys as HID usages
                // (as ButtonData's C and V); up = down | 0x80.
                case (byte)ShortcutKey.FuncTypes.Copy: bd.SetDefaultFunc(ButtonData.DEF_Func.Copy); break;
                case (byte)ShortcutKey.FuncTypes.Paste: bd.SetDefaultFunc(ButtonData.DEF_Func.Paste); break;
                case (byte)ShortcutKey.FuncTypes.Cut: SetMacroKeys(bd, 0x70, 0x1B, 0x9B, 0xF0); break;                    // Ctrl+X
                case (byte)ShortcutKey.FuncTypes.ShowDesktop: SetMacroKeys(bd, 0x73, 0x07, 0x87, 0xF3); break;            // Win+D
                case (byte)ShortcutKey.FuncTypes.CloseApp: SetMacroKeys(bd, 0x72, 0x3D, 0xBD, 0xF2); break;               // Alt+F4
                case (byte)ShortcutKey.FuncTypes.LaunchTaskManager: SetMacroKeys(bd, 0x70, 0x71, 0x29, 0xA9, 0xF1, 0xF0); break; // Ctrl+Shift+Esc
                case (byte)ShortcutKey.FuncTypes.OpenSysUtilitySettingsMenu: SetMacroKeys(bd, 0x73, 0x1B, 0x9B, 0xF3); break;   // Win+X

                // The device reports the button (0xA5) and UsbDriver.CallBack launches or pastes.
                case (byte)LaunchKey.FuncTypes.LaunchProgram: bd.SetDefaultFunc(ButtonData.DEF_Func.LaunchProgram); break;
                case (byte)LaunchKey.FuncTypes.LaunchWebsite: bd.SetDefaultFunc(ButtonData.DEF_Func.LaunchWebSite); break;
                case (byte)TextKey.FuncTypes.NoValue: bd.SetDefaultFunc(ButtonData.DEF_Func.LaunchProgram); break;

                case (byte)MacroKey.FuncTypes.NoValue: SetMacro(bd, (MacroKey)key); break;

                case (byte)DpiKey.FuncTypes.DpiUp: bd.SetDefaultFunc(ButtonData.DEF_Func.DPI_UP); break;
                case (byte)DpiKey.FuncTypes.DpiDown: bd.SetDefaultFunc(ButtonData.DEF_Func.DPI_DOWN); break;
                case (byte)DpiKey.FuncTypes.CycleDpiUp: bd.SetDefaultFunc(ButtonData.DEF_Func.DPI_CYCLE_UP); break;
                case (byte)DpiKey.FuncTypes.CycleDpiDown: bd.SetDefaultFunc(ButtonData.DEF_Func.DPI_CYCLE_DOWN); break;
                case (byte)DpiKey.FuncTypes.TemporalCpiAdjustment:
                    bd.Func = ButtonData.FUNC_TABLE.TemporalCPIAdjustment;
                    bd.parameter[0] = (byte)(((DpiKey)key).Stage - 1);  // stage 1..5 as level 0..4
                    break;
                case (byte)DpiKey.FuncTypes.DirectDpiChange:
                    bd.Func = ButtonData.FUNC_TABLE.DirectDPIChange;
                    bd.parameter[0] = (byte)(((DpiKey)key).Stage - 1);
                    break;
                case (byte)SniperKey.FuncTypes.NoValue:
                    // X and Y in units of 50, as the DPI levels.
                    bd.Func = ButtonData.FUNC_TABLE.Aim;
                    bd.parameter[0] = bd.parameter[1] = (byte)(((SniperKey)key).SliderValue / 50);
                    break;

                case (byte)ProfileSwitchKey.FuncTypes.NoValue: bd.Func = ButtonData.FUNC_TABLE.ProfileSwitch; break;
                case (byte)ProfileSwitchKey.FuncTypes.CycleSwitchUp: bd.Func = ButtonData.FUNC_TABLE.CycleProfileIncrease; break;

                case (byte)KeyboardKey.FuncTypes.NoValue:
                    bd.Func = ButtonData.FUNC_TABLE.KeyboardEmulation;
                    bd.parameter[0] = (byte)KBHook.VKToFWCode((int)((KeyboardKey)key).map);
                    break;

                // DisableKey, DefaultKey, and a kind with no function chosen.
                default: bd.SetDefaultFunc(ButtonData.DEF_Func.Disable); break;
            }
        }

        /// <summary>
        /// A macro that plays the codes once with 1 ms between them.
        /// </summary>
        private static void SetMacroKeys(ButtonData bd, params byte[] codes)
        {
            bd.Func = ButtonData.FUNC_TABLE.MacroFunc;
            byte[] content = bd.macro.GetMacroContent();
            int idx = 0;
            for (int i = 0; i < codes.Length; i++)
            {
                if (i > 0)
                    idx = MacroDATA.AddDelay(content, idx, 1);
                content[idx++] = codes[i];
            }
            bd.macro.MacroLength = idx;
        }

        /// <summary>
        /// The macro file of a macro key, played as its playback type says.
        /// </summary>
        private static void SetMacro(ButtonData bd, MacroKey key)
        {
            FileManage macroManage = Main_Control.g_Setting.m_MacroManage;
            MacroDocument doc = new MacroDocument();
            doc.FullFilePathName = macroManage.FilePath + key.macroName + macroManage.FileExtension;

            bd.Func = ButtonData.FUNC_TABLE.MacroFunc;
            bd.macro.MacroLength = doc.OutputToArray(bd.macro.GetMacroContent());
            if (key.playType == MacroKey.PlaybackType.PlayMultiTimes)
                bd.macro.LoopTimes = (byte)key.repeatTimes;
            else if (key.playType == MacroKey.PlaybackType.PlayToggle)
                bd.macro.ExecMethod = MacroDATA.ExecuteMethod.LOOP_UNTIL_BTN_PRESSED_AGAIN;
            else if (key.playType == MacroKey.PlaybackType.PlayPressed)
                bd.macro.ExecMethod = MacroDATA.ExecuteMethod.LOOP_WHILE_BTN_PRESSED;
        }

        /// <summary>
        /// A block as a profile: the profile file the block is named after, with what the block
        /// holds put over it. A button, the colours or the effects that the block holds as the file
        /// would write them (FillProfileDATA) keep the file's own setting. So when the device holds
        /// what the file holds, it saves byte for byte like that file, which is what
        /// Main_Control.CloseUI compares.
        /// </summary>
        private ModeData ToModeData(ProfileDATA pd)
        {
            ModeData modeData = new ModeData();
            modeData.FullFilePathName = Main_Control.g_Setting.profileData.ProfilePath + pd.ProfileName + ".xml";
            ProfileDATA filePd = new ProfileDATA();
            filePd.SetData(pd.FWData);
            FillProfileDATA(filePd, modeData, 0, new List<KeyValuePair<int, MacroDATA>>());

            SettingsData sd = modeData.settingsData;
            sd.pollingRate = (SettingsData.POLLING_RATE)pd.ReportRate;
            sd.enablelifton = pd.LiftOffEnable;
            sd.liftOff = (byte)Math.Max(pd.LiftOffHeight - 2, 0);
            sd.CurrentDPIStage = (MouseDPIStageTypes)pd.CurrentDPI;
            sd.AllowDPIStage = (MouseDPIStageTypes)pd.DPILevelAllow;
            for (int i = 0; i < CommDefine.DPI_STAGE; i++)
            {
                // The device keeps steps of 50: a file value it rounded down stays as it is.
                if (sd.MouseDPIs[i].DPI_X / 50 != pd.FWData[8 + 2 * i])
                    sd.MouseDPIs[i].DPI_X = pd.FWData[8 + 2 * i] * 50;
                if (sd.enableXY && sd.MouseDPIs[i].DPI_Y / 50 != pd.FWData[9 + 2 * i])
                    sd.MouseDPIs[i].DPI_Y = pd.FWData[9 + 2 * i] * 50;
            }

            for (int ui = 0; ui < CommDefine.MOUSE_NORMAL_NUM; ui++)
            {
                int fw = usb.UITOFWBTN(ui, 0);
                if (!SameBytes(pd, filePd, 0x137 + ButtonData.FW_SIZE * fw, ButtonData.FW_SIZE))
                    modeData.mousenormalkeys[ui] = ToBtnKey(pd.GetBtnData(fw));
            }

            LightingData ld = modeData.lightData;
            ld.lightKind = pd.GetLightingSwitch() ? LightingData.LightKind.EffectLighting : LightingData.LightKind.BackLighting;
            ld.enableSyncWithSystem = pd.GetlightingSyncWithSystem();
            // Brightness and the seven background colours.
            if (!SameBytes(pd, filePd, 0x12, 0x28 - 0x12))
            {
                pd.GetBackgroundlight(ld);
                for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
                    ld.btnColor[i] = ld.mouselightingkeys[i].lightBtnColor;
            }
            // The effects are files, which a block does not name: other effects than the file's
            // read back as none.
            if (!SameBytes(pd, filePd, 0x28, 0x12F - 0x28))
                Array.Clear(ld.btnEffectCheck, 0, ld.btnEffectCheck.Length);
            return modeData;
        }

        private static bool SameBytes(ProfileDATA a, ProfileDATA b, int pos, int len)
        {
            for (int i = pos; i < pos + len; i++)
            {
                if (a.FWData[i] != b.FWData[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The key a button function reads back as, the inverse of SetButtonData. A macro (also a
        /// shortcut or double click played as one) reads back as a macro key without a macro file.
        /// </summary>
        private static BtnKey ToBtnKey(ButtonData bd)
        {
            byte p = bd.parameter[0];
            switch (bd.Func)
            {
                case ButtonData.FUNC_TABLE.MouseBtnRemap:
                    // Bits 1, 2, 4, 8, 16 in the order LeftClick .. Foward.
                    return BtnKey.GetDeriveObj((byte)(MouseKey.FuncTypes.LeftClick + Array.IndexOf(new byte[] { 1, 2, 4, 8, 16 }, p)));
                case ButtonData.FUNC_TABLE.WheelFunc:
                    return BtnKey.GetDeriveObj((byte)(p == 0 ? MouseKey.FuncTypes.ScrollUp : MouseKey.FuncTypes.ScrollDown));
                case ButtonData.FUNC_TABLE.ConsumerEmulation:
                    // Usages in the order VolumeUp .. Stop.
                    return BtnKey.GetDeriveObj((byte)(MultimediaKey.FuncTypes.VolumeUp + Array.IndexOf(new byte[] { 233, 234, 226, 205, 182, 181, 183 }, p)));
                case ButtonData.FUNC_TABLE.KeyboardEmulation:
                    return new KeyboardKey((Keys)KBHook.FWCodeToVK(p));
                case ButtonData.FUNC_TABLE.DPIAdd: return BtnKey.GetDeriveObj((byte)DpiKey.FuncTypes.DpiUp);
                case ButtonData.FUNC_TABLE.DPISub: return BtnKey.GetDeriveObj((byte)DpiKey.FuncTypes.DpiDown);
                case ButtonData.FUNC_TABLE.CycleDPIAdd: return BtnKey.GetDeriveObj((byte)DpiKey.FuncTypes.CycleDpiUp);
                case ButtonData.FUNC_TABLE.CycleDPISub: return BtnKey.GetDeriveObj((byte)DpiKey.FuncTypes.CycleDpiDown);
                case ButtonData.FUNC_TABLE.TemporalCPIAdjustment:
                case ButtonData.FUNC_TABLE.DirectDPIChange:
                    DpiKey dpiKey = (DpiKey)BtnKey.GetDeriveObj((byte)(bd.Func == ButtonData.FUNC_TABLE.DirectDPIChange
                        ? DpiKey.FuncTypes.DirectDpiChange : DpiKey.FuncTypes.TemporalCpiAdjustment));
                    dpiKey.Stage = p + 1;
                    return dpiKey;
                case ButtonData.FUNC_TABLE.Aim:
                    SniperKey sniperKey = new SniperKey();
                    sniperKey.SliderValue = p * 50;
                    return sniperKey;
                case ButtonData.FUNC_TABLE.ProfileSwitch: return new ProfileSwitchKey();
                case ButtonData.FUNC_TABLE.CycleProfileIncrease: return BtnKey.GetDeriveObj((byte)ProfileSwitchKey.FuncTypes.CycleSwitchUp);
                case ButtonData.FUNC_TABLE.LaunchAP: return BtnKey.GetDeriveObj((byte)LaunchKey.FuncTypes.LaunchProgram);
                case ButtonData.FUNC_TABLE.DisableFunc: return new DisableKey();
                default: return new MacroKey();
            }
        }

        public void SetProfileID(int slot)
        {
            lock (m_usbLock)
            {
                usb.SetProfileID(slot);
            }
        }

        /// <summary>
        /// Puts a renamed profile's new name into the block of each slot that holds it (the slot
        /// lists already carry the new name when this is called).
        /// </summary>
        public void SetEditProfileName(string name)
        {
            string[] names = GetSlotNames(Main_Control.g_Setting.profileData);
            Thread thread = new Thread(delegate ()
            {
                ProfileDATA pd = usb.GetProfileData();
                lock (m_usbLock)
                {
                    for (int slot = 0; slot < names.Length; slot++)
                    {
                        if (names[slot] == name && m_fwData[slot] != null)
                        {
                            pd.SetData(m_fwData[slot]);
                            pd.ProfileName = name;
                            if (!usb.WriteProfileData(slot))
                            {
                                m_fwData[slot] = (byte[])pd.FWData.Clone();
                                m_fwModeData[slot] = ToModeData(pd);
                            }
                        }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The name the macro being edited now has.
        /// </summary>
        public void SetEditMacroName(string name)
        {
            m_editMacroName = name;
        }
        #endregion

        #region lighting preview
        public void PreviewLightingSwitch(int type)
        {
            lock (m_usbLock)
            {
                usb.PreviewLightingSwitch(type);
            }
        }

        public void PreviewBackgroundlighting(int btn, int brightness, int r, int g, int b, bool off)
        {
            lock (m_usbLock)
            {
                if (off)
                    usb.PreviewSetBackgroundlighting(btn, brightness, 0, 0, 0);
                else
                    usb.PreviewSetBackgroundlighting(btn, brightness, r, g, b);
            }
        }

        /// <summary>
        /// A cycle (buttons 1 to 4 share it) or a breathing of one button; EffectModeAll, a button
        /// without an effect, is shown dark. With off every colour is 0, as in ProfileDATA.
        /// </summary>
        public void PreviewlightingEffect(int btn, EffectData eff, bool off)
        {
            lock (m_usbLock)
            {
                if (eff.effMode == EffectData.EffectModeKind.EffectModeCycle)
                {
                    // Direction codes as ProfileDATA.SetCyclelight writes them.
                    usb.PreviewSetCycle(eff.direction == EffectData.EffectDirection.EffectLeft ? 4 : 3, eff.duration, eff.controlList.Count);
                    for (int i = 0; i < eff.controlList.Count; i++)
                    {
                        EffectData.ControlData cd = eff.controlList[i];
                        if (off)
                            usb.PreviewSetCycleColor(i, cd.iBrightness, 0, 0, 0);
                        else
                            usb.PreviewSetCycleColor(i, cd.iBrightness, cd.r, cd.g, cd.b);
                    }
                }
                else
                {
                    off |= eff.effMode == EffectData.EffectModeKind.EffectModeAll;
                    usb.PreviewSetBreathingSpeed(btn, eff.duration);
                    usb.PreviewSetBreathingNumber(btn, eff.controlList.Count);
                    for (int i = 0; i < eff.controlList.Count; i++)
                    {
                        EffectData.ControlData cd = eff.controlList[i];
                        if (off)
                            usb.PreviewSetBreathingColor(btn, i, cd.iBrightness, 0, 0, 0);
                        else
                            usb.PreviewSetBreathingColor(btn, i, cd.iBrightness, cd.r, cd.g, cd.b);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a whole lighting setting on the device, as LightingPanel.PutAllSetting does while
        /// no LightingPanel exists.
        /// </summary>
        public void SetPreviewLedStatus(LightingData ld)
        {
            if (ld.lightKind == LightingData.LightKind.BackLighting)
            {
                PreviewLightingSwitch((int)FelineLightingType.Background);
                for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
                {
                    if (ld.btnColorCheck[i])
                    {
                        Color color = LightColor(ld.btnColor[i]);
                        PreviewBackgroundlighting(i, ld.brightness, color.R, color.G, color.B, ld.enableDisLight);
                    }
                    else
                    {
                        PreviewBackgroundlighting(i, 0x64, 0, 0, 0, false);
                    }
                }
            }
            else
            {
                PreviewLightingSwitch((int)FelineLightingType.Effect);
                for (int i = 0; i < CommDefine.mouse_lighting_num; i++)
                {
                    EffectData eff = LoadEffect(ld, i);
                    if (eff != null)
                        PreviewlightingEffect(i, eff, ld.enableDisLight);
                }
            }
        }

        /// <summary>
        /// A swatch index as a colour, as LightingPanel.ChangeLightingButtonColor (25 is used as is).
        /// </summary>
        private Color LightColor(int colorRect)
        {
            return m_defaultMode.SetMouseColor(colorRect == 25 ? 25 : colorRect + 1);
        }

        /// <summary>
        /// The effect of lighting button i, loaded as LightingPanel.PutAllSetting loads it; null if
        /// the button has none.
        /// </summary>
        private static EffectData LoadEffect(LightingData ld, int i)
        {
            EffectData.EffectModeKind kind;
            if (!ld.btnEffectCheck[i] || !Enum.TryParse(ld.mouselightingkeys[i].effectKind, out kind))
                return null;
            FileManage effManage = LightingPanel.GetEffFileManage(kind);
            if (effManage == null)
                return null;

            EffDocument doc = new EffDocument();
            doc.kind = kind;
            doc.FullFilePathName = effManage.FilePath + ld.mouselightingkeys[i].effectname + effManage.FileExtension;
            EffectData eff = doc.LoadData();
            eff.effMode = kind;
            return eff;
        }
        #endregion

        #region OS settings
        /// <summary>
        /// Pointer speed 1..11 is the system slider's eleven notches, speeds 1, 2, 4, ... 20;
        /// enhance turns on the system's acceleration (thresholds 6 and 10).
        /// </summary>
        public void SetOSPointerSpeed(byte speed, bool enhance)
        {
            int[] mouse = enhance ? new int[] { 6, 10, 1 } : new int[] { 0, 0, 0 };
            SystemParametersInfo(SPI_SETMOUSE, 0, mouse, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
            SystemParametersInfo(SPI_SETMOUSESPEED, 0, (IntPtr)(speed <= 1 ? 1 : (speed - 1) * 2), SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
        }

        /// <summary>
        /// Double-click speed 1 (slow) .. 11 (fast): 900 ms down to 200 ms in steps of 70.
        /// </summary>
        public void SetOSDoubleClick(byte v)
        {
            SetDoubleClickTime((uint)(900 - (v - 1) * 70));
        }

        /// <summary>
        /// Lines scrolled per wheel notch, or a page per notch.
        /// </summary>
        public void SetOSWheelScrollSpeed(byte lines, bool perPage)
        {
            SystemParametersInfo(SPI_SETWHEELSCROLLLINES, perPage ? WHEEL_PAGESCROLL : lines, IntPtr.Zero, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE);
        }

        public void SetOSLeftHandMode(bool left)
        {
            SwapMouseButton(left);
        }
        #endregion

        #region linked programs
        /// <summary>
        /// Rereads which profiles are linked to a program (ModeData.profilepanelData).
        /// </summary>
        public void GetLinkList()
        {
            ZalleRa gs = Main_Control.g_Setting;
            m_linkList.Clear();
            foreach (string name in gs.m_profileManage.mouseProfileManage.fileList)
            {
                ModeData modeData = new ModeData();
                modeData.FullFilePathName = gs.profileData.ProfilePath + name + ".xml";
                ProfilePanelData link = modeData.profilepanelData;
                if (link.bLinkProgram && link.LinkProgramPath.Length > 0)
                    m_linkList[name] = Path.GetFileNameWithoutExtension(link.LinkProgramPath);
            }
        }

        /// <summary>
        /// While a linked program runs its profile is the current one; when none runs any more,
        /// the profile from before comes back.
        /// </summary>
        private void LinkTimer_Tick(object sender, EventArgs e)
        {
            string linked = null;
            foreach (KeyValuePair<string, string> link in m_linkList)
            {
                if (Process.GetProcessesByName(link.Value).Length > 0)
                {
                    linked = link.Key;
                    break;
                }
            }
            if (linked == m_linkProfile)
                return;

            if (m_linkProfile == null)
                m_linkBackProfile = Main_Control.g_Setting.profileData.CurProfileName;
            m_linkProfile = linked;
            SwitchProfile(linked != null ? linked : m_linkBackProfile);
        }

        /// <summary>
        /// Makes a profile the current one as ProfilePanel does when one is chosen: its file, and
        /// its slot when profile switching is on. MSG_REFRESH_HID then lets an open ProfilePanel
        /// show it (it switches to m_profileManage.CurrentProfile).
        /// </summary>
        private void SwitchProfile(string name)
        {
            ZalleRa gs = Main_Control.g_Setting;
            gs.m_profileManage.CurrentProfile = name;
            gs.currentModeData.FullFilePathName = gs.profileData.ProfilePath + name + ".xml";
            if (gs.profileData.enableProfileSwitch)
            {
                int slot = Array.IndexOf(gs.profileData.FwProfileSwitchName, name);
                if (slot >= 0)
                    SetProfileID(slot);
            }
            gs.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_HID));
        }
        #endregion
    }
}

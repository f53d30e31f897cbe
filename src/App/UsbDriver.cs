/*
 * Drives a HID mouse through the native HidDevice wrapper. OpenUsbDriver registers the vendor and
 * product IDs, four usage page and usage pairs and a read callback, and gives the native side this
 * control's window handle so that plug and unplug notices arrive in WndProc. WndProc keeps
 * m_devList, one DEVICE_STATE per opened interface, and marks the driver open once the list holds
 * a multiple of four interfaces. Each command method builds a feature report whose first bytes are
 * 0x0C, a function byte and a subcommand, sends it with HidDevice_SetFeature to the interface
 * GetDeviceID finds, and sleeps; read commands then pull a reply with HidDevice_GetFeature and
 * check a status byte against COMMAND_SUCCESS. Unrequested input reports reach CallBack, which
 * applies DPI changes and runs the launch, website or text-paste action bound to a button. Command
 * methods return true on failure, while OpenUsbDriver returns true on success.
 */
using GARREVEX.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using App.Struct;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// Derives from ContainerControl so it has a window handle and a WndProc; OpenUsbDriver passes
    /// that handle to the native layer.
    /// </summary>
    internal class UsbDriver : ContainerControl
    {
        public const int PROFILE_NAME_SIZE = 256;
        /// <summary>
        /// Passed as the last argument of every HidDevice call in this class.
        /// </summary>
        private const uint MyProductID = 0;
        private const int DataLength = 256;

        /// <summary>
        /// Copied into the capture descriptor by OpenUsbDriver, together with VendorID.
        /// </summary>
        public readonly uint ProductID = 12545;//0x3101
        public readonly uint VendorID = 10458;//0x28DA
        /// <summary>
        /// Filled by ReadProfileData from the device reply and serialised by WriteProfileData;
        /// CallBack also updates its CurrentDPI. The constructor assigns a fresh instance, which C#
        /// allows for a readonly field only there.
        /// </summary>
        public readonly HidStruct.ProfileDATA m_profileData = new HidStruct.ProfileDATA();
        /// <summary>
        /// Filled by ReadMacroData and serialised by WriteMacroData; being readonly, the field
        /// keeps the same instance for the life of the driver.
        /// </summary>
        public readonly HidStruct.MacroDATA m_MacroData = new HidStruct.MacroDATA();

        /// <summary>
        /// Backing delegates for the two explicit events: CallBack raises the first after a DPI
        /// switch, and WndProc raises the second when the open state changes.
        /// </summary>
        private EventHandler recFWMessageHandler;
        private EventHandler deviceChangeHandler;
        /// <summary>
        /// Set true by WndProc once a multiple of four interfaces is listed, and false when any
        /// interface is removed; OpenUsbDriver returns early while it is true.
        /// </summary>
        private bool m_bOpen;
        /// <summary>
        /// Delegate handed to native code as the read callback. It is kept in a field and held by
        /// gch so the garbage collector does not collect it while the native side can still call
        /// it.
        /// </summary>
        private HidDevice.CallBack eventCallBack;
        private GCHandle gch;

        /// <summary>
        /// Handlers receive an MSGSwitchDPI as the EventArgs and must cast it to read the DPI
        /// values.
        /// </summary>
        public event EventHandler OnRecFWMessage        //button feedback
        {
            add { this.recFWMessageHandler += value; }
            remove { this.recFWMessageHandler -= value; }
        }

        /// <summary>
        /// Raised from WndProc with null EventArgs, after m_bOpen has already been changed.
        /// </summary>
        public event EventHandler OnDeviceChange        //USB Plug_In_Out
        {
            add { this.deviceChangeHandler += value; }
            remove { this.deviceChangeHandler -= value; }
        }

        private HidDevice m_hidDev = new HidDevice();

        /// <summary>
        /// One entry per interface the native layer reported open, unique on the Usage and
        /// UsagePage pair. GetDeviceID reads it from other threads, and WndProc adds and removes
        /// entries, both under a lock on the list itself.
        /// </summary>
        private List<HidDevice.DEVICE_STATE> m_devList = new List<HidDevice.DEVICE_STATE>();

        public UsbDriver()
        {
            m_profileData = new HidStruct.ProfileDATA();
        }
        ~UsbDriver()
        {
        }

        //**************************************************************

        //**************************************************************

        public HidStruct.ProfileDATA GetProfileData()
        {
            return this.m_profileData;
        }
        public HidStruct.MacroDATA MacroData
        {
            get
            {
                return this.m_MacroData;
            }
        }

        /// <summary>
        /// Follows m_bOpen, which only WndProc changes.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.m_bOpen;
            }
        }

        //**************************************************************

        //**************************************************************

        private void CallBack(int ID, IntPtr pBuffer, int Length)
        {
            // Read callback registered in OpenUsbDriver. Data from any interface other than the
            // one GetDeviceID() returns is dropped before anything is copied.
            if (ID != GetDeviceID())
                return;

            // Copies the native buffer into managed memory; the cases below read bytes 0 to 4 at
            // most.
            byte[] byBuffer = new byte[Length];
            Marshal.Copy(pBuffer, byBuffer, 0, Length);

            // Only input reports whose first byte is 0x03 carry firmware events. Byte 1 then names
            // the event from FEATURE_REPORT, and values without a case are ignored.
            if (byBuffer[0] != 0x03)
                return;

            switch ((FEATURE_REPORT)byBuffer[1])
            {
                case FEATURE_REPORT.DPI_SWITCH:
                    {
                        // Byte 2 is the new DPI stage; bytes 3 and 4 are passed on unchanged as
                        // DPI_X and DPI_Y.
                        byte dpiLevel = byBuffer[2];
                        byte dpiX = byBuffer[3];
                        byte dpiY = byBuffer[4];

                        // The stage is stored in the profile data and, cast to MouseDPIStageTypes,
                        // in the current mode's settings before the event is raised and before the
                        // settings refresh.
                        m_profileData.CurrentDPI = dpiLevel;
                        ModeData modeData = Main_Control.g_Setting.currentModeData;
                        SettingsData settings = modeData.settingsData;
                        settings.CurrentDPIStage = (MouseDPIStageTypes)m_profileData.CurrentDPI;

                        // Handlers run on whatever thread invoked CallBack.
                        if (this.recFWMessageHandler != null)
                        {
                            MSGSwitchDPI msg = new MSGSwitchDPI();
                            msg.curDPILevel = dpiLevel;
                            msg.DPI_X = dpiX;
                            msg.DPI_Y = dpiY;
                            this.recFWMessageHandler(this, msg);
                        }

                        Main_Control.g_Setting.RefreshData(new SettingEvent(SettingEvent.MSG_LIST.MSG_REFRESH_SETTING));
                    }
                    break;

                case FEATURE_REPORT.LAUNCH_AP:
                    {
                        // Byte 3 is the firmware button index. Example: 35 gives profile 35 / 10 =
                        // 3, and FWTOUIBTN maps offset 5 of that block to UI button 2.
                        byte fwBtn = byBuffer[3];
                        // Firmware indices come in blocks of ten per profile slot.
                        int uiBtn = FWTOUIBTN(fwBtn, fwBtn / 10);
                        ModeData modeData = Main_Control.g_Setting.currentModeData;
                        // The UI index selects a binding in the current mode, whichever profile
                        // block the firmware index came from. The binding's name then picks one of
                        // three actions; any other name does nothing.
                        BtnKey btnKey = modeData.mousenormalkeys[uiBtn];
                        string keyName = btnKey.GetName();

                        // Program and website actions swallow every exception from Process.Start,
                        // so a path that cannot be started ends silently.
                        if (keyName == "LAUNCH_PROGRAM_FUNC")
                        {
                            LaunchKey launchKey = (LaunchKey)btnKey;
                            try
                            {
                                Process.Start(launchKey.launchPath);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else if (keyName == "LAUNCH_WEBSITE_FUNC")
                        {
                            LaunchKey launchKey = (LaunchKey)btnKey;
                            try
                            {
                                // If starting the URL directly throws, it is retried as an
                                // argument to xdg-open, and a failure there is swallowed as well.
                                Process.Start(launchKey.webPath);
                            }
                            catch (Exception)
                            {
                                // Debian's Mono does not pass a URL on to the desktop: its opener does.
                                try
                                {
                                    Process.Start("xdg-open", launchKey.webPath);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        else if (keyName == "TEXT")
                        {
                            // The cross-thread check is switched off around the paste so
                            // this.Handle can be used from the callback thread, and switched on
                            // again even if OutputText or DoPaste throws.
                            Control.CheckForIllegalCrossThreadCalls = false;
                            try
                            {
                                TextKey textKey = (TextKey)btnKey;
                                TextDocument textDoc = new TextDocument();
                                // The path is plain concatenation of FilePath, the key's textName
                                // and FileExtension, with nothing inserted between them.
                                textDoc.FullFilePathName = Main_Control.g_Setting.m_TextManage.FilePath + textKey.textName + Main_Control.g_Setting.m_TextManage.FileExtension;
                                string text = textDoc.OutputText();
                                KeyEventSimulation.DoPaste(this.Handle, text);
                            }
                            finally
                            {
                                Control.CheckForIllegalCrossThreadCalls = true;
                            }
                        }
                    }
                    break;
            }
        }

        //**************************************************************

        //**************************************************************


        public bool OpenUsbDriver()
        {
            // m_bOpen is set only by WndProc after the interfaces arrive, so a call made before
            // that point runs the whole setup again.
            if (m_bOpen)
                return true;

            HidDevice.CAPTURE_HID_DEVICE captureDev_HID;
            captureDev_HID = new HidDevice.CAPTURE_HID_DEVICE();
            // The usage array is sized to HidDevice.MAX_USAGE_DEVICE, but only its first four
            // entries are filled below.
            captureDev_HID.UsageDevice = new HidDevice.USAGE_DEVICE[HidDevice.MAX_USAGE_DEVICE];

            captureDev_HID.ProductID = ProductID;//0x3101
            captureDev_HID.VendorID = VendorID;//0x28DA
            // DeviceNumber 4 matches the four usage entries filled below and the multiple of four
            // that WndProc waits for.
            captureDev_HID.DeviceNumber = 4;

            // Entry 0, page 8 usage 75, is the interface GetDeviceID() looks up for every command.
            // Note that GetDeviceID takes usage first and page second, the reverse of the order
            // used here.
            captureDev_HID.UsageDevice[0].UsagePage = 8;
            captureDev_HID.UsageDevice[0].Usage = 75;
            // 0x4B

            captureDev_HID.UsageDevice[1].UsagePage = 12;
            captureDev_HID.UsageDevice[1].Usage = 1;
            // 0x01

            captureDev_HID.UsageDevice[2].UsagePage = 1;
            // Entry 2, page 1 usage 2, is the interface GetMouseDeviceID looks up for the firmware
            // version reply.
            captureDev_HID.UsageDevice[2].Usage = 2;                      // USB_USAGE_GD_MOUSE
            // 0x02

            captureDev_HID.UsageDevice[3].UsagePage = 1;
            captureDev_HID.UsageDevice[3].Usage = 6; //USB_USAGE_GD_KEYBOARD           
                                                        // 0x06

            HidDevice.HidDevice_SetCaptureDevice(ref captureDev_HID, MyProductID);

            // A previous call left a delegate held by gch; that handle is freed before the new
            // delegate replaces it, so the driver holds one handle per open.
            if (eventCallBack != null)
                gch.Free();
            // The handle is allocated before the delegate is handed to native code, so the
            // delegate is never collectable while registered.
            this.eventCallBack = this.CallBack;
            gch = GCHandle.Alloc(this.eventCallBack);

            //calls a "callback" function whenever a USB device sends data to the PC
            HidDevice.HidDevice_SetReadCallBack(this.eventCallBack, MyProductID);

            // Reading this.Handle creates the window if it does not exist yet, and device messages
            // then come back to WndProc as WM_DEVICEMSG. A zero return means the open failed.
            int bRet = HidDevice.HidDevice_Open(this.Handle, HidDevice.WM_DEVICEMSG, MyProductID);
            if (bRet == 0)
                return false;
            return true;
        }

        public void CloseUsbDriver()
        {
            // Only the native close is called. m_bOpen and m_devList change solely in WndProc, and
            // gch stays allocated until the next OpenUsbDriver frees it.
            HidDevice.HidDevice_Close(MyProductID);
        }

        /// <summary>
        /// Two's-complement checksum: it adds the first nSz bytes in an int and negates the sum,
        /// keeping the low byte, so the data bytes plus the checksum sum to 0 modulo 256. Example:
        /// 0x10 and 0x20 sum to 0x30, giving 0xD0, and 0x30 + 0xD0 = 0x100. An nSz of 0 yields 0.
        /// </summary>
        private byte GetChecksum(byte[] pbyReport, int nSz)
        {
            int val = 0;
            for (int i = 0; i < nSz; ++i)
            {
                val += pbyReport[i];
            }
            // ~val + 1 equals -val; the cast to byte below keeps only the low eight bits.
            val = ~val + 1;

            return (byte)val;
        }

        private uint GetDeviceID()
        {
            
            // This is the interface that every feature command uses. GetMouseDeviceID (the mouse
            // interface) is only used to read the firmware version reply.
            return GetDeviceID(75, 8);
        }

        /// <summary>
        /// The mouse interface, usage 2 on page 1, matching entry 2 of the capture list.
        /// </summary>
        private uint GetMouseDeviceID()
        {
            return GetDeviceID(2, 1);
        }

        /// <summary>
        /// Linear search in which the first entry with both values equal wins; WndProc keeps the
        /// entries unique on that pair.
        /// </summary>
        private uint GetDeviceID(uint Usage, uint UsagePage)
        {
            // Returns 0 when no listed device matches, so commands sent before plugging in go to
            // ID 0. Reports and commands ask from other threads, so the list is locked here and
            // where WndProc adds or removes an entry.
            uint dwDeviceID = 0;
            lock (this.m_devList)
            {
                foreach (HidDevice.DEVICE_STATE itDevState in this.m_devList)
                {
                    if (itDevState.Usage == Usage && itDevState.UsagePage == UsagePage)
                    { dwDeviceID = itDevState.ID; break; }
                }
            }
            return dwDeviceID;
        }

        /// <summary>
        /// Status byte values in replies. ReadProfileData, ReadMacroNameList and ReadMacroData test
        /// byte 0 of the reply, while GetFWVersion tests byte 1.
        /// </summary>
        private enum COMMAND_RESULT : int
        {
            COMMAND_SUCCESS = 0xB0,
            COMMAND_FAIL = 0xB1,
        }

        /// <summary>
        /// Event codes found in byte 1 of input reports that start with 0x03; CallBack acts only on
        /// DPI_SWITCH and LAUNCH_AP.
        /// </summary>
        private enum FEATURE_REPORT : int
        {
            LOCK_UNLOCK = 0xA1,
            PROFILE_SWITCH = 0xA2,
            DPI_SWITCH = 0xA3,
            REPORT_RATE = 0xA4,
            LAUNCH_AP = 0xA5,
            WEB_SHARE = 0xA8,
            SMART_MACRO_REC = 0xA7,
            HW_RESET = 0xA9,
        }


        //**************************************************************

        //**************************************************************
        public bool ReloadEEPROM()
        {
            // Each HidDevice call ORs in its negated success flag, so bRet stays false only when
            // every call succeeded; every command method below follows this pattern.
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C; //CONTROL_ID: FUNCTION_SETTING
            byReport[1] = 0xC4; //FUNCTION: RELOAD_MEMORY
            byReport[2] = 0x00;
            byReport[3] = 0x00;
            byReport[4] = 0x00;


            uint dwDeviceID = GetDeviceID();

            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 0x9, MyProductID));

            // Blocks the calling thread for 200 ms after the send, whether or not the send
            // succeeded.
            System.Threading.Thread.Sleep(200);
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool RestartMouse()
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C; //CONTROL_ID: FUNCTION_SETTING
            byReport[1] = 0xC4; //FUNCTION: RELOAD_MEMORY
            byReport[2] = 0x01; //RESTART_CONTROLLIER=0x01



            uint dwDeviceID = GetDeviceID();

            // Subcommand 0x01 of the same function goes out as a 264-byte report, unlike the
            // 9-byte ReloadEEPROM request.
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(120);
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool StopScript()
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C; //CONTROL_ID: FUNCTION_SETTING
            byReport[1] = 0xC4; //FUNCTION: RELOAD_MEMORY
            byReport[2] = 0x02; //STOP_SCRIPT=0x02


            uint dwDeviceID = GetDeviceID();

            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(120);
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool GetFWVersion(out byte byFWVersion)
        {
            // byFWVersion stays 0 unless the reply passes both checks below.
            byFWVersion = 0;
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C; //CONTROL_ID: FUNCTION_SETTING
            byReport[1] = 0xC4; //FUNCTION: RELOAD_MEMORY
            byReport[2] = 0x08; //GET_FW_VERSION=0x08
            uint dwDeviceID = GetDeviceID();

            // The request goes out as 9 bytes to the command interface, and 120 ms pass before the
            // reply is read.
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 0x9, MyProductID));

            System.Threading.Thread.Sleep(120);



            // The buffer is cleared and byte 0 set to report ID 0 before the read, so request
            // bytes left in the buffer cannot pass for reply bytes.
            Array.Clear(byReport, 0, byReport.Length);

            byReport[0] = 0x00;
            // The reply is read from the mouse interface, not from the interface the request went
            // to.
            dwDeviceID = GetMouseDeviceID();

            bRet |= (!HidDevice.HidDevice_GetFeature(dwDeviceID, byReport, 0x9, MyProductID));//then read feedback



            // Byte 1 must be COMMAND_SUCCESS and bytes 2 and 3 must be the 0x55, 0xAA marker
            // before byte 4 is taken as the version. A success status without the marker returns
            // false with the version left at 0.
            if (byReport[1] == (byte)COMMAND_RESULT.COMMAND_SUCCESS)
            {
                if (byReport[2] == 0x55 && byReport[3] == 0xAA)
                    byFWVersion = byReport[4];
            }
            else
                bRet = true;
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool SetProfileID(int byProfile)
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC4;
            // Subcommand 0x07 carries the profile number in byte 3; the int is cast to byte, so
            // only its low eight bits are sent.
            byReport[2] = 0x07;
            byReport[3] = (byte)byProfile;


            uint dwDeviceID = GetDeviceID();

            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(120);
            return bRet;
        }



        //**************************************************************

        //**************************************************************


        public bool SetCyclicProfile(int profileCnt)
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC4;
            // Subcommand 0x12 is shared with ReadCyclicProfile, and byte 4 tells them apart: 0
            // here, 1 there.
            byReport[2] = 0x12;
            byReport[3] = (byte)profileCnt;
            byReport[4] = 0;



            uint dwDeviceID = GetDeviceID();

            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(120);
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool ReadCyclicProfile(int profileCnt)
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC4;
            byReport[2] = 0x12;
            byReport[3] = (byte)profileCnt;
            // Byte 4 = 1 is the only difference from SetCyclicProfile. No GetFeature follows, so
            // the result reflects only the send.
            byReport[4] = 1;



            uint dwDeviceID = GetDeviceID();

            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(120);
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool ResetToDefault(int byProfile)
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC4;
            // Subcommand 0x0A carries the profile in byte 3, and the method waits 200 ms
            // afterwards, longer than most commands here.
            byReport[2] = 0x0A;

            byReport[3] = (byte)byProfile;


            uint dwDeviceID = GetDeviceID();

            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));
            System.Threading.Thread.Sleep(200);
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool ReadProfileData(int byProfile)
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC4;
            // Subcommand 0x0C with byte 4 = 0 asks for a profile. WriteProfileData sends the same
            // request with byte 4 = 1, and ReadMacroNameList sends exactly these bytes.
            byReport[2] = 0x0C;
            byReport[3] = (byte)byProfile;
            byReport[4] = 0;


            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 0x9, MyProductID));

            // 500 ms pass before the reply is fetched from the same interface.
            System.Threading.Thread.Sleep(500);


            Array.Clear(byReport, 0, byReport.Length);

            // The reply is read as report 0x05 with length 0x285 (645 bytes); byte 0 of the buffer
            // then holds the status.
            byReport[0] = 0x05;
            bRet |= (!HidDevice.HidDevice_GetFeature(dwDeviceID, byReport, 0x285, MyProductID));

            if (byReport[0] == (byte)COMMAND_RESULT.COMMAND_SUCCESS)
            {
                // The whole buffer, status byte included, goes to SetData. With any other status
                // the profile data is left alone and true is returned.
                m_profileData.SetData(byReport);
            }
            else
                bRet = true;
            return bRet;
        }


        //**************************************************************

        //**************************************************************
        public bool WriteProfileData(int byProfile)
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC4;
            byReport[2] = 0x0C;
            byReport[3] = (byte)byProfile;
            // Byte 4 = 1 makes this the write counterpart of the request ReadProfileData sends.
            byReport[4] = 1;


            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(200);



            // The buffer is cleared so that bytes OutData does not set are zero, both in the
            // outgoing report and in the checksum.
            Array.Clear(byReport, 0, byReport.Length);

            // OutData fills the buffer first; header bytes 0 to 2, written next, replace whatever
            // it put there.
            m_profileData.OutData(byReport);

            byReport[0] = 0x05;
            byReport[1] = 0x00;
            byReport[2] = (byte)byProfile;

            // The checksum covers the 644 bytes (568 + 24 + 50 + 2) starting at offset 4, so
            // header bytes 0 to 3 fall outside it. It has to be computed after OutData, and it
            // goes into byte 3.
            byte[] byWriteBuff = new byte[568 + 24 + 50 + 2];
            System.Array.Copy(byReport, 4, byWriteBuff, 0, byWriteBuff.Length);
            byReport[3] = GetChecksum(byWriteBuff, (568 + 24 + 50 + 2));

            // The data is sent as report 0x05 with length 0x285, the same size ReadProfileData
            // reads.
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 0x285, MyProductID));


            System.Threading.Thread.Sleep(200);



            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool PreviewLightingSwitch(int type)
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            // Function 0xC7 carries the lighting preview commands; subcommand 0x0C sends the type
            // in byte 3.
            byReport[1] = 0xC7;
            byReport[2] = 0x0C;

            byReport[3] = (byte)type;

            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(10);

            return bRet;
        }


        //**************************************************************

        //**************************************************************

        public bool PreviewSetCycle(int method, int duration, int number)
        {
            // Scales duration by 1000 / 512 with integer division: duration 3 gives 3000 / 512 =
            // 5.
            duration = duration * 1000 / 512;

            bool bRet = false;
            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC7;
            byReport[2] = 0x00;

            byReport[3] = (byte)method;
            // Sent little-endian in bytes 4 and 5. Example: duration 1000 becomes 1953 = 0x07A1,
            // so byte 4 = 0xA1 and byte 5 = 0x07. The masks keep each value inside
            // Convert.ToByte's range.
            byReport[4] = Convert.ToByte(duration & 0xff);
            byReport[5] = Convert.ToByte((duration >> 8) & 0xff);
            byReport[6] = (byte)number;

            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(5);

            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool PreviewSetCycleColor(int index, int brightness, int r, int g, int b)
        {
            bool bRet = false;
            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC7;
            byReport[2] = 0x01;

            byReport[3] = (byte)index;
            // brightness is scaled by 2.4 and rounded by Convert.ToByte: 100 gives 240, while
            // anything above 106 (107 × 2.4 = 256.8) or below 0 throws OverflowException.
            byReport[4] = Convert.ToByte(brightness * 2.4);
            // The colour components are cast to byte, which keeps only their low eight bits.
            byReport[5] = (byte)r;
            byReport[6] = (byte)g;
            byReport[7] = (byte)b;

            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(5);
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool PreviewSetBreathingSpeed(int btn, int duration)
        {
            // Speed is duration × 1000 / 1024 with integer division, raised to 1 when that gives
            // 0: duration 5 gives 4, and durations 0 and 1 give 1.
            int val = duration * 1000;
            int speed = val / 1024;
            if (speed == 0)
                speed = 1;

            bool bRet = false;
            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC7;
            byReport[2] = 0x02;

            // btn selects the zone code in byte 3: 0 gives 0x02, 1 to 4 give 0x00, 5 gives 0x01
            // and 6 gives 0x03; any other value leaves 0x00.
            switch (btn)
            {
                case 0:
                    byReport[3] = 0x02;
                    break;              //Wheel
                case 1:
                    byReport[3] = 0x00;
                    break;              //Front
                case 2:
                    byReport[3] = 0x00;
                    break;              //Rear
                case 3:
                    byReport[3] = 0x00;
                    break;              //DPI
                case 4:
                    byReport[3] = 0x00;
                    break;              //Report

                case 5:
                    byReport[3] = 0x01;
                    break;              //DPI color
                case 6:
                    byReport[3] = 0x03;
                    break;              //report color
            };

            // The cast keeps only the low eight bits, so speeds above 255 wrap around.
            byReport[4] = (byte)speed;
            byReport[5] = 1;
            byReport[6] = 1;

            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));
            System.Threading.Thread.Sleep(10);
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool PreviewSetBreathingNumber(int btn, int number)
        {
            bool bRet = false;
            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC7;

            // Here btn selects the subcommand itself: 0 gives 0x07, 1 to 4 give 0x03, 5 gives 0x05
            // and 6 gives 0x09. Any other value leaves byte 2 at 0x00, the subcommand
            // PreviewSetCycle sends.
            switch (btn)
            {
                case 0:
                    byReport[2] = 0x07;
                    break;              //Wheel
                case 1:
                    byReport[2] = 0x03;
                    break;              //Front
                case 2:
                    byReport[2] = 0x03;
                    break;              //Rear
                case 3:
                    byReport[2] = 0x03;
                    break;              //DPI
                case 4:
                    byReport[2] = 0x03;
                    break;              //Report

                case 5:
                    byReport[2] = 0x05;
                    break;              //DPI color
                case 6:
                    byReport[2] = 0x09;
                    break;              //report color
            };

            byReport[3] = (byte)number;

            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(10);
            return bRet;
        }

        //**************************************************************

        //**************************************************************

        public bool PreviewSetBreathingColor(int btn, int index, int brightness, int r, int g, int b)
        {
            bool bRet = false;
            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC7;

            // Uses the same btn layout as PreviewSetBreathingNumber, with colour subcommands 0x08,
            // 0x04, 0x06 and 0x0A; an unlisted btn sends 0x00.
            switch (btn)
            {
                case 0:
                    byReport[2] = 0x08;
                    break;              //Wheel
                case 1:
                    byReport[2] = 0x04;
                    break;              //Front
                case 2:
                    byReport[2] = 0x04;
                    break;              //Rear
                case 3:
                    byReport[2] = 0x04;
                    break;              //DPI
                case 4:
                    byReport[2] = 0x04;
                    break;              //Report

                case 5:
                    byReport[2] = 0x06;
                    break;              //DPI color
                case 6:
                    byReport[2] = 0x0A;
                    break;              //report color
            };
            byReport[3] = (byte)index;
            // Uses the same 2.4 brightness scaling and overflow limit as PreviewSetCycleColor.
            byReport[4] = Convert.ToByte(brightness * 2.4);
            byReport[5] = (byte)r;
            byReport[6] = (byte)g;
            byReport[7] = (byte)b;


            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(10);
            return bRet;
        }
        //**************************************************************

        //**************************************************************

        public bool PreviewSetBackgroundlighting(int btn, int brightness, int r, int g, int b)
        {
            bool bRet = false;
            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC7;
            byReport[2] = 0x0B;

            // This btn numbering differs from the breathing methods: 0 gives target 0x06, 1 to 5
            // give 0x01 to 0x05, and 6 gives 0x07; any other value leaves 0.
            switch (btn)
            {
                case 0:
                    byReport[3] = 0x06;
                    break;              //SET
                case 1:
                    byReport[3] = 0x01;
                    break;              //Wheel
                case 2:
                    byReport[3] = 0x02;
                    break;              //Front
                case 3:
                    byReport[3] = 0x03;
                    break;              //Rear
                case 4:
                    byReport[3] = 0x04;
                    break;              //DPI
                case 5:
                    byReport[3] = 0x05;
                    break;              //Report
                case 6:
                    byReport[3] = 0x07;
                    break;              //Win
            };
            byReport[4] = (byte)r;
            byReport[5] = (byte)g;
            byReport[6] = (byte)b;


            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(10);


            // A second report with target 0 carries the brightness in byte 4, so colour and
            // brightness take two sends, each followed by a 10 ms pause; a failure in either makes
            // the result true.
            Array.Clear(byReport, 0, byReport.Length);
            byReport[0] = 0x0C;
            byReport[1] = 0xC7;
            byReport[2] = 0x0B;
            byReport[3] = 0;
            byReport[4] = Convert.ToByte(brightness * 2.4);

            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(10);
            return bRet;
        }


        //**************************************************************

        //**************************************************************
        public bool ReadMacroNameList(byte byProfile)
        {
            bool bRet = false;

            byte[] byReport = new byte[0x400];
            byReport[0] = 0x0C;
            byReport[1] = 0xC4;
            // The request bytes match ReadProfileData's. Only the reply differs: report 0x0B,
            // 0x1E5 bytes, read after 110 ms.
            byReport[2] = 0x0C;
            byReport[3] = byProfile;
            byReport[4] = 0x00;


            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 0x9, MyProductID));

            System.Threading.Thread.Sleep(110);

            Array.Clear(byReport, 0, byReport.Length);
            byReport[0] = 0x0B;
            bRet |= (!HidDevice.HidDevice_GetFeature(dwDeviceID, byReport, 0x1e5, MyProductID));

            if (byReport[0] == (byte)COMMAND_RESULT.COMMAND_SUCCESS)
            {
                // Byte 4 counts two-byte units of name data starting at offset 5. Example: 12
                // gives 24 bytes, while a count above 128 exceeds 0x100 and nothing is copied.
                int length = byReport[4] * 2;

                if (length <= 0x100)
                {
                    byte[] data = new byte[length];
                    Buffer.BlockCopy(byReport, 5, data, 0, length);
                }

            }
            else
                bRet = true;
            return bRet;
        }

        //**************************************************************

        //**************************************************************
        public bool ReadMacroData(byte byBtn)
        {
            // The buffer and the reply length come from HidStruct.MacroDATA.SIZE; the request
            // itself is sent with length 264, like most commands here.
            const uint dwSize = HidStruct.MacroDATA.SIZE;

            bool bRet = false;
            byte[] byReport = new byte[dwSize];
            byReport[0] = 0x0C;
            byReport[1] = 0xC4;
            // Subcommand 0x0B puts the button in byte 3, and byte 4 = 0 asks for that button's
            // macro; WriteMacroData sends byte 4 = 1.
            byReport[2] = 0x0B;
            byReport[3] = byBtn;
            byReport[4] = 0;


            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(500);


            Array.Clear(byReport, 0, byReport.Length);

            // The reply is read as report 0x04 after a 500 ms wait. Byte 0 then holds the status,
            // and on success the whole buffer goes to SetData.
            byReport[0] = 0x04;
            bRet |= (!HidDevice.HidDevice_GetFeature(dwDeviceID, byReport, dwSize, MyProductID));

            if (byReport[0] == (byte)COMMAND_RESULT.COMMAND_SUCCESS)
            {
                m_MacroData.SetData(byReport);
            }
            else
                bRet = true;
            return bRet;
        }

        //**************************************************************

        //**************************************************************
        public bool WriteMacroData(byte byBtn)
        {
            const uint dwSize = HidStruct.MacroDATA.SIZE;

            bool bRet = false;
            byte[] byReport = new byte[dwSize];
            byReport[0] = 0x0C;
            byReport[1] = 0xC4;
            byReport[2] = 0x0B;
            byReport[3] = byBtn;
            byReport[4] = 1;


            uint dwDeviceID = GetDeviceID();
            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, 264, MyProductID));

            System.Threading.Thread.Sleep(500);


            Array.Clear(byReport, 0, byReport.Length);

            // OutData fills the buffer, and then bytes 0 to 2 are overwritten with report ID 0x04,
            // zero and the button.
            m_MacroData.OutData(byReport);

            byReport[0] = 0x04;
            byReport[1] = 0x00;
            byReport[2] = byBtn;

            // The checksum covers SIZE − 5 bytes starting at offset 4, so header bytes 0 to 3 and
            // the last byte of the report fall outside it. Example: a SIZE of 100 would sum bytes
            // 4 to 98.
            byte[] byWriteBuff = new byte[dwSize - 4 - 1];
            System.Array.Copy(byReport, 4, byWriteBuff, 0, byWriteBuff.Length);
            byReport[3] = GetChecksum(byWriteBuff, byWriteBuff.Length);

            bRet |= (!HidDevice.HidDevice_SetFeature(dwDeviceID, byReport, dwSize, MyProductID));


            // Waits another 500 ms after the data send, so the method blocks for about a second in
            // all.
            System.Threading.Thread.Sleep(500);



            return bRet;
        }


        //**************************************************************

        //**************************************************************

        //**************************************************************

        //**************************************************************


        public class MSGSwitchDPI : EventArgs
        {
            /// <summary>
            /// Filled from bytes 2, 3 and 4 of the DPI_SWITCH input report.
            /// </summary>
            public byte curDPILevel;
            public byte DPI_X;
            public byte DPI_Y;
        }

        /// <summary>
        /// Handles the device messages requested in OpenUsbDriver and passes messages on to
        /// base.WndProc, except when an interface already in the list is reported open again, where
        /// it returns early.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == HidDevice.WM_DEVICEMSG)
            {
                if (m.WParam.ToInt32() == HidDevice.DEVICE_MSG)        //USB Device[Plug-in or out]
                {
                    // LParam points to a native DEVICE_STATE, which is copied into a managed
                    // struct. MONITOROPEN adds it to the list, and MONITORCLOSE removes the
                    // matching entry.
                    HidDevice.DEVICE_STATE stDeviceState = (HidDevice.DEVICE_STATE)Marshal.PtrToStructure(m.LParam, typeof(HidDevice.DEVICE_STATE));
                    if (stDeviceState.bOpen == HidDevice.MONITOROPEN)
                    {
                        Console.WriteLine("MONITOROPEN:dwDeviceID=" + Convert.ToString(stDeviceState.ID, 16) + ",usage:0x"
                            + Convert.ToString(stDeviceState.Usage, 16) + ",uagePage:0x" + Convert.ToString(stDeviceState.UsagePage, 16));

                        // An interface already listed with the same Usage and UsagePage is
                        // ignored, which keeps m_devList unique on that pair.
                        for (int i = 0; i < m_devList.Count; ++i)
                        {
                            if (m_devList[i].Usage == stDeviceState.Usage && m_devList[i].UsagePage == stDeviceState.UsagePage)
                            {
                                return;
                            }
                        }

                        lock (m_devList)
                            m_devList.Add(stDeviceState);
                        // With four usages registered, the driver counts as open when the list
                        // size is a multiple of four: after the 4th entry, not after the 1st to
                        // 3rd.
                        if (m_devList.Count % 4 == 0 && m_devList.Count != 0)
                        {
                            //Has feature opened
                            this.m_bOpen = true;
                            this.deviceChangeHandler(this, null);
                        }
                    }
                    else if (stDeviceState.bOpen == HidDevice.MONITORCLOSE)
                    {
                        Console.WriteLine("MONITORCLOSE:dwDeviceID=" + Convert.ToString(stDeviceState.ID, 16) + ",usage:0x"
                        + Convert.ToString(stDeviceState.Usage, 16) + ",uagePage:0x" + Convert.ToString(stDeviceState.UsagePage, 16));

                        // index tracks the position inside the foreach so RemoveAt can be used.
                        // The break right after the removal is needed, because continuing a
                        // foreach after the list changes throws InvalidOperationException.
                        int index = 0;
                        foreach (HidDevice.DEVICE_STATE itDevState in this.m_devList)
                        {
                            if (itDevState.Usage == stDeviceState.Usage && itDevState.UsagePage == stDeviceState.UsagePage)
                            {
                                lock (this.m_devList)
                                    this.m_devList.RemoveAt(index);
                                break;
                            }
                            index++;
                        }

                        // Any single interface closing marks the driver closed and raises
                        // OnDeviceChange once; later closes find m_bOpen already false and raise
                        // nothing.
                        if (this.m_bOpen)
                        {
                            this.m_bOpen = false;
                            this.deviceChangeHandler(this, null);
                        }
                    }
                }


            }
            base.WndProc(ref m);
        }


        /// <summary>
        /// Maps UI button 0 to 9 in profile prof 0 to 4 to the firmware index prof × 10 + offset,
        /// with offsets 0, 1, 5, 4, 3, 6, 7, 8, 2, 9 for UI buttons 0 to 9. Example: UI button 2 in
        /// profile 3 gives 35. Any other uibtn or prof returns 0.
        /// </summary>
        public int UITOFWBTN(int uibtn, int prof)
        {
            int btnIndex = 0;

            //convert sw btn to firmwe btn
            switch (prof)
            {
                case 0:
                    if (uibtn == 0) { btnIndex = 0; }
                    else if (uibtn == 1) { btnIndex = 1; }
                    else if (uibtn == 2) { btnIndex = 5; }
                    else if (uibtn == 3) { btnIndex = 4; }
                    else if (uibtn == 4) { btnIndex = 3; }
                    else if (uibtn == 5) { btnIndex = 6; }
                    else if (uibtn == 6) { btnIndex = 7; }
                    else if (uibtn == 7) { btnIndex = 8; }
                    else if (uibtn == 8) { btnIndex = 2; }
                    else if (uibtn == 9) { btnIndex = 9; }
                    break;
                case 1:
                    if (uibtn == 0) { btnIndex = 10; }
                    else if (uibtn == 1) { btnIndex = 11; }
                    else if (uibtn == 2) { btnIndex = 15; }
                    else if (uibtn == 3) { btnIndex = 14; }
                    else if (uibtn == 4) { btnIndex = 13; }
                    else if (uibtn == 5) { btnIndex = 16; }
                    else if (uibtn == 6) { btnIndex = 17; }
                    else if (uibtn == 7) { btnIndex = 18; }
                    else if (uibtn == 8) { btnIndex = 12; }
                    else if (uibtn == 9) { btnIndex = 19; }
                    break;
                case 2:
                    if (uibtn == 0) { btnIndex = 20; }
                    else if (uibtn == 1) { btnIndex = 21; }
                    else if (uibtn == 2) { btnIndex = 25; }
                    else if (uibtn == 3) { btnIndex = 24; }
                    else if (uibtn == 4) { btnIndex = 23; }
                    else if (uibtn == 5) { btnIndex = 26; }
                    else if (uibtn == 6) { btnIndex = 27; }
                    else if (uibtn == 7) { btnIndex = 28; }
                    else if (uibtn == 8) { btnIndex = 22; }
                    else if (uibtn == 9) { btnIndex = 29; }
                    break;
                case 3:
                    if (uibtn == 0) { btnIndex = 30; }
                    else if (uibtn == 1) { btnIndex = 31; }
                    else if (uibtn == 2) { btnIndex = 35; }
                    else if (uibtn == 3) { btnIndex = 34; }
                    else if (uibtn == 4) { btnIndex = 33; }
                    else if (uibtn == 5) { btnIndex = 36; }
                    else if (uibtn == 6) { btnIndex = 37; }
                    else if (uibtn == 7) { btnIndex = 38; }
                    else if (uibtn == 8) { btnIndex = 32; }
                    else if (uibtn == 9) { btnIndex = 39; }
                    break;
                case 4:
                    if (uibtn == 0) { btnIndex = 40; }
                    else if (uibtn == 1) { btnIndex = 41; }
                    else if (uibtn == 2) { btnIndex = 45; }
                    else if (uibtn == 3) { btnIndex = 44; }
                    else if (uibtn == 4) { btnIndex = 43; }
                    else if (uibtn == 5) { btnIndex = 46; }
                    else if (uibtn == 6) { btnIndex = 47; }
                    else if (uibtn == 7) { btnIndex = 48; }
                    else if (uibtn == 8) { btnIndex = 42; }
                    else if (uibtn == 9) { btnIndex = 49; }
                    break;
            }

            return btnIndex;
        }


        /// <summary>
        /// Inverse of UITOFWBTN: fwbtn must lie in the block prof × 10 to prof × 10 + 9, and
        /// offsets 0 to 9 map to UI buttons 0, 1, 8, 4, 3, 2, 5, 6, 7, 9. Example: 35 with prof 3
        /// gives UI 2, which UITOFWBTN turns back into 35. A fwbtn outside the block, or a prof
        /// outside 0 to 4, returns 0.
        /// </summary>
        public int FWTOUIBTN(byte fwbtn, int prof)
        {
            int btnIndex = 0;

            //convert fw btn to sw btn
            switch (prof)
            {
                case 0:
                    if (fwbtn == 0) { btnIndex = 0; }
                    else if (fwbtn == 1) { btnIndex = 1; }
                    else if (fwbtn == 2) { btnIndex = 8; }
                    else if (fwbtn == 3) { btnIndex = 4; }
                    else if (fwbtn == 4) { btnIndex = 3; }
                    else if (fwbtn == 5) { btnIndex = 2; }
                    else if (fwbtn == 6) { btnIndex = 5; }
                    else if (fwbtn == 7) { btnIndex = 6; }
                    else if (fwbtn == 8) { btnIndex = 7; }
                    else if (fwbtn == 9) { btnIndex = 9; }
                    break;
                case 1:
                    if (fwbtn == 10) { btnIndex = 0; }
                    else if (fwbtn == 11) { btnIndex = 1; }
                    else if (fwbtn == 12) { btnIndex = 8; }
                    else if (fwbtn == 13) { btnIndex = 4; }
                    else if (fwbtn == 14) { btnIndex = 3; }
                    else if (fwbtn == 15) { btnIndex = 2; }
                    else if (fwbtn == 16) { btnIndex = 5; }
                    else if (fwbtn == 17) { btnIndex = 6; }
                    else if (fwbtn == 18) { btnIndex = 7; }
                    else if (fwbtn == 19) { btnIndex = 9; }
                    break;
                case 2:
                    if (fwbtn == 20) { btnIndex = 0; }
                    else if (fwbtn == 21) { btnIndex = 1; }
                    else if (fwbtn == 22) { btnIndex = 8; }
                    else if (fwbtn == 23) { btnIndex = 4; }
                    else if (fwbtn == 24) { btnIndex = 3; }
                    else if (fwbtn == 25) { btnIndex = 2; }
                    else if (fwbtn == 26) { btnIndex = 5; }
                    else if (fwbtn == 27) { btnIndex = 6; }
                    else if (fwbtn == 28) { btnIndex = 7; }
                    else if (fwbtn == 29) { btnIndex = 9; }
                    break;
                case 3:
                    if (fwbtn == 30) { btnIndex = 0; }
                    else if (fwbtn == 31) { btnIndex = 1; }
                    else if (fwbtn == 32) { btnIndex = 8; }
                    else if (fwbtn == 33) { btnIndex = 4; }
                    else if (fwbtn == 34) { btnIndex = 3; }
                    else if (fwbtn == 35) { btnIndex = 2; }
                    else if (fwbtn == 36) { btnIndex = 5; }
                    else if (fwbtn == 37) { btnIndex = 6; }
                    else if (fwbtn == 38) { btnIndex = 7; }
                    else if (fwbtn == 39) { btnIndex = 9; }
                    break;
                case 4:
                    if (fwbtn == 40) { btnIndex = 0; }
                    else if (fwbtn == 41) { btnIndex = 1; }
                    else if (fwbtn == 42) { btnIndex = 8; }
                    else if (fwbtn == 43) { btnIndex = 4; }
                    else if (fwbtn == 44) { btnIndex = 3; }
                    else if (fwbtn == 45) { btnIndex = 2; }
                    else if (fwbtn == 46) { btnIndex = 5; }
                    else if (fwbtn == 47) { btnIndex = 6; }
                    else if (fwbtn == 48) { btnIndex = 7; }
                    else if (fwbtn == 49) { btnIndex = 9; }
                    break;
            }

            return btnIndex;
        }
    }
}

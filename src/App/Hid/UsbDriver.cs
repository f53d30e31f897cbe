/*
 * Drives a HID device through the native HidDevice wrapper. It registers a capture filter and a
 * read callback, tracks attached interfaces from window messages, and sends configuration commands
 * as 65-byte feature reports. OpenUsbDriver must run first: the native layer then posts message
 * 0x502 to this control's window, and WndProc keeps m_devList and m_bOpen current and raises
 * OnDeviceChange. Each command method looks up its interface in m_devList through GetDeviceID,
 * writes a request that starts 0xAA 0x55 plus a command byte, sleeps for a CMD_DELAY-based time,
 * reads the reply into the same buffer and checks status byte 4 against FW_RESPOND. Long strings
 * and macros go through SetNameData and GetByteData in 64-byte chunks, while input reports arrive
 * through the static CallBack and become OnHwBtnPress events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;

namespace App.Hid
{
    /// <summary>
    /// Derives from ContainerControl so it has a window handle. OpenUsbDriver passes Handle to the
    /// native layer, and device attach and detach notifications come back to this control's WndProc
    /// as message 0x502.
    /// </summary>
    public class UsbDriver : ContainerControl
    {
        /// <summary>
        /// Event data for OnHwBtnPress; handlers receive it typed as EventArgs and must cast.
        /// iBtnIndex is the bit position of a changed button across the three state bytes (0 to
        /// 23), or 17 for the extra event raised when report byte 4 is nonzero. bPress is true for
        /// a bit that went from 0 to 1, and data holds report bytes 4 and 5.
        /// </summary>
        public class BtnEvent : EventArgs
        {
            public int iBtnIndex;
            public bool bPress;
            public Byte[] data = new Byte[2] ;
            public BtnEvent()
            {

            }
        };	
				
				/// <summary>
				/// Raised synchronously from inside ProcessCallBack with a BtnEvent: once for each
				/// changed button bit, plus once more for any button report with a nonzero byte 4.
				/// </summary>
				public event EventHandler OnHwBtnPress;

				/// <summary>
				/// Raised by WndProc with null arguments. It fires when the interface count reaches
				/// a nonzero multiple of six, and when an interface closes while m_bOpen is true.
				/// </summary>
				public event EventHandler OnDeviceChange;

				/// <summary>
				/// Copied with VendorID into the capture filter in OpenUsbDriver, so the native
				/// layer reports only devices that match this pair.
				/// </summary>
				public readonly UInt32 ProductID = 0x1102;
        public readonly UInt32 VendorID = 0x28DA;
				/// <summary>
				/// Within this class only WndProc assigns it. A true result from OpenUsbDriver does
				/// not set it, so it stays false until enough interfaces have reported open.
				/// </summary>
				public bool m_bOpen = false;
        /// <summary>
        /// Limit on busy replies for most retry loops; SetToDefault and SetEffectLighting use 200
        /// instead. At the default CMD_DELAY a pass of SetKeyDisable sleeps 515 + 15 = 530 ms, so
        /// 40 busy replies keep the caller waiting about 21 seconds.
        /// </summary>
        private const int m_iRetry = 40;		//command retry number
        /// <summary>
        /// 65535 is the largest value that the two little-endian length bytes of a request can
        /// carry.
        /// </summary>
        public const int MACRO_MAX_CONTENT = 65535;

        private const UInt32 MyProductID = 0;

        /// <summary>
        /// Target of the static CallBack. Each constructor overwrites it, so native reports are
        /// delivered only to the most recently constructed instance.
        /// </summary>
        private static UsbDriver g_usbDriver = null;
        /// <summary>
        /// Added to every caller-supplied mode number before sending, so mode 0 goes out as 1. Byte
        /// arithmetic wraps, so 255 goes out as 0. GetCurrentMode and GetKeyBoardBaseSetting take
        /// one off again when they read a mode back.
        /// </summary>
        private byte  byModeOffset = 1 ;
        /// <summary>
        /// Base wait in milliseconds around each feature transfer. It is public and writable, and
        /// every sleep in the class is derived from it; for example CMD_DELAY * 3 + 100 gives 145
        /// ms at the default of 15.
        /// </summary>
        public int CMD_DELAY = 15;	//command delay time 
        /// <summary>
        /// Bytes 1 to 3 of the last accepted button report, compared bit by bit with the next
        /// report. It starts all zero, so any bit set in the first report counts as a press.
        /// </summary>
        private Byte[] preBtnStauts = new byte[3];


        /// <summary>
        /// Status values read from byte 4 of a reply. The retry loops stop on anything other than
        /// busy, and only invalid returns early, so in most methods an unknown status passes like
        /// FW_ACK. GetKeySetting and GetAllKeySetting require 0xFA itself.
        /// </summary>
        enum FW_RESPOND  //firmware respond key value
        {
            FW_BUSY = 0xFB,
            FW_INVALID = 0xFE,
            FW_ACK = 0xFA
        };
        /// <summary>
        /// Written as byte 5 of the alarm/sleep name and LED commands to select which of the two
        /// settings a request addresses.
        /// </summary>
        public enum SettingEff
        {
            SettingAlert = 1,
            SettingSleep,

        };
				HidDevice m_hidDev = new HidDevice();
				/// <summary>
				/// Interfaces that WndProc has seen open, as copied DEVICE_STATE records.
				/// GetDeviceID searches this list to turn a usage and usage page into the native ID
				/// that every feature call needs, so commands find no interface until WndProc has
				/// filled it.
				/// </summary>
				List<HidDevice.DEVICE_STATE> m_devList = new List<HidDevice.DEVICE_STATE>();
				public UsbDriver()
        {
            System.Array.Clear(preBtnStauts, 0, preBtnStauts.Length);
            // Makes this instance the receiver of native read callbacks; a later UsbDriver
            // instance takes them over.
            g_usbDriver = this;
        }
				/// <summary>
				/// Delegate handed to native code as the read callback. The field and gch keep it
				/// reachable while the native layer may still call it.
				/// </summary>
				HidDevice.CallBack eventCallBack;
				private GCHandle gch;
				/// <summary>
				/// Releases the handle that roots the callback delegate. eventCallBack is non-null
				/// only after OpenUsbDriver has allocated gch, so Free is reached only for an
				/// allocated handle.
				/// </summary>
				~UsbDriver()
        {
            if (eventCallBack!=null)
            {
                gch.Free();
            }
        }

        /// <summary>
        /// Returns m_bOpen, so it reflects WndProc's interface tracking rather than the result of
        /// OpenUsbDriver.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return m_bOpen;
            }
        }

        /// <summary>
        /// Static entry point registered with the native layer, so the delegate holds no instance.
        /// Each call is forwarded to g_usbDriver, or dropped when no instance has been constructed.
        /// </summary>
        private static void CallBack(int ID, IntPtr pBuffer, int Length)
        {
            if (g_usbDriver != null)
            {
                g_usbDriver.ProcessCallBack(ID, pBuffer, Length);
            }
        }

        /// <summary>
        /// Copies the native report into a managed array. Reports from the interface with usage 1
        /// on usage page 0xFFC0 (capture entry 3) whose first byte is 3 are treated as button
        /// reports: their three state bytes are diffed against preBtnStauts and each change raises
        /// OnHwBtnPress. Such reports must be at least six bytes long, because bytes 1 to 5 are
        /// read.
        /// </summary>
        internal void ProcessCallBack(int ID, IntPtr pBuffer, int Length)
        {
            Byte[] buffer = new Byte[Length];
            Marshal.Copy(pBuffer, buffer, 0, Length);
            string strbuffer = "";
            int i = 0;
            int max = (Length < 8 ? Length : 8);
            for (i = 0; i < max; i++)
            {
                strbuffer = strbuffer + "0x" + System.Convert.ToString(buffer[i], 16) + " ";
            }

            // GetDeviceID returns 0 while that interface is not in m_devList, so button reports
            // are decoded only after WndProc has recorded it.
            UInt32 iID = GetDeviceID(1, 0xffc0);		//hid pointer
            if ((iID == ID) && (buffer[0] == 0x03))
            {
                // j walks state bytes buffer[1] to buffer[3] and k walks their bits, giving index
                // j * 8 + k. For example, buffer[2] changing from 0x00 to 0x04 is j = 1, k = 2, so
                // button 10 is reported pressed.
                for (int j = 0; j < 3; j++)
                {
                    int preByte = preBtnStauts[j];
                    int curByte = buffer[1+j];

                    for (int k = 0; k < (8); k++)
                    {
                        int index = j * 8 + k;
                        Byte bPre = (Byte)(preByte & (1 << k));
                        Byte bCur = (Byte)(curByte & (1 << k));

                        // Only bits that differ from the previous report raise an event, so a
                        // button held across repeated reports raises nothing further.
                        if (bPre != bCur)
                        {
                            // A bit that was 0 and is now set is a press; a bit that was set and
                            // is now 0 is a release. Both events carry bytes 4 and 5 of the
                            // current report.
                            if (bPre == 0)
                            {
                                strbuffer = "Btn:" + (index).ToString() + " Press";
                                if (OnHwBtnPress != null)
                                {
                                    BtnEvent evt = new BtnEvent();
                                    evt.iBtnIndex = index;
                                    evt.bPress = true;
                                    evt.data[0] = buffer[4];
                                    evt.data[1] = buffer[5];
                                    this.OnHwBtnPress(this, evt);
                                }
                            }
                            else
                            {
                                strbuffer = "Btn:" + (index).ToString() + " Release";
                                if (OnHwBtnPress != null)
                                {
                                    BtnEvent evt = new BtnEvent();
                                    evt.iBtnIndex = index;
                                    evt.bPress = false;
                                    evt.data[0] = buffer[4];
                                    evt.data[1] = buffer[5];
                                    this.OnHwBtnPress(this, evt);
                                }
                            }
                        }
                    }
                }
                // Apart from the bit diff, every button report with a nonzero byte 4 raises a
                // press with index 17, even when it repeats the previous report.
                if (buffer[4] != 0 && OnHwBtnPress != null)
                {
                    BtnEvent evt = new BtnEvent();
                    evt.iBtnIndex = 17;
                    evt.bPress = true;
                    evt.data[0] = buffer[4];
                    evt.data[1] = buffer[5];
                    this.OnHwBtnPress(this, evt);
                }
                // The baseline is saved only after all events have been raised. If a handler
                // throws, this line is not reached, and the same change is reported again with the
                // next report.
                System.Array.Copy(buffer, 1, preBtnStauts, 0, preBtnStauts.Length);
            }

        }
        #region private method
        //------------------------------private------------------------------

        //Usbdriver API---------------*/


        /*---------------- Open Device ---------------*/
        public bool OpenUsbDriver()
        {
            // Returns at once only once m_bOpen is set, which happens in WndProc. Until then,
            // repeated calls run the whole setup again.
            if (m_bOpen) return true;
            StringBuilder strVersion = new StringBuilder(128);
						HidDevice.HidDevice_Version(strVersion);
            HidDevice.CAPTURE_HID_DEVICE captureDev;	//set capture HID
            captureDev = new HidDevice.CAPTURE_HID_DEVICE();
            // The native struct has ten usage slots; only the first five are filled below, and the
            // rest keep their default zero values.
            captureDev.UsageDevice = new HidDevice.USAGE_DEVICE[10];	//init capture device

            int size = Marshal.SizeOf(typeof(HidDevice.CAPTURE_HID_DEVICE));

            captureDev.ProductID = this.ProductID;//Capture Device Condition,Product ID and Vendor ID and Usage Page and Usage
            captureDev.VendorID = this.VendorID;
            captureDev.DeviceNumber = 5;	//max handle device
            //--------------------------------------------------------

            captureDev.UsageDevice[0].UsagePage = 0x01;
            // Usage page and usage pairs that the native layer should capture. Entry 0 (page 1,
            // usage 6) is the interface all command methods address through GetDeviceID(0x6, 1,
            // 65). Entry 3 (page 0xFFC0, usage 1) is the interface ProcessCallBack decodes.
            captureDev.UsageDevice[0].Usage = 6;

            captureDev.UsageDevice[1].UsagePage = 0x01;
            captureDev.UsageDevice[1].Usage = 2;

            captureDev.UsageDevice[2].UsagePage = 0x0c;
            captureDev.UsageDevice[2].Usage = 1;

            captureDev.UsageDevice[3].UsagePage = 0xFFC0;
            captureDev.UsageDevice[3].Usage = 1;

            captureDev.UsageDevice[4].UsagePage = 0x01;
            captureDev.UsageDevice[4].Usage = 0x80;
            //--------------------------------------------------------

           HidDevice.HidDevice_SetCaptureDevice(ref captureDev, 0);	//init capture device

            // On a repeated open, the handle of the previous delegate is released before a new
            // delegate replaces it, so only one handle is live at a time.
            if (eventCallBack != null)
            {
                gch.Free();
            }
            eventCallBack = new HidDevice.CallBack(CallBack);
            // GCHandle.Alloc keeps the delegate reachable until gch.Free is called, either on the
            // next open or in the finalizer.
            gch = GCHandle.Alloc(eventCallBack);

           HidDevice.HidDevice_SetReadCallBack(eventCallBack, 0); //use event

            // Passes this control's window handle and 0x502, the message number WndProc handles,
            // so device state changes arrive as window messages. Reading Handle creates the window
            // if it does not exist yet.
            int ret = HidDevice.HidDevice_Open(this.Handle, 0x502, 0);
            // A zero result from the native open means failure. This method returns true for
            // success, the opposite sense to the command methods, which return true for failure.
            if (ret == 0)
            {
                return false;
            }
            return true;
        }
        /*---------------- Close Device ---------------*/
        public void CloseUsbDriver()
        {
            // Only the native close is called here. Within this class, m_devList and m_bOpen are
            // changed only by WndProc.
            HidDevice.HidDevice_Close(0);
        }
        /// <summary>
        /// Returns the ID of the first listed interface with this usage and usage page, or 0 when
        /// none is listed. Note that the arguments are usage first, then page, the reverse of the
        /// capture entries above.
        /// </summary>
        private UInt32 GetDeviceID(UInt32 Usage, UInt32 UsagePage)
        {
            UInt32 hidID = 0;
            foreach (HidDevice.DEVICE_STATE state in m_devList)
            {
                if ((state.Usage == Usage) && (state.UsagePage == UsagePage))
                {
                    hidID = state.ID;
                    break;	//find hid
                }
            }

            return hidID;
        }
        /// <summary>
        /// Like the two-argument overload, but also requires the feature report length in the
        /// interface's caps to equal FeatureReportByteLength. The command methods pass 65 to match
        /// their 65-byte buffers. Returns 0 when nothing matches.
        /// </summary>
        private UInt32 GetDeviceID(UInt32 Usage, UInt32 UsagePage, UInt32 FeatureReportByteLength)
        {
            UInt32 hidID = 0;
            IntPtr ptr;
            HidDevice.HIDP_CAPS caps;
            
            foreach (HidDevice.DEVICE_STATE state in m_devList)
            {
                if ((state.Usage == Usage) && (state.UsagePage == UsagePage))
                {
										// An interface that gives no caps is skipped, as in WndProc.
										ptr =  HidDevice.HidDevice_GETCAPS(state.ID, 0);
                    if (ptr == IntPtr.Zero)
                        continue;
                    caps = (HidDevice.HIDP_CAPS)Marshal.PtrToStructure(ptr, typeof(HidDevice.HIDP_CAPS));
                    if (caps.FeatureReportByteLength == FeatureReportByteLength)
                    {
                        hidID = state.ID;
                        break;	//find hid
                    }
                }
            }

            return hidID;
        }


        /* ----------------------- Set Device To Default ------------------------------
                    Set Flash to Default
                    (if return true reset the device)
            return: 
            true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
            false	:	command success
        ------------------after resetting  device, please re-open usb-hid if device is still exist--------- */
        public bool SetToDefault()
        {
            // Sends command 0x12 and repeats it while the device answers busy, up to 200 times.
            // Invalid returns true at once. As in the other methods, bRet collects transfer
            // failures from the HidDevice calls.
            bool bRet = false;
            // Byte 0 stays zero and the request starts at byte 1; the buffer is 65 bytes to match
            // the feature report length that GetDeviceID selected the interface by.
            byte[] TxBuff = new byte[65];
            // Selects the capture entry 0 interface (usage 6, page 1) whose feature report is 65
            // bytes; every command method uses this same lookup.
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                // The header is rewritten on every pass because GetFeature reads the reply into
                // TxBuff, overwriting the request bytes.
                TxBuff[1] = 0xaa;
                TxBuff[2] = 0x55;
                TxBuff[3] = 0x12;
                // Because || short-circuits, once bRet is true the later SetFeature and GetFeature
                // calls in the method are not made at all. This pattern is used throughout the
                // class.
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, (UInt32)65, 0);
                // At the default CMD_DELAY of 15 this waits 1075 ms before reading the status, the
                // longest wait of any command.
                Thread.Sleep(CMD_DELAY * 5 +1000);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY * 2);
                // The status byte is cast straight to FW_RESPOND; a value outside the enum ends
                // the loop the same way as an ACK.
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < 200));
            if (j >= 200)
            {
                bRet = true;
            }
            return (bRet);

        }

        /* ----------------------- Get DevInfo Method ----------------------
        bInfo: HWDevInfo type pointer
                (When Success store device info from firmware)
        return: 
        true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
        false	:	command success
    */
        public bool GetDeviceInfor(ref DevInfo devInfo)
        {
            // Command 0x80 is sent once. A busy reply shows a modal message box and returns true
            // instead of retrying; invalid returns true without a message.
            bool bRet = false;
            byte[] TxBuff = new byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            TxBuff[1] = 0xaa;
            TxBuff[2] = 0x55;
            TxBuff[3] = 0x80;
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            // Fixed sleeps replace polling: the reply is read once, 15 ms after the request at the
            // default delay, and then the method waits again.
            Thread.Sleep(CMD_DELAY);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            if (TxBuff[4] == (Byte)FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            else
            {
            }
            // The device info starts at reply byte 5, so the marshaled size of DevInfo must be at
            // most 60 bytes, or Marshal.Copy throws. The bytes pass through unmanaged memory so
            // that PtrToStructure can build devInfo using its marshaled layout.
            int iSize = Marshal.SizeOf(devInfo);
            IntPtr ptr = Marshal.AllocHGlobal(iSize);
            Marshal.Copy(TxBuff, 5, ptr, iSize);

            devInfo = (DevInfo)Marshal.PtrToStructure(ptr, devInfo.GetType());

            Marshal.FreeHGlobal(ptr);

            return (bRet);
        }

        /* ----------------------- SetEffectLighting ----------------------
           byMode:details reference to FWMode define	)
           Brightness	:	setting brightness color value(0~ 31)
           Duration	:	setting duration color value(0~ 31)
           Type	:	detail reference to FWEffect define	)
           return: 
           true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
           false	:	command success
        */
        public bool SetEffectLighting(Byte byMode, Byte Brightness, Byte Duration, FWEffect Type, Byte Direction)
        {
            // Converts the caller's zero-based mode to the device numbering, for example 0 to 1,
            // before it goes into byte 4 of command 0x06.
            byMode += byModeOffset;
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xaa;
                TxBuff[2] = 0x55;
                TxBuff[3] = 0x06;
                TxBuff[4] = byMode;
                TxBuff[5] = (Byte)Brightness;
                TxBuff[8] = (Byte)Duration;
                // Byte 6 value 1 marks a single effect; SetBackgroundLighting writes 2 in the same
                // position. GetEffectLighting reads this flag back from reply byte 7 to tell the
                // two apart.
                Byte effectType = 0x01;
                TxBuff[6] = effectType;
                // Maps FWEffect to the device effect code in byte 7. The codes are 1 to 5 and 7 to
                // 9, with 0x81 for LedOff and 0x82 for LedOn, and GetEffectLighting decodes the
                // same table.
                if (Type == FWEffect.Reactive)
                {
                    TxBuff[7] = 0x01;
                }
                else if (Type == FWEffect.Breathing)
                {
                    TxBuff[7] = 2;
                }
                else if (Type == FWEffect.Random)
                {
                    TxBuff[7] = 3;
                }
                else if (Type == FWEffect.Snake)
                {
                    TxBuff[7] = 4;
                }
                else if (Type == FWEffect.Fireworks)
                {
                    TxBuff[7] = 5;
                }
                else if (Type == FWEffect.Wave)
                {
                    TxBuff[7] = 0x07;
                }
                else if (Type == FWEffect.Ripple)
                {
                    TxBuff[7] = 8;
                }
                else if (Type == FWEffect.Reactive2)
                {
                    TxBuff[7] = 9;
                }
                else if (Type == FWEffect.LedOff)
                {
                    TxBuff[7] = 0x81;
                }
                else if (Type == FWEffect.LedOn)
                {
                    TxBuff[7] = 0x82;
                }
                // Direction is written to byte 9 only for Wave: 0 sends 3 and any other value
                // sends 4.
                if (Type == FWEffect.Wave)
                {
                    if (Direction == 0)
                    {
                        TxBuff[9] = 0x03;
                    }
                    else TxBuff[9] = 0x04;
                }
				
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, (UInt32)65, 0);
                Thread.Sleep(CMD_DELAY);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < 200));
            // Reaching 200 passes sets the failure result and shows a modal message box, which
            // blocks the calling thread until it is dismissed.
            if (j >= 200)
            {
                bRet = true;
                    MessageBox.Show(" SetEffectLighting Fail");
            }
            return (bRet);

        }

        /* ----------------------- SetBackgroundLigthing Method(small packet)
           byMode :		(Byte ) mode number (0 ~ 2)
           ledData:background led data
           bNowEnable:now enable modify background led
           return: 
           true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
           false	:	command success
        ----------------------- */
        public bool SetBackgroundLighting(Byte byMode, FWLed ledData, bool bNowEnable)
        {
            // Sends up to three kinds of packet. First comes a command 0x06 header with effect
            // type 2 and ledData's brightness, command and count. When byCmd is 1, the LED list
            // follows in 16-entry packets. If bNowEnable is set, a closing 0x06 packet follows
            // with 0x11 in byte 7.
            byMode += byModeOffset;
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            byte effectType = 0x02;
            //-------cmd 1 enable effect & effect type(background light)
            TxBuff[1] = 0xaa;
            TxBuff[2] = 0x55;
            TxBuff[3] = 0x06;
            TxBuff[4] = byMode;
            TxBuff[5] = ledData.byBrightness;
            TxBuff[6] = effectType;
            TxBuff[7] = ledData.byCmd;
            TxBuff[8] = ledData.Number;
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);

            // Only this first reply is checked. A busy or invalid answer returns true before any
            // LED data is sent; busy also shows a message box.
            if (TxBuff[4] == (Byte)FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_ACK)
            {
            }

            //--------------- cmd 2 background light customize (Scancode/Color)-------
            if (ledData.byCmd == 1)
            {
                // Packets needed = ceiling of Number / 16. For example, 20 LEDs give 20 / 16 = 1
                // plus 1 for the remainder of 4, so 2 packets, and the second carries 4 entries
                // with zeros after them.
                int iTotal = ledData.Number;
                int ledCount = 16; //single pakcet maximum data led count
                int index = 0;
                int times = (iTotal / ledCount) + ((iTotal % ledCount) > 0 ? 1 : 0);//send packet times

                for (int i = 0; i < times; i++)
                {
                    // Cleared for each packet, so a short final packet is zero after its last
                    // entry.
                    Array.Clear(TxBuff, 0, TxBuff.Length);
                    for (int k = 0; k < ledCount; k++)
                    {
                        // Each entry takes 4 bytes from byte 1: the scan code, then 0xFF, 0x00,
                        // 0x00. GetEffectLighting uses the 0xFF to recognise stored entries.
                        // scanCode must hold at least Number items.
                        TxBuff[1 + k * 4] = ledData.scanCode[index];
                        //Since old hardware has no background color function , we have to set all leds with the same color to look like background color
                        TxBuff[1 + k * 4 + 1] = 0xff;	
                        TxBuff[1 + k * 4 + 2] = 0x00;
                        TxBuff[1 + k * 4 + 3] = 0x00;
                        index++;
                        if (index >= iTotal)
                        {
                            break;
                        }
                    }
                    // Data packets are written without reading a status back; only CMD_DELAY
                    // separates them.
                    bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                    Thread.Sleep(CMD_DELAY);
                }
            }

            /*Send end flag and Activate mode 2*/
            if (bNowEnable)
            {
                // The closing packet reuses command 0x06, with byte 7 set to 0x11 and a zero count
                // in byte 8. Its reply is read into TxBuff but its status is not checked.
                TxBuff[1] = 0xaa;
                TxBuff[2] = 0x55;
                TxBuff[3] = 0x06;
                TxBuff[4] = byMode;
                TxBuff[5] = ledData.byBrightness;
                TxBuff[6] = effectType;
                TxBuff[7] = 0x11;
                TxBuff[8] = 0;
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
            }
            return (bRet);
        }

        /* ----------------------- Get Effect Lighting Method
            byMode:	(Byte ) mode number (0 ~ 2)
            byBrightness:	(Byte *) (out) get brightness value  (acceptable : 0 ~ 31)
            Type:	(FWEffect *) (out) 
			fwLed:		back ground led data
           return: 
           true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
           false	:	command success
        ------------------------ */
        public bool GetEffectLighting(Byte byMode, ref Byte byBrightness, ref FWEffect Type, ref FWLed fwLed)
        {
            // Sends command 0x86 for one mode. In the reply, byte 6 is the brightness, and byte 7
            // says whether a single effect (1) or a background LED list follows.
            byMode += byModeOffset;
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            TxBuff[1] = 0xaa;
            TxBuff[2] = 0x55;
            TxBuff[3] = 0x86;
            TxBuff[4] = byMode;
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            if (TxBuff[4] == (Byte)FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            else
            {

            }
            byBrightness = TxBuff[6];
            byte effectType = 0x01;
            // For a single effect, byte 8 holds the effect code, decoded with the same table
            // SetEffectLighting uses. An unknown code leaves Type as the caller passed it.
            if (effectType == TxBuff[7])
            {
                if (TxBuff[8] == 1)
                {
                    Type = FWEffect.Reactive;
                }
                else if (TxBuff[8] == 2)
                {
                    Type = FWEffect.Breathing;
                }
                else if (TxBuff[8] == 3)
                {
                    Type = FWEffect.Random;
                }
                else if (TxBuff[8] == 4)
                {
                    Type = FWEffect.Snake;
                }
                else if (TxBuff[8] == 5)
                {
                    Type = FWEffect.Fireworks;
                }
                else if (TxBuff[8] == 7)
                {
                    Type = FWEffect.Wave;
                }
                else if (TxBuff[8] == 8)
                {
                    Type = FWEffect.Ripple;
                }
                else if (TxBuff[8] == 9)
                {
                    Type = FWEffect.Reactive2;
                }
                else if (TxBuff[8] == 0x81)
                {
                    Type = FWEffect.LedOff;
                }
                else if (TxBuff[8] == 0x82)
                {
                    Type = FWEffect.LedOn;
                }
            }
            else 
            {			//background light dynamic
                // Background case: byte 8 is the LED count, and the entries arrive in further
                // reads of 15 entries each, starting at byte 5. For example, a count of 20 needs
                // 20 / 15 = 1 plus 1, so 2 reads.
                Type = FWEffect.BackLight;
                int iTotal = TxBuff[8];
                int ledCount = 15; //single pakcet maximum data led count
                int index = 0;
                Byte tempScancode = 0;
                int i;
                int iRetryTimes = (iTotal / ledCount) + ((iTotal % ledCount) > 0 ? 1 : 0);			//send packet times
                for (i = 0; i < iRetryTimes; i++)
                {
                    // These reads send no request of their own; they follow the single 0x86
                    // request above.
                    bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                    Thread.Sleep(CMD_DELAY);
                    {
                        int j;
                        for (j = 0; j < ledCount; j++)
                        {
                            // Only entries whose second byte is 0xFF are stored, so Number can end
                            // up lower than the count the device announced.
                            if (TxBuff[5 + j * 4 + 1] == 0xff)		//get effect color
                            {
                                // tempScancode is a Byte and indexes fwLed.scanCode, which must be
                                // large enough for every stored entry.
                                fwLed.scanCode[tempScancode] = TxBuff[5 + j * 4];
                                tempScancode++;
                            }
                            index++;
                            if (index >= iTotal)	break;
                        }
                    }
                }
                // Fills fwLed in the same shape that SetBackgroundLighting sends when byCmd is 1:
                // the brightness, the stored scan codes and their count.
                fwLed.byCmd = 1;
                fwLed.byBrightness = byBrightness;
                fwLed.Number = tempScancode;
            }
            return (bRet);
        }

        /* ----------------------- Write Memory ------------------------
        true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
        false	:	command success
        ---------------------- */
        public bool WriteMemory()
        {
            // Command 0x11 has no arguments. The method waits CMD_DELAY * 2 + 100 = 130 ms at the
            // default delay before reading the status, and retries on busy up to m_iRetry times.
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xaa;
                TxBuff[2] = 0x55;
                TxBuff[3] = 0x11;
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY * 2 + 100);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            return (bRet);
        }

        /* ----------------------- SetVolumeNumber Method ------------------------
            VolumeLevel	:	volume count number setting value (0 ~ 100)
                        bApControl	: enable  -> Windows  adjust volume 
                                        disable -> use current Volume setting
            return: 
            true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
            false	:	command success
        --------------- */
        public bool SetVolumeNumber(Byte VolumeLevel, bool bApControl)
        {
            // Writes command 0x08 once, with the level in byte 4 and bApControl as 1 or 0 in byte
            // 5. A busy reply shows a message box and returns true.
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);

            TxBuff[1] = 0xAA;			 //start flag
            TxBuff[2] = 0x55;			 //start flag
            TxBuff[3] = 0x08;			 //command
            TxBuff[4] = VolumeLevel;			 //setting volume value
            TxBuff[5] = Convert.ToByte(bApControl);

            //--- flash			
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            // Integer division: the default of 15 gives 7 ms waits here, the shortest in the
            // class.
            Thread.Sleep(CMD_DELAY / 2);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);		//wait flash response
            Thread.Sleep(CMD_DELAY / 2);
            //--- end of flash---------
            if (TxBuff[4] == (Byte)FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_ACK)
            {
            }
            return (bRet);
        }

        /* ----------------------- SetKeyBoardBaseSetting Method ---------
            byMode:	(Byte ) mode number (0 ~ 2)
            PollingRate: 0: 1000Hz ,	1: 500Hz, 2: 125Hz  , (firmware must be over 20150427 version)
            bChangeMode: if the flag is true mode will change mode to byMode 
                              and this mode will follow the setting lighting mode
                              if mode is 0xff mode will keep and setting lighting auto follow current mode .
            return: 
            true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
            false	:	command success
        -------------  */
        public bool SetKeyBoardBaseSetting(Byte byMode, Byte PollingRate, Byte byBrightness, bool bChangeMode)
        {
            // Command 0x04 carries the offset mode in byte 4, the polling rate in byte 5 and the
            // brightness in byte 6, and is retried on busy up to m_iRetry times.
            byMode += byModeOffset;
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;			 //start flag
                TxBuff[2] = 0x55;			 //start flag
                TxBuff[3] = 0x04;			 //command
                TxBuff[4] = byMode;			 //setting mode id
                TxBuff[5] = PollingRate;     //Polling Rate
                TxBuff[6] = byBrightness;     //brightness
                if (bChangeMode)
                {
                    // bChangeMode sets bit 7 of the mode byte; for example, mode 0 goes out as 1
                    // and then as 0x81.
                    TxBuff[4] = (Byte)(TxBuff[4] | 0x80);           //current mode setting
                }
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, (UInt32)65, 0);
                // At the default delay this is 145 ms before the status is read and 30 ms after
                // it.
                Thread.Sleep(CMD_DELAY * 3+100);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY * 2);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
                    MessageBox.Show("SetKeyBoardBaseSetting Fail");
            }
            return (bRet);
        }

        /* ----------------------- GetCurrentMode Method ---------
         byMode:	(Byte ) mode number (0 ~ 31)
          byN_KeyRollover:	(Byte *) (out) point type - get n-Key-Rollover from current mode (0 ~ 2)
                     0 = 1KeyRollover
                     1 = 6KeyRollover
                     2 = NKeyRollover
        return: 
             true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
             false	:	command success
     ------------- */
        public bool GetCurrentMode(out Byte byMode, out Byte byN_KeyRollover)
        {
            // The outputs are zeroed first, so every return path leaves them defined.
            byMode = 0;
            byN_KeyRollover = 0;
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xaa;
                TxBuff[2] = 0x55;
                TxBuff[3] = 0x84;
                // byMode is still 0 here, so command 0x84 is sent with mode byte 0.
                // GetKeyBoardBaseSetting reads the current mode back from the same command only
                // when its mode byte is 0.
                TxBuff[4] = byMode;
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY*2);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }

            // Reply byte 5 is the current mode counted from 1 and byte 7 the rollover setting
            // counted from 1; both are reduced by one. For example, bytes 2 and 3 give mode 1 and
            // rollover 2. A mode byte of 0 is treated as failure.
            if (!bRet)
            {
                if (TxBuff[5] > 0)
                {
                    byMode = Convert.ToByte(TxBuff[5] - 1);
                    byN_KeyRollover = Convert.ToByte(TxBuff[7] - 1);
                }
                else
                {
                    bRet = true;
                }
            }
            return (bRet);
        }

        /* ----------------------- GetKeyBoardBaseSetting Method ---------
           byMode : 		(in,out) (Byte) mode number (0 ~ 31) out:current mode
            PollingRate: 	(out) (Byte*) 	0: 1000Hz ,	1: 500Hz, 2: 125Hz  , (firmware must be over 20150427 version)
            byBrightness : 	(out) (Byte*) (Byte *) get brightness value  (acceptable : 0 ~ 31)
            return: 
            true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
            false	:	command success
        --------------- */
        public bool GetKeyBoardBaseSetting(ref Byte byMode, out Byte PollingRate, out Byte byBrightness)
        {
            // Because the offset is added in Byte arithmetic, byModeID is 0 only when the caller
            // passed 255. That is the case in which the current mode is copied back from byte 5
            // of the reply, one-based there as in GetCurrentMode.
            Byte byModeID = (Byte)(byMode + byModeOffset); // modeID+1
            // The outputs are zeroed first, so PollingRate is 0 when it is copied into byte 5 of
            // the request.
            PollingRate = 0;
            byBrightness = 0;
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xaa;
                TxBuff[2] = 0x55;
                TxBuff[3] = 0x84;
                TxBuff[4] = byModeID;				 //setting mode id
                TxBuff[5] = PollingRate;          //Polling Rate
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY*2);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            // Reply byte 6 is the polling rate and byte 9 the brightness. Byte 5 is the current
            // mode, counted from 1, and is copied back only when the current mode was requested;
            // for example, a reply byte 5 of 3 gives byMode 2.
            if (!bRet)
            {
                if (byModeID == 0)
                {
                    byMode = (Byte)(TxBuff[5] - byModeOffset);
                }
                PollingRate = TxBuff[6];
                byBrightness = TxBuff[9];
            }
            return (bRet);
        }

        //------------------------------------------------
        //-Set Profile Name Method
        //name: write utf-16 string
        //------------------------------------------------
        public bool SetProfileName(string name)
        {
            // Encodes the name as UTF-16 little-endian and caps the announced length at 256 bytes,
            // which is 128 characters. For example, a 10-character name is 20 bytes and fits in
            // one 64-byte chunk. The data is sent only if ready command 1 succeeded.
            Byte[] strArr = System.Text.UnicodeEncoding.Unicode.GetBytes(name);
            int DataLenth = strArr.Length;
            if (DataLenth > 256) DataLenth = 256;
            bool bRet = false;
            bRet = bRet || SetNameReadyCmd(1, DataLenth);
            if (!bRet)
            {
                bRet = bRet || SetNameData(DataLenth, strArr);
            }
            return bRet;
        }
        //this is write file ready to write flash--------------
        private bool SetNameReadyCmd(Byte iCmd, int iLen)
        {
            // Announces a write with command iCmd and the byte length in bytes 4 (low) and 5
            // (high); for example, 256 becomes 0x00, 0x01. Busy is not retried here: it shows a
            // message box and returns true.
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;

            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);

            TxBuff[1] = 0xAA;							 //head
            TxBuff[2] = 0x55;
            TxBuff[3] = iCmd;
            TxBuff[4] = (Byte)(iLen);
            TxBuff[5] = (Byte)(iLen >> 8);

            //->first packet share 64 byte  -other use 65 byte
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            KeyValue = (FW_RESPOND)TxBuff[4];
            if (KeyValue == FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (KeyValue == FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            else if (KeyValue == FW_RESPOND.FW_ACK)
            {
            }
            return (bRet);

        }
        //write packet data
        private bool SetNameData(int iLen, Byte[] StrArr)
        {
            // Sends the first iLen bytes of StrArr in 64-byte chunks at bytes 1 to 64, reading a
            // status after each chunk. For example, 100 bytes go as 64 and then 36. With iLen 0
            // nothing is sent and false is returned.
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;

            //flash packet count cal-------
            int onceLen = 64;
            int times = (iLen / onceLen) + ((iLen % onceLen) > 0 ? 1 : 0); //packet data write page count
            int index = 0;				//array index
            int j = 0;
            for (int i = 0; i < times; i++)
            {
                // Cleared before each chunk, so a short chunk is padded with zeros up to the full
                // report.
                Array.Clear(TxBuff, 0, TxBuff.Length);
                int len1 = onceLen;
                // The final chunk is shortened to what StrArr still holds, so StrArr may be
                // shorter than a whole number of chunks; the copy starts at offset 64 * index.
                if (StrArr.Length < (onceLen * (index + 1)))
                {
                    len1 = StrArr.Length - (onceLen * index);
                }

                System.Buffer.BlockCopy(StrArr, (onceLen * index), TxBuff, 1, len1);
                //->first packet share 64 byte  -other use 65 byte
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                //---cmd 2: store eeprom-
                Array.Clear(TxBuff, 0, TxBuff.Length);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                    // On busy the same chunk is sent again: i steps back and index does not
                    // advance, up to m_iRetry busy replies in a row.
                    if (++j >= m_iRetry)
                    {
                        return true;
                    }
                    i--;
                    continue;
                }
                if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                // Only an accepted chunk moves index on to the next 64 bytes and resets the busy
                // count j.
                index++;
                j = 0;
            }

            return (bRet);
        }


        /* -------------  write package format ----------
             0xAA 0x55 Cmd  
             Length_L<<8 | Length_H
             data................
           read  
             host  input                                    read output
                                                            pkg< 64 byte
             0xAA 0x55 Cmd                                 0xAA 0x55  Cmd  LenL LenH data checksum (pkg1 65 byte)
             data..........       read request with start      data
             packet index 
                                     
                                         <--------------     data .............
                                     
                                                            (last pkg pad to 65 byte)
        -------------*/
        public bool GetProfileName(out string name)
        {
            // Reads the name in two steps: command 0x81 returns the length, then GetNameData
            // collects that many bytes.
            name = "";
            bool bRet = false;
            int iLen = 0;
            // bRet starts false, so the ready command always runs; the data is read only if it
            // succeeded.
            bRet = bRet || SetNameReadyGetCmd(0x81, out iLen);

            // A length above 256 is replaced by 0, which gives an empty name without any further
            // reads.
            if (iLen > 256) iLen = 0;

            if (!bRet)
            {
                bRet = bRet || GetNameData(iLen, out name);
            }
            return bRet;
        }
        //set file read Ready cmd
        private bool SetNameReadyGetCmd(Byte iCmd, out int iLen)
        {
            // Sends the read request iCmd and repeats it while the device answers busy, up to
            // m_iRetry times. Invalid returns true with iLen left at 0.
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;

            iLen = 0;

            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;                      	 //head
                TxBuff[2] = 0x55;
                TxBuff[3] = iCmd;
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                    // j counts every reply that is not invalid, so the loop ends on the first
                    // non-busy answer with j at least 1.
                    j++;
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else
                {
                    j++;
                }
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }

            // The data length is read little-endian from bytes 5 and 6 of the last reply.
            iLen = TxBuff[5] + (TxBuff[6] << 8);
            return (bRet);

        }
        /// <summary>
        /// Collects iLen bytes from consecutive GetFeature reads, skipping byte 0 of each, so each
        /// read gives 64 bytes; for example, 100 bytes take two reads, copying 64 and then 36. It
        /// sends no request and checks no status, so it must follow a command that started the
        /// transfer. With iLen 0 it returns an empty array without reading.
        /// </summary>
        private bool GetByteData(int iLen, out Byte[] byteArray)
        {
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            byteArray = new Byte[iLen];
            //stat ret------------------------
            int headSize = 1;
            int onceLen = 65 - headSize;
            int times = (iLen / (onceLen)) + ((iLen % onceLen) > 0 ? 1 : 0);			//send packet times
            for (int i = 0; i < times; i++)
            {
                Array.Clear(TxBuff, 0, TxBuff.Length);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                // len1 is the offset of this chunk in byteArray; the last chunk copies only the
                // remaining iLen - len1 bytes, so the array is not overrun.
                int len1 = onceLen * i;
                if ((len1 + onceLen) > iLen)
                {
                    System.Buffer.BlockCopy(TxBuff, headSize, byteArray, (onceLen * i), iLen - len1);
                }
                else
                {
                    System.Buffer.BlockCopy(TxBuff, headSize, byteArray, (onceLen * i), onceLen);
                }
            }
            return (bRet);

        }
        /// <summary>
        /// Decodes the collected bytes as UTF-16 little-endian and trims NUL characters from both
        /// ends, so zero padding from the device does not appear in the name.
        /// </summary>
        private bool GetNameData(int iLen, out string name)
        {
            bool bRet = false;
            Byte[] byteArr = null;
            bRet = GetByteData(iLen, out byteArr);
            name = System.Text.UnicodeEncoding.Unicode.GetString(byteArr);
            name = name.Trim(new[] { '\0' });
            return (bRet);
        }
        /* -------------------------- Set Link Program Method ------------
            name:	write utf-16 string
        return: 
            true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
            false	:	command success
        ------------------ */
        public bool SetLinkProgram(string name)
        {
            // Same two-step write as SetProfileName, with the same 256-byte cap, but announced
            // with ready command 0x02.
            byte[] strArr = System.Text.UnicodeEncoding.Unicode.GetBytes(name);

            int DataLenth = strArr.Length;
            if (DataLenth > 256) DataLenth = 256;
            bool bRet = false;
            bRet = bRet || SetNameReadyCmd(0x02, DataLenth);
            if (!bRet)
            {
                bRet = bRet || SetNameData(DataLenth, strArr);
            }
            return (bRet);
        }

        /* ------------------------ GetLinkProgram Method ------------
            name: read utf-16 string
            
        return:
                true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
                false	:	command success
        -------------- */
        public bool GetLinkProgram(out string name)
        {
            name = "";
            bool bRet = false;
            int iLen = 0;
            // Read counterpart of SetLinkProgram: command 0x82 returns the length, which is capped
            // as in GetProfileName before GetNameData reads the data.
            bRet = bRet || SetNameReadyGetCmd(0x82, out iLen);
            if (iLen > 256) iLen = 0;

            if (!bRet)
            {
                bRet = bRet || GetNameData(iLen, out name);
            }
            return (bRet);
        }

        /* ---------------- Set Mode Name method ----------
          byMode: modeID
          name: utf-16  	
          return: 
          true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
          false	:	command success
        ---------- */
        public bool SetModeName(Byte byMode, string name)
        {
            // Command 0x07 announces the name for one mode, with the byte length in bytes 5 and 6,
            // and is retried on busy. SetNameData then sends the UTF-16 bytes; for example, "Game"
            // is 8 bytes in one chunk.
            byMode += byModeOffset;
            byte[] DataArr = System.Text.UnicodeEncoding.Unicode.GetBytes(name);

            int DataLenth = DataArr.Length;
            if (DataLenth > 256) DataLenth = 256;

            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x07;							 //command
                TxBuff[4] = byMode;
                TxBuff[5] = (Byte)DataLenth;
                TxBuff[6] = (Byte)(DataLenth >> 8);
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, (UInt32)65, 0);
                // At the default delay this is 65 ms after the write and 115 ms after the read.
                Thread.Sleep(CMD_DELAY + 50);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY + 100);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                    j++;
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else
                {
                    j++;
                }
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            if (!bRet)
            {
                bRet = bRet || SetNameData(DataLenth, DataArr);
            }
            return (bRet);
        }

        /* ----------------- Get Mode Name Method  ------------------
          byMode:			(in/out) Byte mode id( 0 ~ 2)
          name:			(out) utf-16 string 
         return: 
           true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
           false	:	command success
        ----------------*/
        public bool GetModeName(Byte byMode, out string name)
        {
            // Command 0x87 returns the name length in reply bytes 6 (low) and 7 (high). A value
            // above 256 is replaced by 0, so no data is read and the name stays empty.
            byMode += byModeOffset;
            name = "";
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x87;							 //command
                TxBuff[4] = byMode;
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                    j++;
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else
                {
                    j++;
                }
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            byMode = TxBuff[5];

            int iLen = (TxBuff[6] + (TxBuff[7] << 8));

            if (iLen > 256) iLen = 0;

            if (!bRet)
            {
                bRet = bRet || GetNameData(iLen, out name);
            }
            return (bRet);
        }

        /* ---------------- SetKeyMacroName Method  ------------------
            byMode: modelD
            KeyLocation:key code value , detail define to key value view
            macroName: utf-16

        return:
          true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
          false	:	command success
        ----------------*/
        public bool SetKeyMacroName(Byte byMode, Byte KeyLocation, string macroName)
        {
            // Writes command 0x03 once, with function value 4 in byte 6 and the name length in
            // bytes 7 and 8, then sends the UTF-16 data through SetNameData. A busy reply shows a
            // message box and returns true.
            byMode += byModeOffset;
            byte[] DataArr = System.Text.UnicodeEncoding.Unicode.GetBytes(macroName);

            int DataLenth = DataArr.Length;
            if (DataLenth > 256) DataLenth = 256;

            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);

            TxBuff[1] = 0xAA;							 //start flag
            TxBuff[2] = 0x55;							 //start flag
            TxBuff[3] = 0x03;							 //command
            TxBuff[4] = byMode;							 //setting mode id
            TxBuff[5] = KeyLocation;							 //key code number
            TxBuff[6] = 4;					 //Set Text
            TxBuff[7] = (Byte)DataLenth;
            TxBuff[8] = (Byte)(DataLenth >> 8);
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            if (TxBuff[4] == (Byte)FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_ACK)
            {
            }
            if (!bRet)
            {
                bRet = bRet || SetNameData(DataLenth, DataArr);
            }
            return (bRet);

        }

        /* ---------------- GetKeyMacroName Method  ------------------
            byMode:	(in/out) (Byte) mode id( 0 ~ 2)
            KeyLocation:	(in) (Byte) 	key define value
            macroName:		(out) utf-16
        return: 
          true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
          false	:	command success
        ---------------- */
        public bool GetKeyMacroName(Byte byMode, Byte KeyLocation, out string name)
        {
            // Read counterpart using command 0x83 with function 4. The length comes from reply
            // bytes 8 and 9 and is capped at 256, as in the other name reads.
            byMode += byModeOffset;
            name = "";
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x83;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = 4;					 //Set Text
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                    j++;
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else
                {
                    j++;
                }
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            byMode = TxBuff[5];
            KeyLocation = TxBuff[6];

            int iLen = (TxBuff[8] + (TxBuff[9] << 8));

            if (iLen > 256) iLen = 0;

            if (!bRet)
            {
                bRet = bRet || GetNameData(iLen, out name);
            }
            return (bRet);

        }

        /* ---------------- SetKeyTextName Method(for old method) 
                        use to unify firmware and software)
                See key macro name method and use utf-16 string
        ---------------- */
        public bool SetKeyTextName(Byte byMode, Byte KeyLocation, string name)
        {
            // Like SetKeyMacroName, but with FWBtnSetFunc.TextName in byte 6.
            byMode += byModeOffset;
            byte[] DataArr = System.Text.UnicodeEncoding.Unicode.GetBytes(name);

            int DataLenth = DataArr.Length;
            if (DataLenth > 256) DataLenth = 256;

            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.TextName;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;

            TxBuff[1] = 0xAA;							 //start flag
            TxBuff[2] = 0x55;							 //start flag
            TxBuff[3] = 0x03;							 //command
            TxBuff[4] = byMode;							 //setting mode id
            TxBuff[5] = KeyLocation;							 //key code number
            TxBuff[6] = (Byte)FunctonValue;					 //Set Text
            TxBuff[7] = (Byte)DataLenth;
            TxBuff[8] = (Byte)(DataLenth >> 8);
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            KeyValue = (FW_RESPOND)TxBuff[4];
            if (KeyValue == FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (KeyValue == FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            else if (KeyValue == FW_RESPOND.FW_ACK)
            {

            }
            if (!bRet)
            {
                // An empty name is still sent as one zero byte. SetNameData sends no chunk at all
                // for a length of 0, so this guarantees one data packet after the 0x03 header.
                if (DataLenth == 0)
                {
                    DataLenth = 1;
                    DataArr = new byte[1];
                }
                bRet = bRet || SetNameData(DataLenth, DataArr);
            }
            return (bRet);

        }

        /* -------------  GetKeyTextName Method  ------------------
            byMode:	(in/out)(Byte) mode id(0 ~ 2)
            KeyLocation:	(in) (Byte) key code value
            name:			(out) utf-16
        return: 
            true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
            false	:	command success
        --------------- */
        public bool GetKeyTextName(Byte byMode, Byte KeyLocation, out string name)
        {
            // Sends command 0x83 with TextName once. Reply bytes 8 and 9 give the length that
            // GetNameData then reads.
            byMode += byModeOffset;
            name = "";
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.TextName;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            TxBuff[1] = 0xAA;							 //start flag
            TxBuff[2] = 0x55;							 //start flag
            TxBuff[3] = 0x83;							 //command
            TxBuff[4] = byMode;							 //setting mode id
            TxBuff[5] = KeyLocation;							 //key code number
            TxBuff[6] = (Byte)FunctonValue;					 //Set Text
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            KeyValue = (FW_RESPOND)TxBuff[4];
            if (KeyValue == FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (KeyValue == FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            else if (KeyValue == FW_RESPOND.FW_ACK)
            {
            }
            byMode = TxBuff[5];
            KeyLocation = TxBuff[6];

            int iLen = (TxBuff[8] + (TxBuff[9] << 8));

            if (!bRet)
            {
                bRet = bRet || GetNameData(iLen, out name);
            }
            return (bRet);

        }
        /* ---------------- SetAlarmSLeepName Method  ------------------
            byMode: modelD
            effectMode: SettingAlert or SettingSleep
            name: utf-16

        return:
          true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
          false	:	command success
        ----------------*/
        public bool SetAlarmSLeepName(Byte byMode, SettingEff effMode, string name)
        {
            // Command 0x05 carries effMode in byte 5, value 2 in byte 6 and the name length in
            // bytes 7 and 8. After a non-busy, non-invalid reply, the UTF-16 data follows through
            // SetNameData.
            byMode += byModeOffset;
            byte[] DataArr = System.Text.UnicodeEncoding.Unicode.GetBytes(name);

            int DataLenth = DataArr.Length;
            if (DataLenth > 256) DataLenth = 256;

            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);

            TxBuff[1] = 0xAA;							 //start flag
            TxBuff[2] = 0x55;							 //start flag
            TxBuff[3] = 0x05;							 //command
            TxBuff[4] = byMode;							 //setting mode id
            TxBuff[5] = (Byte)effMode;							 //key code number
            TxBuff[6] = 2;					 //Set Text
            TxBuff[7] = (Byte)DataLenth;
            TxBuff[8] = (Byte)(DataLenth >> 8);
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            if (TxBuff[4] == (Byte)FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_ACK)
            {
            }
            if (!bRet)
            {
                bRet = bRet || SetNameData(DataLenth, DataArr);
            }
            return (bRet);
        }

        /* ---------------- GetAlarmSLeepName Method  ------------------
            byMode:	(Byte) mode id(0 ~ 2)
            effectMode: SettingAlert or SettingSleep
            name:		(out) utf-16
        return: 
          true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
          false	:	command success
        ---------------- */
        public bool GetAlarmSLeepName(Byte byMode, SettingEff effMode, out string name)
        {
            // Command 0x85 with value 2 in byte 6 is sent once. The length from reply bytes 8 and
            // 9 is capped at 256, as in the other name reads.
            byMode += byModeOffset;
            name = "";
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            TxBuff[1] = 0xAA;							 //start flag
            TxBuff[2] = 0x55;							 //start flag
            TxBuff[3] = 0x85;							 //command
            TxBuff[4] = byMode;							 //setting mode id
            TxBuff[5] = (Byte)effMode;							 //key code number
            TxBuff[6] = 2;					 //Set Text
            bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
            Thread.Sleep(CMD_DELAY);
            if (TxBuff[4] == (Byte)FW_RESPOND.FW_BUSY)
            {
                MessageBox.Show("Busy");
                return true;
            }
            else if (TxBuff[4] == (Byte)FW_RESPOND.FW_INVALID)
            {
                return true;
            }
            byMode = TxBuff[5];

            int iLen = (TxBuff[8] + (TxBuff[9] << 8));
            if (iLen > 256) iLen = 0;
            if (!bRet)
            {
                bRet = bRet || GetNameData(iLen, out name);
            }
            return (bRet);

        }


        /* ---------------- SetAlarmSLeepLed Method  ------------------
            byMode: modelD
            effectMode: SettingAlert or SettingSleep
            bEnable	:	true: enable led effect
        EffType	:	LED eff type
        iTime	:	effect time

        return:
            true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
            false	:	command success
        ----------------*/
        public bool SetAlarmSLeepLed(Byte byMode, SettingEff effMode, bool bEnable, Byte EffType, int Time)
        {
            // Command 0x05 again, but byte 6 carries bEnable as 1 or 0, byte 7 the effect type,
            // and bytes 8 and 9 Time little-endian. For example, 300 becomes 0x2C, 0x01; Time
            // keeps only its low 16 bits.
            byMode += byModeOffset;
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x05;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = (Byte)effMode;							 //key code number
                TxBuff[6] = Convert.ToByte(bEnable);					 //Set Text
                TxBuff[7] = EffType;
                TxBuff[8] = (Byte)(Time);
                TxBuff[9] = (Byte)(Time >> 8);
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                // At the default delay this waits 45 ms on each side of the status read.
                Thread.Sleep(CMD_DELAY*3);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY*3);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                    
                }

                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            return (bRet);
        }

        /* ---------------- GetAlarmSLeepLed Method  ------------------
            byMode:	(in/out) (Byte) mode id(0 ~ 2)
             effectMode: SettingAlert or SettingSleep
            bEnable	:	true: enable led effect
        EffType	:	LED eff type
        iTime	:	effect time
        return: 
          true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
          false	:	command success
        ---------------- */
        public bool GetAlarmSLeepLed(Byte byMode, SettingEff effMode, out bool bEnable, out Byte EffType, out int iTime)
        {
            // The outputs default to false, 0 and 0 and are overwritten only by reply fields that
            // are not 0xFF.
            byMode += byModeOffset;
            bEnable = false;
            EffType = 0;
            iTime = 0;
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);


            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x85;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = (Byte)effMode;							 //key code number
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY*3);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY*3);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }

                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }

            byMode = TxBuff[5];

            // Reply byte 7 is the enable flag (nonzero is true), byte 8 the effect type, and bytes
            // 9 and 10 the time little-endian. 0xFF marks a field as unset, and the default is
            // kept. For example, bytes 0x2C, 0x01 give 300; if either time byte is 0xFF, the time
            // stays 0.
            if (TxBuff[7] != 0xff)
            {
                bEnable = Convert.ToBoolean(TxBuff[7]);
            }
            if (TxBuff[8] != 0xff)
            {
                EffType = TxBuff[8];
            }

            if ((TxBuff[9] != 0xff) && (TxBuff[10] != 0xff))
            {
                iTime = (int)(TxBuff[9] + (TxBuff[10] << 8));
            }
            return (bRet);

        }
        #endregion

        #region Public_method
		/// <summary>
		/// Handles message 0x502, the number OpenUsbDriver registered, when WParam is 1. LParam
		/// then points to a DEVICE_STATE whose bOpen is 1 when an interface opened and 0 when it
		/// closed.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 0x502)
			{
				if (m.WParam.ToInt32() == 0x1)
				{
					// The state is copied out of native memory before use, and m_devList stores
					// these copies.
					HidDevice.DEVICE_STATE pData = (HidDevice.DEVICE_STATE)Marshal.PtrToStructure(m.LParam, typeof(HidDevice.DEVICE_STATE));
					do
					{
						if (pData.bOpen == 1)
						{
							string strLog = string.Format("MONITOROPEN:dwDeviceID={0}, usage:0x{1}, ,uagePage:0x{2}, DevNum:{3}",
		Convert.ToString((Int32)pData.ID, 16), Convert.ToString((Int32)pData.Usage, 16), Convert.ToString((Int32)pData.UsagePage, 16), Convert.ToString((Int32)m_devList.Count));
							Console.WriteLine(strLog);
							// Looks for a listed interface with the same usage and page. If both
							// the stored and the new interface give caps with equal feature,
							// output and input report lengths, the new ID replaces the stored one
							// and nothing is appended.
							for (int i = 0; i < m_devList.Count; i++)
							{
								if ((m_devList[i].Usage == pData.Usage) && (m_devList[i].UsagePage == pData.UsagePage))
								{
									HidDevice.DEVICE_STATE donew = (HidDevice.DEVICE_STATE)m_devList[i];
									{
										IntPtr ptr = HidDevice.HidDevice_GETCAPS(donew.ID, 0);
										if (ptr != IntPtr.Zero)
										{
											HidDevice.HIDP_CAPS caps1 = (HidDevice.HIDP_CAPS)Marshal.PtrToStructure(ptr, typeof(HidDevice.HIDP_CAPS));

											ptr = HidDevice.HidDevice_GETCAPS(pData.ID, 0);
											if (ptr != IntPtr.Zero)
											{
												HidDevice.HIDP_CAPS caps2 = (HidDevice.HIDP_CAPS)Marshal.PtrToStructure(ptr, typeof(HidDevice.HIDP_CAPS));
												if (caps1.FeatureReportByteLength == caps2.FeatureReportByteLength && caps1.OutputReportByteLength == caps2.OutputReportByteLength && caps1.InputReportByteLength == caps2.InputReportByteLength)
												{
													donew.ID = pData.ID;

													m_devList[i] = donew;
													return;
												}
											}
										}
										else
										{
											//if can not get the caps must have a fault device in the list so just remove it from list
											m_devList.RemoveAt(i);
											i--;
										}
									}

								}
							}

							//do not find device
							m_devList.Add(pData);

							// Otherwise the interface is appended. The device counts as open, and
							// OnDeviceChange fires, only when the list size is a nonzero multiple
							// of six, for example on the sixth entry; the first five are added
							// without an event.
							if (m_devList.Count % 6 == 0 && m_devList.Count != 0)
							{
								m_bOpen = true;
								if (OnDeviceChange != null)
									this.OnDeviceChange(this, null);
							}

						}
						else if (pData.bOpen == 0)
						{
                      

							// A close notification is matched by ID, and the matching entry is
							// removed from m_devList.
							for (int i = 0; i < m_devList.Count; i++)
							{
                              

								HidDevice.DEVICE_STATE state = (HidDevice.DEVICE_STATE)m_devList[i];
								if (state.ID == pData.ID)
									m_devList.RemoveAt(i);
							}
							string strLog = string.Format("MONITORCLOSE:dwDeviceID={0}, usage:0x{1}, ,uagePage:0x{2}, DevNum:{3}",
		Convert.ToString((Int32)pData.ID, 16), Convert.ToString((Int32)pData.Usage, 16), Convert.ToString((Int32)pData.UsagePage, 16), Convert.ToString((Int32)m_devList.Count)
		);
							Console.WriteLine(strLog);
							// A close while open clears m_bOpen and raises OnDeviceChange. Later
							// closes find m_bOpen already false and raise nothing until the device
							// opens again.
							if (m_bOpen)
							{
								m_bOpen = false;
								if (OnDeviceChange != null)
									this.OnDeviceChange(this, null);
							}
						}
					} while (false);

				}
			}
			base.WndProc(ref m);
		}

        /// <summary>
        /// Command 0x03 assigns a function to one key: byte 4 is the offset mode, byte 5 the key
        /// and byte 6 the FWBtnSetFunc value, here Disable. Invalid shows a message box and returns
        /// true. The Set-Key methods that follow use the same layout, with an argument in byte 7
        /// where one is needed.
        /// </summary>
        public bool SetKeyDisable(Byte byMode, Byte KeyLocation)
        {
            byMode += byModeOffset;
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.Disable;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x03;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = (Byte)FunctonValue;					 //Key Disable
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                // At the default delay this waits 515 ms before reading the status.
                Thread.Sleep(CMD_DELAY+500);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                    //Commmand complete
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            return (bRet);

        }
        /// <summary>
        /// Here byte 5 carries setKey and byte 7 carries KeyLocation, unlike the other Set-Key
        /// methods, which put KeyLocation in byte 5.
        /// </summary>
        public bool SetKeyToKeyboardKey(Byte byMode, Byte setKey, Byte KeyLocation)
        {
            byMode += byModeOffset;
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.ReKeyLocation;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x03;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = setKey;							 //key code number
                TxBuff[6] = (Byte)FunctonValue;					 //Key Board Change Key
                TxBuff[7] = KeyLocation;							 //dest key code number
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY+500);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                    //Commmand complete
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            return (bRet);
        }
        /// <summary>
        /// Sends MouseFunc in byte 6 and the FWMouseFunc value in byte 7, with the same busy retry
        /// and 515 ms wait as SetKeyDisable.
        /// </summary>
        public bool SetKeyHaveMouseKey(Byte byMode, Byte KeyLocation, FWMouseFunc MouseFunction)
        {
            byMode += (byModeOffset);
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.MouseFunc;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x03;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = (Byte)FunctonValue;					 //Key Board Change Key
                TxBuff[7] = (Byte)MouseFunction;					 //Mouse func value
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY+500);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY );
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                    //Commmand complete
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            return (bRet);
        }
        /// <summary>
        /// Sends MediaFunc in byte 6 and the FWMediaFunc value in byte 7, with the same busy retry
        /// and 515 ms wait as SetKeyDisable.
        /// </summary>
        public bool SetKeyHaveMediaKey(Byte byMode, Byte KeyLocation, FWMediaFunc mediaFunc)
        {
            byMode += byModeOffset;
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.MediaFunc;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x03;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = (Byte)FunctonValue;					 //Key Board Change Key
                TxBuff[7] = (Byte)mediaFunc;					 //media func value
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY+500);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                    //Commmand complete
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            return (bRet);
        }
        /* --------------- SetKeyWinShortcuts Method ----------------------------
            byMode: setting mode number (0 ~ 2)
            KeyLocation: setting access key code value 
            shortcuts: window key short cut key and funciton
            return: 
            true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
            false	:	command success
        -----------------*/
        public bool SetKeyWinShortcuts(Byte byMode, Byte KeyLocation, FWShortcutFunc shortcuts)
        {
            // Sends Shortcut in byte 6 and the FWShortcutFunc value in byte 7, with the same busy
            // retry and 515 ms wait as SetKeyDisable.
            byMode += byModeOffset;
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.Shortcut;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x03;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = (Byte)FunctonValue;					 //Key Board Change Key
                TxBuff[7] = (Byte)shortcuts;					 //shortcut func value
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY+500);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                    //Commmand complete
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            return (bRet);
        }
        /* --------------- SetMacroContents Method ----------------------------
            byMode: setting mode number (0 ~ 2)
            KeyLocation: setting access key code value 
            macroArr:	macro content byte array
            DataLenth:	macroArr size
            return: 
             true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
             false	:	command success
        -----------------*/
        public bool SetMacroContents(Byte byMode, Byte KeyLocation, Byte[] macroArr, int DataLenth)
        {
            // Announces a macro of DataLenth bytes in bytes 7 and 8, little-endian, so only the
            // low 16 bits are sent. Once the device is not busy, macroArr is streamed through
            // SetNameData; for example, 130 bytes go as chunks of 64, 64 and 2. The length is not
            // capped at 256 here.
            byMode += byModeOffset;
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.MacroFunc;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x03;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = (Byte)FunctonValue;					 //macro function
                TxBuff[7] = (Byte)DataLenth;					 //data length
                TxBuff[8] = (Byte)(DataLenth >> 8);					 //data length
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                // In this loop j counts every pass, as in SetNameReadyGetCmd, so an ACK on the
                // first pass leaves j at 1.
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                    j++;
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else
                {
                    j++;
                }
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));

            if (j >= m_iRetry)
            {
                bRet = true;
            }
            if (!bRet)
            {
                bRet = bRet || SetNameData(DataLenth, macroArr);
            }
            return (bRet);
        }
        /* --------------- GetKeyMacroContent Method ----------------------------
            byMode: setting mode number (0 ~ 2)
            KeyLocation: setting access key code value 
            byteArray:	macro content byte array
            return: 
             true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
             false	:	command success
        -----------------*/
        public bool GetKeyMacroContent(Byte byMode, Byte KeyLocation, out Byte[] byteArray)
        {
            // Command 0x83 with function 5 asks for a key's macro. The length comes from reply
            // bytes 8 and 9, and the raw bytes are read with GetByteData without text decoding.
            // byteArray stays null whenever the request fails.
            byMode += byModeOffset;
            byteArray = null;
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x83;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = 5;					 //macro function
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                    j++;
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else
                {
                    j++;
                }
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));

            if (j >= m_iRetry)
            {
                bRet = true;
            }
            byMode = TxBuff[5];
            KeyLocation = TxBuff[6];

            int iLen = (TxBuff[8] + (TxBuff[9] << 8));

            if (!bRet)
            {
                bRet = bRet || GetByteData(iLen, out byteArray);
            }
            return (bRet);
        }
        public bool SetKeyLaunchProgram(Byte byMode, Byte KeyLocation)
        {
            // Assigns the LaunchProgram function to the key; the request has no argument byte, and
            // it uses the same busy retry and 515 ms wait as SetKeyDisable.
            byMode += (byModeOffset);
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.LaunchProgram;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x03;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = (Byte)FunctonValue;					 //launch program
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY+500);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                    //Commmand complete
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            return (bRet);

        }
        /* ------------------ SetKeyTextContents Method -----------
            byMode: mode ID	(0 ~ 2)
        KeyLocation: Key Define Value
        content:write utf-16 string 

        return:
        true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
        false	:	command success
        ------------------ */
        public bool SetKeyTextContents(Byte byMode, Byte KeyLocation, string content)
        {
            // Command 0x03 with TextContent carries the UTF-16 length in bytes 7 and 8, capped at
            // 256, and waits 215 ms at the default delay; SetNameData then sends the text. Unlike
            // SetKeyTextName, an empty string sends no data chunk.
            byMode += byModeOffset;
            byte[] DataArr = System.Text.UnicodeEncoding.Unicode.GetBytes(content);

            int DataLenth = DataArr.Length;
            if (DataLenth > 256) DataLenth = 256;

            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.TextContent;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x03;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = (Byte)FunctonValue;					 //text content
                TxBuff[7] = (Byte)DataLenth;
                TxBuff[8] = (Byte)(DataLenth >> 8);
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, (UInt32)65, 0);
                Thread.Sleep(CMD_DELAY + 200);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            if (!bRet)
            {
                bRet = bRet || SetNameData(DataLenth, DataArr);
            }
            return (bRet);

        }
        public bool SetKeyToDefault(Byte byMode, Byte KeyLocation)
        {
            // Assigns FWBtnSetFunc.Default to the key, with the same busy retry and 515 ms wait as
            // SetKeyDisable.
            byMode += byModeOffset;
            bool bRet = false;

            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);
            FWBtnSetFunc FunctonValue = FWBtnSetFunc.Default;
            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x03;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                TxBuff[6] = (Byte)FunctonValue;					 //key default
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY+500);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];
                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {

                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            return (bRet);
        }

        /* ---------------- GetKeySetting Method  ------------------
            byMode:	(in) (Byte) mode id( 0 ~ 2)
            KeyLocation:	(in) (Byte) key define value
            function:		(out) key setting functionName
            obj: 			(out) key setting object
            return: 
              true 	:	command fail trying to get rerturn 254(invalid) key value is get fail
              false	:	command success
        ---------------- */
        public bool GetKeySetting(Byte byMode, Byte KeyLocation, out FWBtnSetFunc function, out object obj)
        {
            // function defaults to Disable and obj to null, which is what the caller receives on
            // any failure path.
            byMode += byModeOffset;
            function = FWBtnSetFunc.Disable;
            obj = null;
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);

            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x83;							 //command
                TxBuff[4] = byMode;							 //setting mode id
                TxBuff[5] = KeyLocation;							 //key code number
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];

                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));
            if (j >= m_iRetry)
            {
                bRet = true;
            }
            // The reply is accepted only when byte 4 is 0xFA and bytes 5 and 6 echo the offset
            // mode and the key; anything else returns true even if no transfer failed. Byte 7 is
            // the function, and byte 8 its argument, boxed as a byte whatever the function is.
            if (TxBuff[4] == 0xFA && TxBuff[5] == byMode && TxBuff[6] == KeyLocation)
            {
                function = ((FWBtnSetFunc)TxBuff[7]);
                if (function == FWBtnSetFunc.ReKeyLocation)
                {
                    obj = (object)(TxBuff[8]);

                }
                else if (function == FWBtnSetFunc.MouseFunc)
                {
                    obj = (object)(TxBuff[8]);
                }
                else if (function == FWBtnSetFunc.MediaFunc)
                {
                    obj = (object)(TxBuff[8]);
                }
                else
                {
                    obj = (object)(TxBuff[8]);
                }
            }
            else
            {
                return true;
            }
            return (bRet);
        }

        /// <summary>
        /// Sends command 0x83 with 0xFF in both key bytes to ask for every key of a mode. The reply
        /// must echo the mode and both 0xFF bytes, and byte 8 gives the key count.
        /// </summary>
        public bool GetAllKeySetting(Byte byMode, out FWAllKeyData keyData)
        {
            keyData = new FWAllKeyData();
            byMode += byModeOffset;
            bool bRet = false;
            Byte[] TxBuff = new Byte[65];
            UInt32 hidID = GetDeviceID(0x6, 1, 65);

            FW_RESPOND KeyValue = FW_RESPOND.FW_ACK;
            int j = 0;
            do
            {
                TxBuff[1] = 0xAA;							 //start flag
                TxBuff[2] = 0x55;							 //start flag
                TxBuff[3] = 0x83;							 //command
                TxBuff[4] = byMode;							 //setting mode id				 
                TxBuff[5] = 0xFF;							 //key code number
                TxBuff[6] = 0xFF;							 //key code number
                bRet = bRet || !HidDevice.HidDevice_SetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                bRet = bRet || !HidDevice.HidDevice_GetFeature(hidID, TxBuff, 65, 0);
                Thread.Sleep(CMD_DELAY);
                KeyValue = (FW_RESPOND)TxBuff[4];

                if (KeyValue == FW_RESPOND.FW_BUSY)
                {
                }
                else if (KeyValue == FW_RESPOND.FW_INVALID)
                {
                    MessageBox.Show("Invalid");
                    return true;
                }
                else if (KeyValue == FW_RESPOND.FW_ACK)
                {
                }
                j++;
            } while ((KeyValue == FW_RESPOND.FW_BUSY) && (j < m_iRetry));

            if (j >= m_iRetry)
            {
                bRet = true;
            }

            if (TxBuff[4] == 0xFA && TxBuff[5] == byMode && TxBuff[6] == 0xFF && TxBuff[7] == 0xFF)
            {

                int iKeyCount = TxBuff[8];
                // Four bytes per key; for example, 40 keys give 160 bytes, read as 64, 64 and 32.
                int iTotalBytes = iKeyCount * 4;
                Byte[] dataArr = null;
                // |= evaluates GetByteData even when bRet is already true, unlike the || pattern
                // used elsewhere, so the data packets are always read after a matching reply.
                bRet |= GetByteData(iTotalBytes, out dataArr);
                keyData.SetData(dataArr, iKeyCount);

            }
            else
            {
                return true;
            }
            return (bRet);

        }

        #endregion
    }
}

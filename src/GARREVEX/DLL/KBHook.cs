using System;
using System.Text;
using System.Runtime.InteropServices;

namespace GARREVEX.DLL
{
    class KBHook
    {
        public const int WM_KEYSTROKE = 0x040A;
        public const int WM_MOUSESTROKE = 0x1401;

        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_RBUTTONDOWN = 0x0204;
        public const int WM_RBUTTONUP = 0x0205;
        public const int WM_MBUTTONDOWN = 0x0207;
        public const int WM_MBUTTONUP = 0x0208;
        public const int WM_MOUSEWHEEL = 0x020A;
        public const int WM_XBUTTONDOWN = 0x20B;
        public const int WM_XBUTTONUP = 0x20C;
        public const int XBUTTON1 = 0x0001;
        public const int XBUTTON2 = 0x0002;
        
        public const int KEY_EVENT_LBUTTON_DOWN = 240;
        public const int KEY_EVENT_RBUTTON_DOWN = 241;
        public const int KEY_EVENT_MBUTTON_DOWN = 242;
        public const int KEY_EVENT_WHEEL_DOWN = 243;
        public const int KEY_EVENT_WINDOWS_4 = 244;
        public const int KEY_EVENT_WINDOWS_5 = 245;

        public const int KEY_EVENT_LALT = 0xA4;
        public const int KEY_EVENT_RALT = 0xA5;
        public const int KEY_EVENT_LCtrl = 0xA2;
        public const int KEY_EVENT_RCtrl = 0xA3;
        public const int KEY_EVENT_LShift = 0xA0;
        public const int KEY_EVENT_RShift = 0xA1;
        public const int KEY_EVENT_LWin = 0x5B;
        public const int KEY_EVENT_RWin = 0x5C;
        public const int KEY_EVENT_Tab = 0x9;
        public const int VK_OEM_MANY = 0x3C;

        public const int VK_RLUANM = 0x88;
        public const int VK_RMALT = 0x97;
        public const int VK_LMALT = 0x98;
        public const int VK_OEMMULY = 0x99;

        /// <summary>
        /// Key codes the recorder stores in MacroStep.map: the mouse events 0xF0-0xF5 (wheel: the
        /// direction is in IsKeyUp) and the left/right modifier keys.
        /// </summary>
        public enum VKCode : byte
        {
            VK_MENUDOWN = 0xF0,
            VK_MENURECLICK = 0xF1,
            VK_MENUWHCLICK = 0xF2,
            VK_MENUDOUBLECLICK = 0xF3,
            VK_MENUKEY3CLICK = 0xF4,
            VK_MENUKEY4CLICK = 0xF5,
            VK_LSHIFT = 0xA0,
            VK_RSHIFT = 0xA1,
            VK_LCONTROL = 0xA2,
            VK_RCONTROL = 0xA3,
            VK_LMENU = 0xA4,
            VK_RMENU = 0xA5,
            VK_LWIN = 0x5B,
            VK_RWIN = 0x5C,
        }

        /// <summary>
        /// Raised after every start or stop call, with the record's Sender as the sender and the
        /// RecordEvent itself as the arguments.
        /// </summary>
        public static EventHandler RecordStatusChange;

        [DllImport("KBHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int installhook(IntPtr handle);

        /// <summary>
        /// 安装鼠标钩子
        /// </summary>
        [DllImport("KBHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool installmousehook(IntPtr handle);

        [DllImport("KBHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool enablemousehook(bool bEnable);

        [DllImport("KBHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool enablehook(bool bEnable);

        [DllImport("KBHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool removehook();

        [DllImport("KBHook.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern bool removemousehook();

        [DllImport("KBHook.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern void GetVKName(uint VKCode, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder name);

        [DllImport("KBHook.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int VKToFWCode(int VKCode);

        [DllImport("KBHook.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern int FWCodeToVK(int VKCode);

        /// <summary>
        /// 开始录制
        /// </summary>
        public static void StartRecord(RecordEvent recordEvent)
        {
            if (recordEvent.IsRecord)
            {
                // The hooks deliver input to recordEvent.Handle, so that window must stay valid
                // while recording.
                installhook(recordEvent.Handle);
                installmousehook(recordEvent.Handle);
                enablehook(true);
                enablemousehook(true);
            }
            else
            {
                // Each hook is disabled before it is removed, mirroring the install-then-enable
                // order used when recording starts.
                enablehook(false);
                enablemousehook(false);

                removehook();
                removemousehook();

            }
            // Notification a change of the record status
            if (RecordStatusChange != null) RecordStatusChange(recordEvent.Sender, recordEvent);
        }

        /// <summary>
        /// 把键值转换成可读的字符串,
        /// 只是给出了一些比较通用的键，对于鼠标按钮和特殊键，还需要另行添加
        /// </summary>
        public static string GetKeyName(byte map)
        {
            string strVKName;
            System.Xml.XmlDocument rootXml = App.Main_Control.g_Setting.xmlString;
            System.Xml.XmlNode buttonNode = null;

            switch (map)
            {
                case KBHook.KEY_EVENT_LBUTTON_DOWN:
                    buttonNode = rootXml.SelectSingleNode("root/BUTTONPAGE/CLICK");
                    strVKName = buttonNode.InnerText;
                    break;
                case KBHook.KEY_EVENT_RBUTTON_DOWN:
                    buttonNode = rootXml.SelectSingleNode("root/BUTTONPAGE/MENU");
                    strVKName = buttonNode.InnerText;
                    break;
                case KBHook.KEY_EVENT_MBUTTON_DOWN:
                    buttonNode = rootXml.SelectSingleNode("root/BUTTONPAGE/MIDDLE");
                    strVKName = buttonNode.InnerText;
                    break;
                case KBHook.KEY_EVENT_WINDOWS_4:
                    buttonNode = rootXml.SelectSingleNode("root/BUTTONPAGE/BUTTON4");
                    strVKName = buttonNode.InnerText;
                    break;
                case KBHook.KEY_EVENT_WINDOWS_5:
                    buttonNode = rootXml.SelectSingleNode("root/BUTTONPAGE/BUTTON5");
                    strVKName = buttonNode.InnerText;
                    break;
                case KBHook.KEY_EVENT_WHEEL_DOWN:
                    buttonNode = rootXml.SelectSingleNode("root/BUTTONPAGE/SCROLL");
                    strVKName = buttonNode.InnerText;
                    break;
                default:
                    // The native call writes into this buffer, so it needs room for the longest
                    // name. 128 characters are reserved.
                    StringBuilder sb = new StringBuilder(128);
                    GetVKName(map, sb);
                    strVKName = Convert.ToString(sb);
                    break;
            }
            return strVKName;
        }


        /// <summary>
        /// These are immutable arguments describing one start or stop recording request.
        /// </summary>
        public class RecordEvent : EventArgs
        {
            public enum RECORD_SOURCE
            {
                MACRO_RECORD,
            }

            RECORD_SOURCE source; // The source which send the record
            object sender; // The sender of the record
            bool bRecord; // Boolean indicator of the record whether enable or not

            IntPtr handle; // The window's handle which need to receive the key down

            public RecordEvent(RECORD_SOURCE _source, object _sender, bool _bRecord, IntPtr _handle)
            {
                this.source = _source;
                this.sender = _sender;
                this.bRecord = _bRecord;
                this.handle = _handle;
            }


            /// <summary>
            /// 事件产生的操作源
            /// </summary>
            public RECORD_SOURCE Source
            {
                get { return source; }
            }

            /// <summary>
            /// 事件产生的控件标识
            /// </summary>
            public object Sender
            {
                get { return sender; }
            }

            /// <summary>
            /// 开始进行录制还是结束录制
            /// </summary>
            public bool IsRecord
            {
                get { return bRecord; }
            }

            /// <summary>
            /// 要接收事件的窗体句柄
            /// </summary>
            public IntPtr Handle
            {
                get { return handle; }
            }
        }
    }
}

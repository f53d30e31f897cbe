using System;
using System.Runtime.InteropServices;

namespace GARREVEX.Tools
{
    class KeyEventSimulation
    {
        private const int MOUSEEVENTF_MOVE = 0x0001; //* 发生移动                
        private const int MOUSEEVENTF_LEFTDOWN = 0x0002; //* 左键按下            
        private const int MOUSEEVENTF_LEFTUP = 0x0004; //* 左键抬起                
        private const int MOUSEEVENTF_RIGHTDOWN = 0x0008; //* 右键按下           
        private const int MOUSEEVENTF_RIGHTUP = 0x0010; //* 右键抬起               
        private const int MOUSEEVENTF_MIDDLEDOWN = 0x0020; //* 中键按下           
        private const int MOUSEEVENTF_MIDDLEUP = 0x0040; //* 中键抬起              
        private const int MOUSEEVENTF_ABSOLUTE = 0x8000; //* 标示是否采用绝对坐标 
        private const int KEYEVENTF_EXTENDEDKEY = 0x0001;
        private const int KEYEVENTF_KEYUP = 0x0002;
        private const int CF_UNICODETEXT = 13;


        [DllImport("user32")]
        public static extern void mouse_event(
            int dwFlags, //* 定义按键动作 
            int dx, //* 指定x轴坐标 
            int dy, //* 指定y轴坐标 
            int cButtons, //* 定义鼠标轮的滚动量，正数为前滚，负数为后滚 
            int dwExtraInfo //* 指定与事件相关的32位值 
            );

        [DllImport("user32")]
        public static extern void keybd_event(
            byte bVk, //* 虚拟键值 
            byte bScan,// *一般为0 
            int dwFlags, //* 这里是捕获整体动作标志，这个值为0或者2 //* 键盘 
            int dwExtraInfo //* 这里是整个附加信息，为0 
            );

        [DllImport("User32.dll")]
        private static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("User32.dll")]
        private static extern bool EmptyClipboard();

        [DllImport("User32.dll")]
        private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

        [DllImport("User32.dll")]
        private static extern bool CloseClipboard();

        /// <summary>
        /// Puts text on the clipboard as UTF-16 and sends Ctrl+V to whatever window has focus. It
        /// returns false only when the clipboard could not be opened or emptied.
        /// </summary>
        public static bool DoPaste(IntPtr hWndNewOwner, string strContent)
        {
            bool b = false;
            if (OpenClipboard(hWndNewOwner) && EmptyClipboard())
            {
                // On success, the clipboard owns the global block. If SetClipboardData fails,
                // nothing here frees it.
                IntPtr hMem = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(strContent);
                SetClipboardData(CF_UNICODETEXT, hMem);
                // The clipboard must be closed before the keystrokes, or the target window could
                // not read it during the paste.
                CloseClipboard();

                // The left Ctrl press and release are paired, so the modifier is not left held
                // down.
                keybd_event(DLL.KBHook.KEY_EVENT_LCtrl, 0, KEYEVENTF_EXTENDEDKEY, 0);      //Ctrl    
                keybd_event(0x56, 0, 0, 0);                         //V   
                keybd_event(0x56, 0, KEYEVENTF_KEYUP, 0);           //Up V    
                keybd_event(DLL.KBHook.KEY_EVENT_LCtrl, 0, (KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP), 0);//释放Ctrl   
                b = true;
            }

            return b;
        }
    }
}

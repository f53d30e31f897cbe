/*
 * Declares bindings to the native HidDevice.dll, using the Cdecl calling convention, for opening,
 * closing, querying and exchanging reports with HID devices, plus the structs passed across that
 * boundary. Every entry point except HidDevice_Version takes the product ID as its last argument.
 * HidDevice_SetCaptureDevice receives a CAPTURE_HID_DEVICE by reference. HidDevice_SetReadCallBack
 * registers a CallBack delegate that the native side invokes with an ID, a buffer pointer and a
 * length. Each struct uses Pack = 1, so its fields sit back to back with no padding and the
 * managed layout must match the native one byte for byte.
 */
namespace App
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Holds only constants, extern declarations and nested types, with no instance state, so all
    /// use goes through the static members.
    /// </summary>
    public class HidDevice
    {
        public const int WM_DEVICEMSG = 0x502;
        public const int DEVICE_MSG = 1;
        public const int BUTTON_MSG = 2;
        public const int MONITOROPEN = 1;
        public const int MONITORCLOSE = 0;
        //最大同时支持的设备数
        public const int MAX_USAGE_DEVICE = 10;
        //dll的版本（应用的时候请检查一下版本是否一致）
        [DllImport("HidDevice.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_Version")]
        internal static extern float HidDevice_Version([MarshalAs(UnmanagedType.LPWStr)] StringBuilder date);
        //选择要电源管理的设备
        [DllImport("HidDevice.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_PowerSuspend")]
        internal static extern bool HidDevice_PowerSuspend(uint productID);
        //得到设备是否已经被电脑和安装了驱动的程序打开
        [DllImport("HidDevice.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_GETCAPS")]
        internal static extern IntPtr HidDevice_GETCAPS(uint Id, uint productID);
        //得到USB设备的Device Version
        [DllImport("HidDevice.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_GetDevVersion")]
        internal static extern ushort HidDevice_GetDevVersion(uint productID);
         //透过此函数把设备打开.
        [DllImport("HidDevice.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_Open")]
        internal static extern int HidDevice_Open(IntPtr handle, uint devMsg, uint productID);
        //透过此函数把设备关闭.
        [DllImport("HidDevice.dll",  CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_Close")]
        internal static extern void HidDevice_Close(uint productID);
        //往设备的端口发送资料
        [DllImport("HidDevice.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_Write")]
        internal static extern bool HidDevice_Write(uint Id, byte[] pOutBuffer, uint Length, uint productID);
        //透过此函数往设备发送设定报告
        [DllImport("HidDevice.dll",  CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_SetFeature")]
        internal static extern bool HidDevice_SetFeature(uint Id, byte[] pOutBuffer, uint Length, uint productID);
        //透过此函数往设备发送读取命令并接收设备的响应数据
        [DllImport("HidDevice.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_GetFeature")]
        internal static extern bool HidDevice_GetFeature(uint Id, byte[] pOutBuffer, uint Length, uint productID);
        //透过此函数往设备发送设定报告
        [DllImport("HidDevice.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_SetOutputReport")]
        internal static extern bool HidDevice_SetOutputReport(uint Id, byte[] pOutBuffer, uint Length, uint productID);
        //透过此函数往设备发送读取命令并接收设备的响应数据
        [DllImport("HidDevice.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_GetInputReport")]
        internal static extern bool HidDevice_GetInputReport(uint Id, byte[] pOutBuffer, uint Length, uint productID);
        //设置要程序要接收的产品
        [DllImport("HidDevice.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_SetCaptureDevice")]
        public static extern void HidDevice_SetCaptureDevice(ref CAPTURE_HID_DEVICE pDevice, uint productID);
        //设置读数据回调函数
        [DllImport("HidDevice.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HidDevice_SetReadCallBack")]
        public static extern void HidDevice_SetReadCallBack([MarshalAs(UnmanagedType.FunctionPtr)] CallBack callback, uint productID);

        //结构体定义：
        ///////要接收的产品
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USAGE_DEVICE
        {
            /// <summary>
            /// A HID usage and usage page pair, each widened to 32 bits, so every entry takes 8
            /// bytes in the native array.
            /// </summary>
            internal UInt32 Usage;
            internal UInt32 UsagePage;
        }
        /// <summary>
        /// With Pack = 1 the native size is 3 × 4 bytes for the IDs, plus 10 × 8 bytes for
        /// UsageDevice, which gives 92 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CAPTURE_HID_DEVICE
        {
            internal UInt32 VendorID;
            internal UInt32 ProductID;
            internal UInt32 DeviceNumber;
            /// <summary>
            /// The native struct embeds exactly MAX_USAGE_DEVICE entries inline, so allocate this
            /// array with that length before passing the struct to HidDevice_SetCaptureDevice.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_USAGE_DEVICE, ArraySubType = UnmanagedType.Struct)]
            internal USAGE_DEVICE[] UsageDevice;
        }
        //返回数据结构类型
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CallBack(int ID, IntPtr pBuffer, int Length);
        /// <summary>
        /// Mirrors the Windows HID HIDP_CAPS layout: 5 + 17 + 10 sixteen-bit fields make 64 bytes.
        /// Values are read as signed Int16, so any value of 0x8000 or more shows as negative; cast
        /// it through ushort to get the raw number.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct HIDP_CAPS
        {
            internal Int16 Usage;
            internal Int16 UsagePage;
            internal Int16 InputReportByteLength;
            internal Int16 OutputReportByteLength;
            internal Int16 FeatureReportByteLength;
            /// <summary>
            /// Must hold exactly 17 elements, or the following fields would shift out of their
            /// native offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            internal Int16[] Reserved;
            internal Int16 NumberLinkCollectionNodes;
            internal Int16 NumberInputButtonCaps;
            internal Int16 NumberInputValueCaps;
            internal Int16 NumberInputDataIndices;
            internal Int16 NumberOutputButtonCaps;
            internal Int16 NumberOutputValueCaps;
            internal Int16 NumberOutputDataIndices;
            internal Int16 NumberFeatureButtonCaps;
            internal Int16 NumberFeatureValueCaps;
            internal Int16 NumberFeatureDataIndices;
        }
        /// <summary>
        /// Packed to 4 bytes for bOpen plus 5 × 2 bytes for the ushort fields, which gives 14
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct DEVICE_STATE
        {
            /// <summary>
            /// A 32-bit integer flag, where nonzero means open, rather than a managed bool.
            /// </summary>
            internal int bOpen;
            internal ushort ID, VID, PID, Usage, UsagePage;
        }
    }
}

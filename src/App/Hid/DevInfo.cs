/*
 * Four 16-bit device identifiers laid out sequentially with no padding, eight bytes in total;
 * FWver reads fwVer.
 */
using System.Runtime.InteropServices;

namespace App.Hid
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DevInfo
    {
        public ushort vid;
        public ushort pid;
        public ushort fwVer;
        public ushort bootloadVer;

        public ushort FWver
        {
            get
            {
                return this.fwVer;
            }
        }
    }
}

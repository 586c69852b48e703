/*
 * Three 256-entry tables of shorts, marshalled inline in declaration order for native interop.
 */
using System.Runtime.InteropServices;

namespace Printer305Lib.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct EKGammaTable
    {
        /// <summary>
        /// Each channel marshals as 256 shorts (512 bytes), so the whole struct spans 1536 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.I2)]
        public short[] r;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.I2)]
        public short[] g;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.I2)]
        public short[] b;
    }
}

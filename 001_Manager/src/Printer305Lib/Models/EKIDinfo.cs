/*
 * Sequential interop record of identifying shorts and a fixed-size string.
 */
using System.Runtime.InteropServices;

namespace Printer305Lib.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct EKIDinfo
    {
        public short usbNo;
        public short printerID;
        /// <summary>
        /// The six-character buffer includes the terminator, so longer values are truncated to five
        /// characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public string serialNo;
        public short mediaType;
    }
}

/*
 * Holds print settings as two ints, a POINTS value, then shorts. Field order and types fix its
 * unmanaged layout, so reordering or retyping any field changes that layout.
 */
using System.Runtime.InteropServices;

namespace Printer305Lib.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct EKPrinterParams
    {
        /// <summary>
        /// Declared first, so it sits at offset zero in the unmanaged layout.
        /// </summary>
        public int ver;
        public int flags1;
        public int reserved1;
        public POINTS printPixel;
        public short sidePrint;
        public short printCount;
        public short overCoat;
        public short mirror;
        public short marginCut;
        public short multiCut;
        public short multipanel;
        public short printOut;
        public short reserved4;
        public short inkSkip;
    }
}

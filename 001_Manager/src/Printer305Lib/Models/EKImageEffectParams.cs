/*
 * Holds short settings and pointers to unmanaged tables, laid out in field order for native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Printer305Lib.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct EKImageEffectParams
    {
        public int ver;
        public short ColorTabel;
        public short DLLColorTabel;
        public short ContrastTabel;
        /// <summary>
        /// IntPtr fields are pointer-sized, so padding and total size differ between 32-bit and
        /// 64-bit processes.
        /// </summary>
        public IntPtr pContTbl;
        public short sharpness0;
        public IntPtr pSharpnessTbl;
        public short sharpness1;
        public short gamma;
        public short printMode;
        public short linesharpness;
        public IntPtr pGammaTbl;
        public short overcoatMode;
    }
}

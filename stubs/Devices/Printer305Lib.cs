// Stand-in for the Kodak 305 SDK part of Printer305Lib, which needs the vendor's printer DLL: a
// simulated printer. EKHelper.Attached, Status and PaperRemain set its state; every image job it is
// sent is recorded in SentJobs and written as a BMP file into OutputFolder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Printer305Lib.Enums;
using Printer305Lib.Models;
using Printer305Lib.Models.ResultModels;

namespace Printer305Lib.Enums
{
    public enum ErrorCode : int
    {
        Error_NoError = 0, Error_DeviceNotFound = 100, Error_Busy = 101, Error_Printing_Busy = 102, Error_PortBusy = 104,
        Error_PrinterBusy = 106, Error_FuncParamError = 1000, Error_SheetEnd = 1001, Error_PaperEnd = 1002,
        Error_PaperJam = 1003, Error_SheetJam = 1004, Error_PaperSheetIllegal = 1006, Error_PaperSizeIllegal = 1008,
        Error_HeatError = 1011, Error_DoorOpen = 1013, Error_UnusableSheet = 1014, Error_SheetCassetIllegal = 1015,
        Error_PaperRemain = 1016, Error_SheetRemain = 1017, Error_NotSupported = 1018, Error_MechaError = 1103,
        Error_PrintingTurnOff = 1106, Error_PrinterError = 1109, Error_NoScrapBox = 1111, Error_PrintingDoorOpen = 1112,
        Error_SheetError = 1113, Error_SheetCountError = 1114
    }
}

namespace Printer305Lib.Models
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINTS { public short x; public short y; }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int left; public int top; public int right; public int bottom; }

    [StructLayout(LayoutKind.Sequential)]
    public struct EKContrastTable
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public byte[] r;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public byte[] g;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)] public byte[] b;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct EKBandImageParams
    {
        public IntPtr baseAddr;
        public int rowBytes;
        public RECT bounds;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BITMAPFILEHEADER
    {
        public ushort bfType;
        public uint bfSize;
        public ushort bfReserved1;
        public ushort bfReserved2;
        public uint bfOffBits;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }
}

namespace Printer305Lib.Models.ResultModels
{
    public class EKResult { public ErrorCode ErrorCode { get; set; } }

    public class EKPaperRemainResult : EKResult { public int restNum { get; set; } }

    public class EKPrintJob
    {
        public int JobId { get; set; }
        public short PrintCount { get; set; }
        public short MultiCut { get; set; }
        public string File { get; set; }
    }
}

namespace Printer305Lib.Converter
{
    public static class CHelper
    {
        /// <summary>Reads the next Marshal.SizeOf(T) bytes of the reader as a T.</summary>
        public static T ByteToType<T>(BinaryReader reader)
        {
            byte[] bytes = reader.ReadBytes(Marshal.SizeOf(typeof(T)));
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T)); }
            finally { handle.Free(); }
        }

        /// <summary>Copies the bytes to unmanaged memory that stays valid for the printer to read.</summary>
        public static IntPtr ByteArrayToIntPtr(byte[] data)
        {
            IntPtr ptr = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, ptr, data.Length);
            return ptr;
        }
    }
}

namespace Printer305Lib.Helpers
{
    using Printer305Lib.Converter;

    public static class EKHelper
    {
        public const uint CPS1_PrintCount = 0x0001, CPS1_OverCoat = 0x0004, CPS1_MultiCut = 0x0010;
        public const short PGamma_1 = 0, PGamma_5 = 4;
        public const short POverCoat_Standard = 0, POverCoat_Matte = 1, POverCoat_Matte2 = 2;
        public const short PPrintMode_1 = 0, PPrintMode_5 = 4;
        public static readonly POINTS paper_KG = new POINTS { x = 1844, y = 1240 };
        public static readonly POINTS paper_A5 = new POINTS { x = 2490, y = 1844 };

        public static bool Attached { get; set; } = true;
        public static ErrorCode Status { get; set; } = ErrorCode.Error_NoError;
        public static int PaperRemain { get; set; } = 100;
        public static string OutputFolder { get; set; } = Path.Combine(Path.GetTempPath(), "Kodak305");
        public static List<EKPrintJob> SentJobs { get; } = new List<EKPrintJob>();
        public static EKIDinfo m_pidInfo;
        private static bool initialized;

        public static void EKInit() { initialized = true; }

        public static EKResult EKSearchPrinters()
        {
            if (!initialized || !Attached) return new EKResult { ErrorCode = ErrorCode.Error_DeviceNotFound };
            // m_pidInfo gets the same fixed fields on every successful search, whereas the SDK
            // fills them from the printer it finds.
            m_pidInfo = new EKIDinfo { usbNo = 0, printerID = 305, serialNo = "SIM305", mediaType = 1 };
            return new EKResult { ErrorCode = ErrorCode.Error_NoError };
        }

        public static EKResult EKCheckPrinter()
        {
            return new EKResult { ErrorCode = Attached ? Status : ErrorCode.Error_DeviceNotFound };
        }

        public static EKPaperRemainResult EKCheckPaperRemain()
        {
            return new EKPaperRemainResult { ErrorCode = EKCheckPrinter().ErrorCode, restNum = PaperRemain };
        }

        /// <summary>Prints the band image: writes it as a BMP file and takes the prints from the paper left.</summary>
        public static EKResult EKSendImagePrint(EKPrinterParams printer, EKBandImageParams band, EKImageEffectParams effect,
            bool isCancel, object callback, int jobId, EKIDinfo idInfo)
        {
            // effect, isCancel, callback and idInfo are not used, and nothing is printed: the band
            // is written to a BMP file, whereas the SDK sends the image to the printer.
            var status = EKCheckPrinter().ErrorCode;
            if (status != ErrorCode.Error_NoError) return new EKResult { ErrorCode = status };
            if (PaperRemain < printer.printCount) return new EKResult { ErrorCode = ErrorCode.Error_PaperEnd };

            int width = band.bounds.right - band.bounds.left, height = band.bounds.bottom - band.bounds.top;
            var pixels = new byte[band.rowBytes * height];
            Marshal.Copy(band.baseAddr, pixels, 0, pixels.Length);
            Directory.CreateDirectory(OutputFolder);
            string file = Path.Combine(OutputFolder, $"job_{DateTime.Now:yyyyMMddHHmmssfff}_{jobId}.bmp");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                int bitCount = band.rowBytes / Math.Max(width, 1) >= 4 ? 32 : 24;
                writer.Write((ushort)0x4D42); writer.Write((uint)(54 + pixels.Length)); writer.Write(0u); writer.Write(54u);
                writer.Write(40u); writer.Write(width); writer.Write(height); writer.Write((ushort)1); writer.Write((ushort)bitCount);
                writer.Write(0u); writer.Write((uint)pixels.Length); writer.Write(11811); writer.Write(11811); writer.Write(0u); writer.Write(0u);
                writer.Write(pixels);
            }
            PaperRemain -= printer.printCount;
            SentJobs.Add(new EKPrintJob { JobId = jobId, PrintCount = printer.printCount, MultiCut = printer.multiCut, File = file });
            return new EKResult { ErrorCode = ErrorCode.Error_NoError };
        }

        public static EKResult EKPrintOutorClear(int mode) { return new EKResult { ErrorCode = ErrorCode.Error_NoError }; }
    }
}

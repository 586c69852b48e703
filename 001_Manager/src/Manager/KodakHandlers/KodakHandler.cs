/*
 * Drives a Kodak photo printer through the EKHelper library. Check initializes the library,
 * searches for a printer, stores its ID info and turns the printer's status into a KodakResult.
 * Print converts an image file to BMP bytes, builds the printer and image-effect parameter structs
 * from the private static settings, and sends one job per copy. Both methods share static state,
 * chiefly IdInfo, which only Check assigns and Print reads, so Check has to run before Print.
 * Failures inside either method's try block come back as a KodakResult rather than as exceptions.
 */
using MethodDecorator.Fody.Interfaces;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.CompilerServices;
using Printer305Lib.Helpers;
using Printer305Lib.Enums;
using Printer305Lib.Models;
using Printer305Lib.Converter;
using Printer305Lib.Models.ResultModels;

namespace Manager.KodakHandlers
{
    /// <summary>
    /// Holds no instance state, so the static settings and IdInfo below are shared by every caller
    /// in the process.
    /// </summary>
    public static class KodakHandler
    {
        [LogHandlers.LogAspect]
        public static KodakResult Check()
        {
            try
            {
                // Initialization runs on every Check call, ahead of the search and status queries
                // that depend on it.
                EKHelper.EKInit();

                var searchResult = EKHelper.EKSearchPrinters();

                // A search that finds no device goes straight to the outer else; any other search
                // code, error or not, goes on to the status check.
                if (searchResult.ErrorCode != ErrorCode.Error_DeviceNotFound)
                {
                    // Saved for Print, which passes IdInfo.printerID into the parameter builders
                    // and IdInfo itself into every send call.
                    IdInfo = EKHelper.m_pidInfo;

                    // Only the status code is used: every switch branch maps it to a fixed Code, a
                    // Status and a user message.
                    var checkResult = EKHelper.EKCheckPrinter();
                    switch (checkResult.ErrorCode)
                    {
                        case ErrorCode.Error_NoError: /**< Ok */
                            // Paper is queried only when the status is clean, so Count is set on
                            // this path alone and stays 0 on every error branch.
                            var data = EKHelper.EKCheckPaperRemain();
                            var paperCount = Convert.ToInt32(data.restNum);
                            // A remaining count of zero or less is a failure, but Count still
                            // carries the number (for example 0) so the caller can show it.
                            if (paperCount <= 0)
                                return new KodakResult { Success = false, Count = paperCount, Message = "Kodak Printer kağıt bitti" };
                            return new KodakResult { Success = true, Count = paperCount, Message = "" };
                        // Reachable even after a successful search, because this tests the result
                        // of EKCheckPrinter rather than the search result.
                        case ErrorCode.Error_DeviceNotFound: /**< Usb接続がない or プリンタの電源が入っていない */
                            return new KodakResult { Success = false, Code = "100", Status = "Printer bulunamıyor", Message = "Usb kablosunu kontrol et - Power OFF/ON, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_Busy: /**< プリンタからの応答がない */
                            return new KodakResult { Success = false, Code = "101", Status = "Printer cevap vermiyor", Message = "Power OFF/ON, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_Printing_Busy: /**< データ転送エラー */
                            return new KodakResult { Success = false, Code = "102", Status = "Veri transfer hatası", Message = "Baskıyı bekle, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PortBusy: /**< USBポートのオープンエラー */
                            return new KodakResult { Success = false, Code = "104", Status = "Usb port açılamadı", Message = "Usb kablosunu kontrol et, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PrinterBusy: /**< コマンド送信エラー */
                            return new KodakResult { Success = false, Code = "106", Status = "Komut yollanamadı", Message = "Baskıyı iptal et, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_FuncParamError: /**< 引数の値がもたす正しくない */
                            return new KodakResult { Success = false, Code = "1000", Status = "Geçersiz parametre", Message = "Uygun parametre gönder, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_SheetEnd: /**< リボンがセットされていない */
                            return new KodakResult { Success = false, Code = "1001", Status = "Kağıt beslemesi yok", Message = "Kağıt ve ribon değiştirin, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PaperEnd: /**< 用紙がセットされていない */
                            return new KodakResult { Success = false, Code = "1002", Status = "Kağıt yok", Message = "Kağıt ve ribon değiştirilmeli, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PaperJam: /**< 用紙ジャム */
                            return new KodakResult { Success = false, Code = "1003", Status = "Kağıt sıkışması", Message = "Kağıt ve ribon yeniden yükle, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_SheetJam: /**< リボンジャム */
                            return new KodakResult { Success = false, Code = "1004", Status = "Ribon sıkışması", Message = "Kağıt ve ribon yeniden yükle, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PaperSheetIllegal: /**< 紙リボン組合わせ不一致 */
                            return new KodakResult { Success = false, Code = "1006", Status = "Kağıt ve ribon uyumlu değil", Message = "Kağıt ve ribon değiştir, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PaperSizeIllegal: /**< 用紙サイズに対応していない */
                            return new KodakResult { Success = false, Code = "1008", Status = "Kağıt boyu uygun değil", Message = "Kağıt ve ribon değiştir, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_HeatError: /**< サーマルヘッド加熱エラー */
                            return new KodakResult { Success = false, Code = "1011", Status = "Aşırı ısınma", Message = "Soğumasını bekle, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_DoorOpen: /**< ドアが開いている */
                            return new KodakResult { Success = false, Code = "1013", Status = "Kapak açık", Message = "Kapağı kapat, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_UnusableSheet: /**< オーバーコート、ラミネートなどを検出 */
                            return new KodakResult { Success = false, Code = "1014", Status = "Ribon uyumlu değil", Message = "Kağıt ve ribon değiştir, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_SheetCassetIllegal: /**< リボン不正検出 */
                            return new KodakResult { Success = false, Code = "1015", Status = "Ribon okunamıyor", Message = "Ribonu tekrar tak, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PaperRemain: /**< 用紙なし */
                            return new KodakResult { Success = false, Code = "1016", Status = "Kağıt sonu", Message = "Kağıt ve ribon değiştir, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_SheetRemain: /**< リボン終了 */
                            return new KodakResult { Success = false, Code = "1017", Status = "Kağıt bitti", Message = "Kağıt ve ribon değiştir, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_NotSupported: /**< Promote Only: 使用できない機能の実行 */
                            return new KodakResult { Success = false, Code = "1018", Status = "Hatalı komut", Message = "Komutu düzelt, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_MechaError: /**< メカエラー */
                            return new KodakResult { Success = false, Code = "1103", Status = "Mekanik hata", Message = "Kağıt çıkar, Power OFF/ON, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PrintingTurnOff: /**< 印刷中に電源が切られた */
                            return new KodakResult { Success = false, Code = "1106", Status = "Güç kaybı", Message = "Power OFF/ON, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PrinterError: /**< プリンター異常 */
                            return new KodakResult { Success = false, Code = "1109", Status = "Printer hatası", Message = "Power OFF/ON, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_NoScrapBox: /**< スクラップ容器がセットされていない */
                            return new KodakResult { Success = false, Code = "1111", Status = "Atık kutusu takılmamış", Message = "Atık kutusunu tak, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_PrintingDoorOpen: /**< 印刷中にドアが開いた */
                            return new KodakResult { Success = false, Code = "1112", Status = "Baskı sırasında kapak açıldı", Message = "Kağıt ve ribon yeniden yükle, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_SheetError:
                            return new KodakResult { Success = false, Code = "1113", Status = "Kağıt hatası", Message = "Kağıt ve ribon yeniden yükle, lütfen danışmaya bildirin" };
                        case ErrorCode.Error_SheetCountError:
                            return new KodakResult { Success = false, Code = "1114", Status = "Kağıt sayma hatası", Message = "Kağıt ve ribon yeniden yükle, lütfen danışmaya bildirin" };
                        // For codes with no case, Code holds the enum member's name from ToString,
                        // not a number like the other branches.
                        default:
                            return new KodakResult { Success = false, Code = checkResult.ErrorCode.ToString(), Status = "Unknown Error", Message = "An unknown error occurred. Please consult with support." };
                    }
                }
                else
                    return new KodakResult { Success = false, Message = "Kodak Printer bulunamadı" };
            }
            catch (Exception e)
            {
                // Covers exceptions thrown by any EKHelper call above, including the conversion of
                // the paper count.
                return new KodakResult { Success = false, Code = "None", Status = "None", Message = $"Kodak Printer Hata: {e.Message}" };
            }
        }

        /// <summary>
        /// The count copies are sent as separate jobs with a print count of 1 each, and cut only
        /// chooses the MultiCut value that SetPrinterParamData copies into the printer parameters.
        /// </summary>
        [LogHandlers.LogAspect]
        public static KodakResult Print(string path, int count, bool cut)
        {
            // MultiCut is static, so the value set here lasts until the next Print call.
            if (cut)
                MultiCut = 5;
            else
                MultiCut = 0;

            // A quality parameter of 100 is passed to the BMP encoder that Save uses below.
            EncoderParameters encoderParams = new EncoderParameters(1);
            EncoderParameter encoderParam = new EncoderParameter(Encoder.Quality, 100L);
            encoderParams.Param[0] = encoderParam;

            try
            {
                // Both the image and the stream are disposed when the block ends, including the
                // early returns inside it.
                using (Image orgImage = Image.FromFile(path))
                // Create Stream to get BITMAP infomation
                using (MemoryStream ms = new MemoryStream())
                {
                    // Re-encoding to BMP puts the pixels behind a standard file and info header,
                    // which the reader below parses as structs.
                    orgImage.Save(ms, GetEncoderInfo("image/bmp"), encoderParams);
                    // Rewinds to the start so the two headers can be read from offset 0.
                    ms.Position = 0;

                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        // BITMAPFIEHEADER
                        BITMAPFILEHEADER BitmapFileHeader = CHelper.ByteToType<BITMAPFILEHEADER>(reader);

                        // BITMAPINFOHEADER
                        BITMAPINFOHEADER BitmapInfoHeader = CHelper.ByteToType<BITMAPINFOHEADER>(reader);

                        // The buffer is sized to the whole file, so it is at least as large as the
                        // pixel data that starts at bfOffBits.
                        byte[] bitmapData = new byte[BitmapFileHeader.bfSize];
                        // Skips the headers and any palette; reading then starts at the first
                        // pixel byte.
                        ms.Seek(BitmapFileHeader.bfOffBits, SeekOrigin.Begin);

                        // Reads from bfOffBits to the end of the stream, so the tail of the buffer
                        // beyond the pixel data stays zero.
                        ms.Read(bitmapData, 0, (int)BitmapFileHeader.bfSize);

                        EKContrastTable? contTbl;

                        // GetContrastTable always returns true here, so this branch is never taken
                        // with the current settings.
                        if (!GetContrastTable(out contTbl))
                            return new KodakResult { Success = false, Message = "Failed to get contrast table." };

                        EKGammaTable gammaTbl;
                        // GetGammaTable also always returns true, so this return is never reached
                        // with the current settings.
                        if (!GetGammaTable(out gammaTbl))
                            return new KodakResult { Success = false, Message = "Failed to get gamma table." };

                        // count is stored as printCount inside SetPrinterParamData, but it is
                        // overwritten with 1 below before any send.
                        EKPrinterParams paramInfo;
                        // Setting the printer parameters = PPDATA
                        SetPrinterParamData(IdInfo.printerID, out paramInfo, count);

                        EKImageEffectParams imgParamInfo;
                        // Setting the image processing parameters = CDATA
                        SetImageEffectParamsData(IdInfo.printerID, out imgParamInfo, contTbl, gammaTbl);

                        // Calculating the stride value of image data
                        var bitsPerPixel = ((int)orgImage.PixelFormat & 0xFF00) >> 8;
                        // Rounds bits up to whole bytes and each row up to a 4-byte multiple.
                        // Example: 24 bpp (PixelFormat bits 8 to 15 give 0x18) with width 1001
                        // gives 3 bytes per pixel, 3003 + 3 = 3006, 3006 / 4 = 751, and 751 * 4 =
                        // 3004 bytes per row.
                        var bytesPerPixel = (bitsPerPixel + 7) / 8;
                        var stride = ((orgImage.Width * bytesPerPixel + 3) / 4) * 4;

                        // Data to be sent
                        var bandImgrParam = new EKBandImageParams();
                        // The row stride is worked out from the source image's pixel format, not
                        // from the BMP header that was read.
                        bandImgrParam.rowBytes = stride;
                        bandImgrParam.bounds = new RECT { left = 0, top = 0, right = orgImage.Width, bottom = orgImage.Height };
                        // bounds cover the full image, so the whole bitmap is sent as a single
                        // band.
                        bandImgrParam.baseAddr = CHelper.ByteArrayToIntPtr(bitmapData);

                        // Specify 1 for the number of prints to be printed by the printer parametr information.
                        paramInfo.printCount = 1;

                        // Job ids restart at 0 on each Print call: with count 3 the sends use ids
                        // 0, 1 and 2.
                        NumJobId = 0;

                        // Specify the number of prints in the for statement
                        for (int i = 0; i < count; i++)
                        {
                            // Starting printing
                            var res = EKHelper.EKSendImagePrint(paramInfo, bandImgrParam, imgParamInfo, false, null, NumJobId, IdInfo);
                            // Incremented before the error check, so a failed send still uses up
                            // its id.
                            NumJobId++;
                            // The first failing copy stops the loop; copies already sent are not
                            // retried, and EKPrintOutorClear is still called before the return.
                            if (res.ErrorCode != ErrorCode.Error_NoError)
                            {
                                EKHelper.EKPrintOutorClear(0);
                                return new KodakResult { Success = false, Code = res.ErrorCode.ToString(), Message = $"Kodak Printer Hata: {res.ErrorCode}" };
                            }
                        }

                        // End printing
                        EKHelper.EKPrintOutorClear(0);
                        // When count is 0 or less, the loop never runs and the call still reports
                        // success.
                        return new KodakResult { Success = true, Message = "" };
                    }
                }
            }
            catch (Exception ex)
            {
                // End printing
                EKHelper.EKPrintOutorClear(0);
                // The same EKPrintOutorClear call as on the normal path is made here, so a job
                // started before the exception is still ended.
                return new KodakResult { Success = false, Message = $"Kodak Printer Hata: {ex.Message}" };
            }
        }

        // print support functions

        private static bool OverCoat { get; set; } = true;
        /// <summary>
        /// Set only by Print (5 when cutting, otherwise 0) and copied into
        /// EKPrinterParams.multiCut.
        /// </summary>
        private static int MultiCut { get; set; } = 0;

        /// <summary>
        /// Never reassigned, so GetPaperSize always takes its default branch.
        /// </summary>
        private static int PaperSize { get; set; } = 0;

        /// <summary>
        /// With IsGamma true and Gamma 0, SetImageEffectParamsData sends PGamma_1 and
        /// IsUseGammaTable returns false.
        /// </summary>
        private static bool IsGamma { get; set; } = true;
        private static bool NegaPrint { get; set; } = false;

        private static int PrintMode { get; set; } = 0;

        /// <summary>
        /// Offset added to PGamma_1, and a value of 4 makes IsUseGammaTable return true.
        /// </summary>
        private static int Gamma { get; set; } = 0;
        private static int ColorTable { get; set; } = -1;
        private static int Sharpness { get; set; } = -1;

        private static int OverCoatMode { get; set; } = 0;

        /// <summary>
        /// Per-call job counter, reset and advanced only by Print.
        /// </summary>
        private static int NumJobId { get; set; } = 0;

        /// <summary>
        /// Assigned only from EKHelper.m_pidInfo in Check after a search that does not report a
        /// missing device.
        /// </summary>
        static EKIDinfo IdInfo { get; set; }

        /// <summary>
        /// Returns the first installed encoder whose MIME type is an exact, case-sensitive match,
        /// or null when none matches.
        /// </summary>
        [LogHandlers.LogAspect]
        private static ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// Only PaperSize 1 selects A5; every other value, including the current 0, gives paper_KG.
        /// </summary>
        [LogHandlers.LogAspect]
        private static void GetPaperSize(out POINTS outPaperSize)
        {
            switch (PaperSize)
            {
                case 1:
                    outPaperSize = EKHelper.paper_A5;
                    break;
                case 2:
                    outPaperSize = EKHelper.paper_KG;
                    break;
                default:
                    outPaperSize = EKHelper.paper_KG;
                    break;
            }
        }

        /// <summary>
        /// Builds the printer parameter block; each optional field is paired with its CPS1 flag bit
        /// in flags1 so that field is set together with its flag.
        /// </summary>
        [LogHandlers.LogAspect]
        private static void SetPrinterParamData(short printerID, out EKPrinterParams PParam, int copy)
        {
            PParam = new EKPrinterParams();

            PParam.ver = 103;
            PParam.sidePrint = 0;
            // flags1 starts at 0 in the new struct, so the bits OR-ed in here and below are the
            // only ones set.
            PParam.flags1 |= (int)EKHelper.CPS1_PrintCount;
            PParam.printCount = ((short)copy);

            // printPixel comes from the PaperSize setting through GetPaperSize.
            GetPaperSize(out PParam.printPixel);

            PParam.flags1 |= (int)EKHelper.CPS1_OverCoat;
            PParam.overCoat = Convert.ToInt16(OverCoat);

            PParam.flags1 |= (int)EKHelper.CPS1_MultiCut;
            PParam.multiCut = (short)MultiCut;

            // Maps a MultiCut of 11 to 65; with Print setting only 0 or 5, this branch is not
            // taken.
            if (PParam.multiCut == 11)
            {
                PParam.multiCut = 65;
            }

            PParam.printOut = 0;
            PParam.inkSkip = 0;
        }

        /// <summary>
        /// Starts every effect field at -1 and every table pointer at zero, so fields that the
        /// caller does not overwrite keep these values.
        /// </summary>
        [LogHandlers.LogAspect]
        private static void InitImageEffectParamsData(out EKImageEffectParams IEParam)
        {
            IEParam = new EKImageEffectParams();

            IEParam.ver = 103;
            IEParam.ColorTabel = -1;
            IEParam.DLLColorTabel = -1;
            IEParam.ContrastTabel = -1;
            IEParam.pContTbl = IntPtr.Zero;
            IEParam.sharpness0 = -1;
            IEParam.pSharpnessTbl = IntPtr.Zero;
            IEParam.sharpness1 = -1;
            IEParam.gamma = -1;
            IEParam.printMode = -1;
            IEParam.linesharpness = -1;
            IEParam.pGammaTbl = IntPtr.Zero;
            IEParam.overcoatMode = -1;
        }

        [LogHandlers.LogAspect]
        private static void SetImageEffectParamsData(short printerID, out EKImageEffectParams IEParam, EKContrastTable? pContTbl, EKGammaTable pGammaTbl)
        {
            // Starts from the all -1 block and then overwrites ColorTable, sharpness, gamma,
            // overcoat and print mode.
            InitImageEffectParamsData(out IEParam);

            IEParam.ver = 103;
            // With ColorTable at -1 this stays -1; printerID is not used in this method.
            IEParam.DLLColorTabel = (short)ColorTable;

            // The contrast table is null unless NegaPrint is on, so by default pContTbl stays
            // IntPtr.Zero.
            if (pContTbl != null)
            {
                var intptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EKContrastTable)));
                Marshal.StructureToPtr(pContTbl, intptr, true);
                IEParam.pContTbl = intptr;
            }

            IEParam.sharpness0 = (short)Sharpness;

            // Example: IsGamma true with Gamma 0 gives PGamma_1 + 0, and with IsGamma false the -1
            // from initialization is written again.
            if (IsGamma)
                IEParam.gamma = (short)(Gamma + EKHelper.PGamma_1);
            else
                IEParam.gamma = -1;

            // A gamma table pointer is attached only when the chosen gamma equals PGamma_5;
            // otherwise pGammaTbl stays zero.
            if (EKHelper.PGamma_5 == IEParam.gamma)
            {
                var intptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(EKContrastTable)));
                Marshal.StructureToPtr(pGammaTbl, intptr, true);
                IEParam.pGammaTbl = intptr;
            }

            // OverCoatMode 1 and 2 pick the matte variants; 0 and any other value give standard.
            switch (OverCoatMode)
            {
                case 1:
                    IEParam.overcoatMode = EKHelper.POverCoat_Matte;
                    break;
                case 2:
                    IEParam.overcoatMode = EKHelper.POverCoat_Matte2;
                    break;
                default:
                    IEParam.overcoatMode = EKHelper.POverCoat_Standard;
                    break;
            }

            // PrintMode 1 selects PPrintMode_5; anything else, including the current 0, selects
            // PPrintMode_1.
            switch (PrintMode)
            {
                case 1:
                    IEParam.printMode = EKHelper.PPrintMode_5;
                    break;
                default:
                    IEParam.printMode = EKHelper.PPrintMode_1;
                    break;
            }

        }

        /// <summary>
        /// Gives null for normal printing and an inverting table when NegaPrint is set, and always
        /// returns true.
        /// </summary>
        [LogHandlers.LogAspect]
        private static bool GetContrastTable(out EKContrastTable? outCntTbl)
        {
            // An empty nullable, so the caller sees null when NegaPrint is false.
            outCntTbl = new EKContrastTable?();

            var contrastTbl = new EKContrastTable();

            // NegaPrint is initialized to false and never reassigned, so this branch does not run
            // with the current settings.
            if (NegaPrint)
            {
                contrastTbl = new EKContrastTable();

                // Maps each input level to its inverse on all three channels: 0 becomes 255, 128
                // becomes 127 and 255 becomes 0.
                for (int i = 0; i < 256; i++)
                {
                    contrastTbl.r[i] = contrastTbl.g[i] = contrastTbl.b[i] = (byte)(255 - i);
                }

                outCntTbl = contrastTbl;
            }

            // Returns true on both paths, so the caller's failure branch is never taken.
            return true;
        }

        /// <summary>
        /// True only when gamma is on and Gamma is exactly 4; with the current Gamma 0 it is false.
        /// </summary>
        [LogHandlers.LogAspect]
        private static bool IsUseGammaTable()
        {
            if (IsGamma && 4 == Gamma)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns a default-constructed table in every case and always returns true.
        /// </summary>
        [LogHandlers.LogAspect]
        private static bool GetGammaTable(out EKGammaTable outGmaTbl)
        {
            outGmaTbl = new EKGammaTable();

            // With the table not in use, the empty default table above is the one handed back.
            if (!IsUseGammaTable())
                return true;

            // This instance is also left at its defaults, so both paths produce equivalent tables.
            var gammaTbl = new EKGammaTable();

            outGmaTbl = gammaTbl;
            return true;
        }
    }

    /// <summary>
    /// Result object returned by Check and Print; only Success is set on every path, and the other
    /// members stay null or 0 when a branch does not assign them.
    /// </summary>
    public class KodakResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Remaining paper count, set only by Check when the printer status is clean.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Holds a fixed numeric string in Check's mapped cases, the enum name for unmapped or
        /// print errors, and "None" after an exception in Check.
        /// </summary>
        public string Code { get; set; }

        public string Status { get; set; }
    }
}

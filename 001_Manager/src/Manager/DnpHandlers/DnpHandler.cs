/*
 * Checks the DS-RX1 printer's state and prints image files to it. Check finds the printer's port
 * from a model name and opens it through CyStat. It stores the port in DnpPort and turns the
 * reported status code into a DnpResult with a status text and a user message. Print reads DnpPort
 * to set the cutter mode before each job, so Check must have run first for that call to reach the
 * port it found. Both methods turn any exception into a failed DnpResult instead of throwing.
 */
using Manager.LogHandlers;

using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;

namespace Manager.DnpHandlers
{
    public static class DnpHandler
    {
        /// <summary>
        /// Holds -1 until Check gets a non-negative port from PortInitialize. Later checks that
        /// fail keep the last good value, and Print uses whatever is stored here.
        /// </summary>
        public static int DnpPort { get; set; } = -1;

        /// <summary>
        /// Returns Success true only when the printer is READY and media remains; any other status,
        /// a port failure or an exception gives Success false. Count is set only on the READY path,
        /// and Port only when READY succeeds.
        /// </summary>
        [LogAspect]
        public static DnpResult Check()
        {
            try
            {
                String model = "DS-RX1";

                // The model string is passed by ref to GetPortName, and a negative result from
                // PortInitialize means no port was opened.
                int iPort = CyStat.PortInitialize(PortManager.GetPortName(ref model));

                if (iPort < 0)
                {
                    // Port is reported as 0 here, not -1, and DnpPort keeps its earlier value.
                    return new DnpResult { Success = false, Port = 0, Message = "Dnp Printer buluanamadı" };
                }
                else
                {
                    DnpPort = iPort;

                    var status = CyStat.GetStatus(iPort);

                    switch (status)
                    {
                        case (int)DnpStatus.READY:
                            // The counter is reduced by 50 before use. A raw counter of 120 gives
                            // Count 70 and success, while a counter of 50 or less gives 0 or below
                            // and a failure that reports this adjusted count but no Code or Port.
                            int mediaCount = CyStat.GetMediaCounter(iPort) - 50;
                            if (mediaCount <= 0)
                                return new DnpResult { Success = false, Count = mediaCount, Message = "Dnp Printer kağıt bitti" };
                            return new DnpResult { Success = true, Code = DnpStatus.READY.ToString(), Status = "", Message = "", Count = mediaCount, Port = iPort };

                        // Each known non-ready status maps to its enum name in Code plus a fixed
                        // Status and Message. The cases differ only in these strings, so a new
                        // status value needs its own case or it falls to default.
                        case (int)DnpStatus.PRINTING:
                            return new DnpResult { Success = false, Code = DnpStatus.PRINTING.ToString(), Status = "Yazıcı (DS-RX1) Yazdırılıyor", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.STANDSTILL:
                            return new DnpResult { Success = false, Code = DnpStatus.STANDSTILL.ToString(), Status = "Yazıcı (DS-RX1) STANDSTILL", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.PAPER_END:
                            return new DnpResult { Success = false, Code = DnpStatus.PAPER_END.ToString(), Status = "Yazıcı (DS-RX1) Kağıt bitti", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.RIBBON_END:
                            return new DnpResult { Success = false, Code = DnpStatus.RIBBON_END.ToString(), Status = "DS-RX1 Ribon bitti", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.TEMP_HIGH:
                            return new DnpResult { Success = false, Code = DnpStatus.TEMP_HIGH.ToString(), Status = "DS-RX1 Sıcaklık seviyesi yüksek", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.MOTOR_STOP:
                            return new DnpResult { Success = false, Code = DnpStatus.MOTOR_STOP.ToString(), Status = "DS-RX1 Motor soğutma hatası", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.COVER_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.COVER_ERROR_F.ToString(), Status = "Yazıcı (DS-RX1) Kapak açık", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.PAPER_JAM_F:
                            return new DnpResult { Success = false, Code = DnpStatus.PAPER_JAM_F.ToString(), Status = "Yazıcı (DS-RX1) Kağıt sıkışması", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.RIBBON_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.RIBBON_ERROR_F.ToString(), Status = "DS-RX1 Ribon hatası", Message = "Ribonu tekrar yükleyin. Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.MEDIA_TYPE_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.MEDIA_TYPE_ERROR_F.ToString(), Status = "DS-RX1 Kağıt tanımlanamadı", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.DATA_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.DATA_ERROR_F.ToString(), Status = "DS-RX1 Hatalı veri", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.SCRAP_BOX_FULL_F:
                            return new DnpResult { Success = false, Code = DnpStatus.SCRAP_BOX_FULL_F.ToString(), Status = "DS-RX1 Çöp kutusu hatası", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.VOLTAGE_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.VOLTAGE_ERROR_F.ToString(), Status = "DS-RX1 Voltaj hatası", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.HEAD_POSITION_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.HEAD_POSITION_ERROR_F.ToString(), Status = "Head Position Error", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.FAN_OFF_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.FAN_OFF_ERROR_F.ToString(), Status = "DS-RX1 Fan kapama hatası", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.CUTTER_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.CUTTER_ERROR_F.ToString(), Status = "DS-RX1 Kesici hatası", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.ROLLER_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.ROLLER_ERROR_F.ToString(), Status = "Pinch Roller Error", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.HEAD_TEMP_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.HEAD_TEMP_ERROR_F.ToString(), Status = "Illegal Head Temperature", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.MEDIA_TEMP_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.MEDIA_TEMP_ERROR_F.ToString(), Status = "DS-RX1 Hatalı medya sıcaklığı", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.RIBBON_TENSION_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.RIBBON_TENSION_ERROR_F.ToString(), Status = "DS-RX1 Şerit Gerginlik Hatası", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.RFID_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.RFID_ERROR_F.ToString(), Status = "DS-RX1 RFID hatası", Message = "Lütfen danışmaya bildirin" };

                        case (int)DnpStatus.MOTOR_TEMP_ERROR_F:
                            return new DnpResult { Success = false, Code = DnpStatus.MOTOR_TEMP_ERROR_F.ToString(), Status = "Illegal Motor Temperature", Message = "Lütfen danışmaya bildirin" };

                        // Unlisted status values land here with the raw number in Code; a status
                        // of 12345 gives Code "12345".
                        default:
                            return new DnpResult
                            {
                                Success = false,
                                Code = status.ToString(),
                                Status = "Unknown Error",
                                Message = "An unknown error occurred. Please consult with support."
                            };
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception from the port lookup or the CyStat calls ends here, with Code and
                // Status both "None" and the exception text in Message.
                return new DnpResult { Success = false, Code = "None", Status = "None", Message = $"Dnp Printer Hata: {ex.Message}" };
            }
        }

        /// <summary>
        /// Prints the image at path count times as separate one-copy jobs. A count of zero or less
        /// sends nothing but still returns success.
        /// </summary>
        [LogAspect]
        public static DnpResult Print(string path, int count, bool cut)
        {
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // No printer name is set, so each job goes to the system's default printer,
                    // which is not necessarily the port Check found.
                    var printDocument = new PrintDocument();

                    printDocument.PrinterSettings.DefaultPageSettings.Landscape = true;
                    printDocument.DefaultPageSettings.Landscape = true;

                    // The cutter mode is written to the stored port before every job, using one
                    // fixed value when cut is true and zero when it is false.
                    if (cut)
                        CyStat.SetCutterMode(DnpPort, 0x78);
                    else
                        CyStat.SetCutterMode(DnpPort, 0x00);

                    printDocument.PrintPage += (sender, args) =>
                    {
                        // The file is opened inside the handler, so it is read again for each job
                        // and must still exist when the page renders. Disposing both bitmaps
                        // releases the file after drawing.
                        using (Bitmap bmp = new Bitmap(path))
                        using (Bitmap bmp2 = new Bitmap(bmp))
                        {
                            // DrawImage with a point sizes the image from its resolution, so
                            // fixing 300 dpi makes the printed size follow the pixel count; 1800
                            // pixels wide prints 6 inches.
                            bmp2.SetResolution(300.0F, 300.0F);
                            Point loc = new Point(0, 0);
                            args.Graphics.DrawImage(bmp2, loc);
                        }
                    };

                    printDocument.PrinterSettings.Copies = 1;
                    printDocument.Print();
                    // A one-second pause follows every job, so three copies take at least three
                    // seconds.
                    Thread.Sleep(1000);
                }

                return new DnpResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                // Jobs sent before the exception are not counted or reported; the result carries
                // only the failure text.
                return new DnpResult { Success = false, Message = $"Dnp Printer Hata: {ex.Message}" };
            }
        }
    }
}

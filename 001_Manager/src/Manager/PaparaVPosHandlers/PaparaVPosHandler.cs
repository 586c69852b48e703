/*
 * Turns an order ID into a payment-page link and encodes that link as a PNG QR code. The code is
 * returned as a base64 data URI, so no file is written. Errors come back in PaparaVPosResult
 * instead of being thrown.
 */
using System;
using System.Drawing;
using System.IO;
using QRCoder;

namespace Manager.PaparaVPosHandlers
{
    public class PaparaVPosHandler
    {
        /// <summary>
        /// Order ID bilgisiyle QR kodu oluşturuyoruz.
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public static PaparaVPosResult GenerateQR(string orderId)
        {
            try
            {
                string url = "https://payment.vendor.example/?order_id=" + orderId;

                // Error-correction level Q lets the code still scan with roughly a quarter of it
                // damaged.
                using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
                using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q))
                using (QRCode qrCode = new QRCode(qrCodeData))
                {
                    // Each module is drawn 20 pixels square. A code 33 modules wide, including its
                    // quiet zone, therefore becomes a 660-pixel image.
                    using (Bitmap qrBitmap = qrCode.GetGraphic(20))
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            qrBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            // ToArray copies the whole buffer regardless of the stream position,
                            // so no rewind is needed here.
                            string base64String = Convert.ToBase64String(ms.ToArray());

                            return new PaparaVPosResult
                            {
                                Success = true,
                                QR = $"data:image/png;base64,{base64String}",
                                Message = "QR code generated successfully"
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure QR is null and Message carries the exception text.
                return new PaparaVPosResult
                {
                    Success = false,
                    QR = null,
                    Message = $"Error generating QR: {ex.Message}"
                };
            }
        }
    }

    public class PaparaVPosResult
    {
        public bool Success { get; set; }
        public string QR { get; set; }
        public string Message { get; set; }
    }
}

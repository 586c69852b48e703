/*
 * Posts a QR payment request as JSON to a configured endpoint and saves the response body to a
 * temporary file. Payment builds the request model, picks an API key by typeId and sends the
 * request. It reports the outcome through PaparaQRResult rather than by throwing.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Manager.PaparaQRHandlers
{
    /// <summary>
    /// Papara QR kod ödeme işlemleri.
    /// </summary>
    public static class PaparaQRHandler
    {
        /// <summary>
        /// This is read once, when the class is first used. The app setting PaparaQRUrl overrides
        /// the built-in endpoint.
        /// </summary>
        private static readonly string QRPaymentsUrl = System.Configuration.ConfigurationManager.AppSettings["PaparaQRUrl"] ?? "https://merchant-api.papara.com/qrpayments";

        public static async Task<PaparaQRResult> Payment(decimal amount, string referenceId, string orderDescription, int typeId)
        {
            var responseObj = new PaparaQRResult();

            try
            {
                // The notification URL embeds referenceId in its query string, and ReferenceId is
                // also sent as its own field.
                PaparaQRPaymentRequest paymentRequest = new PaparaQRPaymentRequest()
                {
                    Amount = amount,
                    ReferenceId = referenceId,
                    OrderDescription = orderDescription,
                    NotificationUrl = $"https://api.vendor.example/Studio/PaparaIPN?referenceId={ referenceId }"
                };

                string jsonContent = JsonConvert.SerializeObject(paymentRequest);
                var httpContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                using (HttpClient httpClient = new HttpClient())
                {
                    // Three seconds is the whole budget. A slower reply cancels the request, and
                    // the resulting exception lands in the catch below as a failed result.
                    httpClient.Timeout = TimeSpan.FromSeconds(3);

                    // typeId 2 selects the second API key. Every other value, including 0 or a
                    // negative number, uses the default key.
                    if (typeId == 2)
                        httpClient.DefaultRequestHeaders.Add("ApiKey", "<PAPARA_API_KEY_TYPE_2>");
                    else
                        httpClient.DefaultRequestHeaders.Add("ApiKey", "<PAPARA_API_KEY>");

                    HttpResponseMessage response = await httpClient.PostAsync(QRPaymentsUrl, httpContent);
                    // On a non-success status no file is written, and the message carries the
                    // status code, for example BadRequest.
                    if (response.IsSuccessStatusCode)
                    {
                        Stream contentStream = await response.Content.ReadAsStreamAsync();
                        // A fresh GUID name keeps concurrent payments from overwriting each
                        // other's files in the temp folder.
                        string fileName = $"{Guid.NewGuid()}.png";

                        string filePath = Path.Combine(Path.GetTempPath(), fileName);

                        using (var memoryStream = new MemoryStream())
                        {
                            await contentStream.CopyToAsync(memoryStream);
                            // Rewinding is needed because the copy above leaves the position at
                            // the end. Without it, CopyTo would write an empty file.
                            memoryStream.Position = 0;
                            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                            {
                                memoryStream.CopyTo(fileStream);
                            }
                        }

                        responseObj.Success = true;
                        // QR holds the file path, not image data. The file stays in the temp
                        // folder after this method returns.
                        responseObj.QR = filePath;
                        responseObj.Message = "Payment: " + referenceId + "\n" + $"QR code generated successfully and saved at {filePath}.";
                    }
                    else
                    {
                        responseObj.Success = false;
                        responseObj.Message = string.Format("PaparaQR oluşturulamadı. Status Code: {0}", response.StatusCode);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a timeout, a network error or a file error, becomes Success
                // = false with the exception message.
                responseObj.Success = false;
                responseObj.Message = "PaparaQR Hata: " + ex.Message;
            }

            return responseObj;
        }
    }

    /// <summary>
    /// Papara QR ödeme bilgisi modeli
    /// </summary>
    public class PaparaQRPaymentRequest
    {
        public decimal Amount { get; set; }
        public string ReferenceId { get; set; }
        public string OrderDescription { get; set; }
        public string NotificationUrl { get; set; }
    }

    public class PaparaQRResult
    {
        public bool Success { get; set; }
        public string QR { get; set; }
        public string Message { get; set; }
    }
}

// Stand-in for Papara's merchant QR payment API: POST /qrpayments with an ApiKey header answers a
// PNG QR code that encodes the payment's reference; without the header it answers 401.
// FailWith makes it answer that status instead.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using QRCoder;

namespace StandIns
{
    public class PaparaQRApi : HttpStandIn
    {
        public PaparaQRApi(int port) : base(port) { }

        public HttpStatusCode? FailWith { get; set; }
        public string LastApiKey { get; private set; }
        public string LastReferenceId { get; private set; }
        public decimal LastAmount { get; private set; }

        protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string apiKey = request.Headers["ApiKey"];
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath.TrimEnd('/') != "/qrpayments")
            {
                response.StatusCode = 404;
                return;
            }
            if (string.IsNullOrEmpty(apiKey))
            {
                response.StatusCode = 401;
                return;
            }
            if (FailWith.HasValue)
            {
                response.StatusCode = (int)FailWith.Value;
                return;
            }

            var payment = ReadJson(request);
            LastApiKey = apiKey;
            LastReferenceId = (string)payment["ReferenceId"];
            LastAmount = (decimal)payment["Amount"];

            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(LastReferenceId, QRCodeGenerator.ECCLevel.M))
            using (var code = new QRCode(data))
            using (var bitmap = code.GetGraphic(10))
            using (var png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                Write(response, "image/png", png.ToArray());
            }
        }
    }
}

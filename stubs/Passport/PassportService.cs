// Stand-in for the local passport photo service, built as server.exe and started with no arguments
// by the kiosk: POST 127.0.0.1:7000/velvalin_biometric answers the capture cut to the Param1 x
// Param2 aspect around its centre and scaled to Param1 x Param2, as a Base64 JPEG; a capture that
// does not decode answers Status false.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;

namespace StandIns
{
    public class PassportService : HttpStandIn
    {
        public PassportService(int port) : base(port) { }

        public static void Main()
        {
            using (new PassportService(7000).Start()) Thread.Sleep(Timeout.Infinite);
        }

        public string LastDecupeCode { get; private set; }

        protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath.TrimEnd('/') != "/velvalin_biometric")
            {
                response.StatusCode = 404;
                return;
            }
            var body = ReadJson(request);
            LastDecupeCode = (string)body["DecupeCode"];
            try
            {
                int width = int.Parse((string)body["Param1"]), height = int.Parse((string)body["Param2"]);
                using (var source = new MemoryStream(Convert.FromBase64String((string)body["Base64Captured"])))
                using (var capture = new Bitmap(source))
                using (var photo = new Bitmap(width, height))
                using (var jpeg = new MemoryStream())
                {
                    // The largest centred part of the capture with the photo's aspect.
                    double scale = Math.Min((double)capture.Width / width, (double)capture.Height / height);
                    var cut = new RectangleF((float)(capture.Width - width * scale) / 2, (float)(capture.Height - height * scale) / 2, (float)(width * scale), (float)(height * scale));
                    using (var g = Graphics.FromImage(photo))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(capture, new Rectangle(0, 0, width, height), cut, GraphicsUnit.Pixel);
                    }
                    photo.Save(jpeg, ImageFormat.Jpeg);
                    Json(response, new { Status = true, Base64Captured = Convert.ToBase64String(jpeg.ToArray()), Message = "" });
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                Json(response, new { Status = false, Base64Captured = (string)null, Message = "Fotoğraf okunamadı: " + ex.Message });
            }
        }
    }
}

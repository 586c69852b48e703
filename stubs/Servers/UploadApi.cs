// Stand-in for the kiosk's upload endpoints (the print and the camera preview): a POST on any path
// with { Base64Image, FileName } saves the image as FileName.jpg in Folder and answers 200; a body
// without an image answers 400.
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class UploadApi : HttpStandIn
    {
        public UploadApi(int port, string folder) : base(port)
        {
            Folder = Directory.CreateDirectory(folder).FullName;
        }

        public string Folder { get; }

        protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.HttpMethod != "POST")
            {
                response.StatusCode = 405;
                return;
            }
            JObject body;
            try { body = ReadJson(request); }
            catch (JsonException) { body = new JObject(); }
            string image = (string)body["Base64Image"], name = (string)body["FileName"];
            if (string.IsNullOrEmpty(image) || string.IsNullOrEmpty(name))
            {
                response.StatusCode = 400;
                return;
            }
            string file = Path.Combine(Folder, Path.GetFileName(name) + ".jpg");
            File.WriteAllBytes(file, Convert.FromBase64String(image));
            Json(response, new { Status = true, FileName = Path.GetFileName(file) });
        }
    }
}

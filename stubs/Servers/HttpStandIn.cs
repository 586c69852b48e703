// Base of the HTTP stand-ins: an HttpListener on a loopback prefix that hands each request to Handle.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public abstract class HttpStandIn : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        protected HttpStandIn(int port) { listener.Prefixes.Add($"http://127.0.0.1:{port}/"); }

        public HttpStandIn Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    var _ = Task.Run(() => Serve(context));
                }
            });
            return this;
        }

        private void Serve(HttpListenerContext context)
        {
            try { Handle(context.Request, context.Response); }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                Write(context.Response, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
            finally { try { context.Response.Close(); } catch (Exception) { } }
        }

        protected abstract void Handle(HttpListenerRequest request, HttpListenerResponse response);

        protected static JObject ReadJson(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd());
        }

        protected static void Json(HttpListenerResponse response, object body)
        {
            Write(response, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
        }

        protected static void Write(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }
    }
}

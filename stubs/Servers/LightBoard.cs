// Stand-in for the Raspberry Pi light board: GET /{pin}/{value} sets the pin, and Pins keeps the
// value of each pin. With Answer off it takes requests and never answers, like a board that hangs.
using System.Collections.Concurrent;
using System.Net;
using System.Threading;

namespace StandIns
{
    public class LightBoard : HttpStandIn
    {
        public LightBoard(int port) : base(port) { }

        public ConcurrentDictionary<int, int> Pins { get; } = new ConcurrentDictionary<int, int>();
        public bool Answer { get; set; } = true;

        protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (!Answer)
            {
                Thread.Sleep(10000);
                return;
            }
            var parts = request.Url.AbsolutePath.Trim('/').Split('/');
            if (parts.Length != 2 || !int.TryParse(parts[0], out int pin) || !int.TryParse(parts[1], out int value) || value < 0 || value > 255)
            {
                response.StatusCode = 400;
                return;
            }
            Pins[pin] = value;
            Json(response, new { pin, value });
        }
    }
}

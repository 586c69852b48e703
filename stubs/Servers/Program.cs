// Starts one stand-in from the command line:
// StandInServers <pavo|papara|light|hugin|upload|sql> [port] (sql also takes the database file)
using System;
using System.IO;
using System.Threading;

namespace StandIns
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "";
            int port(int standard) => args.Length > 1 ? int.Parse(args[1]) : standard;
            IDisposable running;
            switch (name)
            {
                case "pavo": running = new PavoTerminal(port(4567)).Start(); break;
                case "papara": running = new PaparaQRApi(port(8443)).Start(); break;
                case "light": running = new LightBoard(port(3000)).Start(); break;
                case "hugin": running = new HuginTerminal().Connect("127.0.0.1", port(12346)); break;
                case "upload":
                    var upload = new UploadApi(port(8080), Path.Combine(Path.GetTempPath(), "SelfUI-uploads"));
                    Console.WriteLine("Uploads are saved in " + upload.Folder);
                    running = upload.Start();
                    break;
                case "sql": running = new TdsServer(port(1433), args.Length > 2 ? args[2] : "selfui.db").Start(); break;
                default:
                    Console.Error.WriteLine("usage: StandInServers <pavo|papara|light|hugin|upload|sql> [port] [database file]");
                    return 2;
            }
            Console.WriteLine($"{name} stand-in running on 127.0.0.1; Ctrl+C stops it.");
            using (running) Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

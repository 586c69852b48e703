// Stand-in for AutoUpdater.NET (Autoupdater.NET.Official is not served): reads the update XML at
// the given URL (<item><version/><url/></item>), compares its version with the installed one and
// raises CheckForUpdateEvent; DownloadUpdate downloads the file to the temp folder and starts it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public enum Mode { Normal, Forced, ForcedDownload }

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public string CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public string DownloadURL { get; set; }
        public bool Mandatory { get; set; }
    }

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public static class AutoUpdater
    {
        public static bool Synchronous { get; set; }
        public static bool Mandatory { get; set; }
        public static Mode UpdateMode { get; set; }
        public static bool ReportErrors { get; set; }
        public static bool RunUpdateAsAdmin { get; set; }
        public static bool OpenDownloadPage { get; set; }
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// Runs synchronously on the calling thread whatever Synchronous holds, while
        /// AutoUpdater.NET checks in the background unless it is set; ReportErrors, UpdateMode and
        /// OpenDownloadPage are never read here.
        /// </summary>
        public static void Start(string appCast, Assembly myAssembly = null)
        {
            var args = new UpdateInfoEventArgs
            {
                InstalledVersion = (myAssembly ?? Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version,
                Mandatory = Mandatory
            };
            try
            {
                string xml;
                using (var client = new WebClient()) xml = client.DownloadString(appCast);
                XElement item = XDocument.Parse(xml).Root;
                args.CurrentVersion = item.Element("version")?.Value.Trim();
                string url = item.Element("url")?.Value.Trim();
                args.DownloadURL = url == null ? null : new Uri(new Uri(appCast), url).ToString();
                args.IsUpdateAvailable = Version.Parse(args.CurrentVersion) > args.InstalledVersion;
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            CheckForUpdateEvent?.Invoke(args);
        }

        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            try
            {
                string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(args.DownloadURL).LocalPath));
                using (var client = new WebClient()) client.DownloadFile(args.DownloadURL, file);
                var start = new ProcessStartInfo(file) { UseShellExecute = true };
                if (RunUpdateAsAdmin) start.Verb = "runas";
                Process.Start(start);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

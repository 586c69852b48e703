/*
 * Reads this machine's AnyDesk id from AnyDesk's configuration under the common application data
 * folder, and gives an empty string instead of an error whenever it cannot.
 */
using System;
using System.IO;
using System.Linq;

namespace SelfUI.Handlers
{
    public static class AnydeskHandler
    {
        /// <summary>
        /// The booth's AnyDesk id, read from AnyDesk's system.conf; empty when AnyDesk is not installed.
        /// </summary>
        public static string GetAnydeskId()
        {
            try
            {
                var conf = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AnyDesk", "system.conf");
                if (!File.Exists(conf))
                    return string.Empty;

                const string key = "ad.anynet.id=";
                // The first line that starts with the key wins; for example, 'ad.anynet.id=123456
                // ' yields '123456' once the key is cut off and the text is trimmed.
                var line = File.ReadLines(conf).FirstOrDefault(l => l.StartsWith(key));
                return line == null ? string.Empty : line.Substring(key.Length).Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

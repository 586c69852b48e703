/*
 * Drives a board over HTTP by sending one GET per pin pair and reporting the outcome as a
 * RaspberryResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Manager.RaspberryHandlers
{
    public class RaspberryResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public static class RaspberryHandler
    {
        /// <summary>
        /// Read once from the RaspberryUrl app setting, with a built-in default when the key is
        /// absent.
        /// </summary>
        private static readonly string BoardUrl = System.Configuration.ConfigurationManager.AppSettings["RaspberryUrl"] ?? "http://192.168.1.4:3000";

        /// <summary>
        /// Blocks the calling thread until every request finishes. A pair (17, 1) becomes GET
        /// {BoardUrl}/17/1. An empty list succeeds without sending anything. The first failing
        /// request stops the loop, and pairs already sent are not undone.
        /// </summary>
        [LogHandlers.LogAspect]
        public static RaspberryResult Send(List<Tuple<int, int>> pins)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // The 3 second limit applies to each request. Hitting it raises a cancellation
                    // that the first catch turns into the timeout message.
                    httpClient.Timeout = TimeSpan.FromSeconds(3);

                    // EnsureSuccessStatusCode turns a non-success status into an exception, which
                    // the general catch reports with its text.
                    foreach (var pin in pins)
                        httpClient.GetAsync(new Uri(string.Format("{0}/{1}/{2}", BoardUrl, pin.Item1, pin.Item2))).GetAwaiter().GetResult().EnsureSuccessStatusCode();
                }

                return new RaspberryResult() { Success = true, Message = "" };
            }
            catch (OperationCanceledException)
            {
                return new RaspberryResult() { Success = false, Message = "Raspberry Pi ile bağlantı 3 saniye içerisinde sağlanamadı." };
            }
            catch (Exception ex)
            {
                return new RaspberryResult() { Success = false, Message = $"Hata: {ex.Message}" };
            }
        }
    }
}

/*
 * Talks to a payment device over HTTP. Each public method builds a request object, serializes it
 * to indented JSON, POSTs it to baseUrl plus an endpoint name, and deserializes the reply into the
 * matching response class. The calls share static state, so GetDeviceInfoAsync must run first: it
 * stores the serial number and fingerprint that every other call checks for and sends. Pairing,
 * end of day, payment and cancel each update Sequence from the reply, and the last three send it
 * in their request. The classes here and in the sibling files are the JSON shapes of those
 * requests and replies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;

namespace Manager.PavoHandlers
{
    #region Request Cancel
    /// <summary>
    /// Body sent by CancelPaymentAsync, which carries only the device handle with the current
    /// Sequence.
    /// </summary>
    public class AbortCurrentPaymentRequest
    {
        public TransactionHandle TransactionHandle { get; set; }
    }
    #endregion

    #region Response Cancel
    /// <summary>
    /// Every response class here shares HasAbondon, HasError, Message and TransactionHandle; the
    /// handlers read only TransactionHandle and return the rest to the caller as parsed.
    /// </summary>
    public class AbortCurrentPaymentResponse
    {
        public bool HasAbondon { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
        public AbortData Data { get; set; }
    }

    

    public class AbortData
    {
        public string abort { get; set; }
    }
    #endregion

    #region Request GetDeviceInfo
    /// <summary>
    /// Body sent by GetDeviceInfoAsync; its TransactionHandle carries only a date, because serial
    /// number and fingerprint are not known yet.
    /// </summary>
    public class GetDeviceInfoRequest
    {
        public DeviceInfo DeviceInfo { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
    }

    public class DeviceInfo
    {
        public DeviceInfoAdditionalInfo AdditionalInfo { get; set; }
    }

    /// <summary>
    /// Each flag is serialized under its lower-case name as written. GetDeviceInfoAsync asks for
    /// serialNumber and fingerPrint but sets listTerminals to false.
    /// </summary>
    public class DeviceInfoAdditionalInfo
    {
        public bool serialNumber { get; set; }
        public bool fingerPrint { get; set; }
        public bool listTerminals { get; set; }
    }
    #endregion

    #region Response GetDeviceInfo
    public class GetDeviceInfoResponse
    {
        public bool HasAbondon { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
        public GetDeviceInfoData Data { get; set; }
    }

    /// <summary>
    /// GetDeviceInfoAsync takes the serial number and fingerprint it keeps from the reply's
    /// TransactionHandle, not from these fields.
    /// </summary>
    public class GetDeviceInfoData
    {
        public string serialNumber { get; set; }
        public string fingerPrint { get; set; }
        public List<DeviceTerminal> listTerminals { get; set; }
    }

    public class DeviceTerminal
    {
        public int acquirerId { get; set; }
        public string acquirerName { get; set; }
        public string terminalLabel { get; set; }
        public string terminalId { get; set; }
        public string merchantId { get; set; }
        public int loyaltyIndex { get; set; }
    }
    #endregion

    #region Request Pairing
    public class PairingRequest
    {
        public TransactionHandle TransactionHandle { get; set; }
    }
    #endregion

    #region Response Pairing
    /// <summary>
    /// Unlike the other replies it has no Data, only an Errors array.
    /// </summary>
    public class PairingResponse
    {
        public bool HasAbondon { get; set; }
        public bool HasError { get; set; }
        public string Message { get; set; }
        public TransactionHandle TransactionHandle { get; set; }
        public string[] Errors { get; set; }
    }
    #endregion

    public static class PavoHandlers
    {
        /// <summary>
        /// Read once when the class is first used, from the PavoUrl app setting, with a built-in
        /// default when the key is absent; each method appends an endpoint such as "/Pairing".
        /// </summary>
        private static string baseUrl = System.Configuration.ConfigurationManager.AppSettings["PavoUrl"] ?? "http://192.168.1.109:4567";

        /// <summary>
        /// Next sequence number to send. It starts at 1 and after any reply with a handle becomes
        /// that reply's TransactionSequence + 1.
        /// </summary>
        private static int Sequence { get; set; } = 1;
        /// <summary>
        /// Filled only by GetDeviceInfoAsync. While either this or DeviceFingerprint is null or
        /// empty, every other public method returns null without contacting the device.
        /// </summary>
        private static string DeviceSerialNumber { get; set; }
        private static string DeviceFingerprint { get; set; }

        #region Device Info
        /// <summary>
        /// Does not send or change Sequence; its only side effect is to store the device identity
        /// for later calls.
        /// </summary>
        public static async Task<GetDeviceInfoResponse> GetDeviceInfoAsync()
        {
            string url = baseUrl + "/GetDeviceInfo";

            // TransactionDate is local time as text with a literal T and six fractional-second
            // digits, the same format every request here uses.
            GetDeviceInfoRequest request = new GetDeviceInfoRequest
            {
                DeviceInfo = new DeviceInfo
                {
                    AdditionalInfo = new DeviceInfoAdditionalInfo
                    {
                        serialNumber = true,
                        fingerPrint = true,
                        listTerminals = false
                    }
                },
                TransactionHandle = new TransactionHandle
                {
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff")
                }

            };

            // Property names are emitted as declared, so the lower-case ones reach the device
            // exactly as spelled.
            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            // A new HttpClient is made and disposed per call. The status code is not checked, so
            // an error reply is still parsed, and transport or JSON errors propagate to the
            // caller.
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.PostAsync(url, content);
                string responseContent = await response.Content.ReadAsStringAsync();
                GetDeviceInfoResponse result = JsonConvert.DeserializeObject<GetDeviceInfoResponse>(responseContent);

                // Identity is overwritten only when the reply has a handle; otherwise values from
                // an earlier call stay in place.
                if (result != null && result.TransactionHandle != null)
                {
                    DeviceSerialNumber = result.TransactionHandle.SerialNumber;
                    DeviceFingerprint = result.TransactionHandle.Fingerprint;
                }

                return result;
            }
        }
        #endregion

        #region Pairing
        /// <summary>
        /// New sequence for new device
        /// </summary>
        public static async Task<PairingResponse> PairDeviceAsync()
        {
            // Returns null rather than throwing when GetDeviceInfoAsync has not yet stored an
            // identity.
            if (string.IsNullOrEmpty(DeviceSerialNumber) || string.IsNullOrEmpty(DeviceFingerprint))
                return null;

            string url = baseUrl + "/Pairing";

            PairingRequest request = new PairingRequest()
            {
                TransactionHandle = new TransactionHandle()
                {
                    SerialNumber = DeviceSerialNumber,
                    Fingerprint = DeviceFingerprint,
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff"),
                }
            };

            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.PostAsync(url, content);
                string body = await response.Content.ReadAsStringAsync();
                PairingResponse result = JsonConvert.DeserializeObject<PairingResponse>(body);

                // Pairing sends no sequence but resets it from the reply: if the device answers
                // with 7, the next payment or EOD request sends 8.
                if (result != null && result.TransactionHandle != null)
                    Sequence = result.TransactionHandle.TransactionSequence + 1;

                return result;
            }
        }
        #endregion

        #region End Of Day
        public static async Task<PerformEODResponse> EndOfDayAsync()
        {
            if (string.IsNullOrEmpty(DeviceSerialNumber) || string.IsNullOrEmpty(DeviceFingerprint))
                return null;

            string url = baseUrl + "/PerformEOD";

            // Asks for a receipt image and summary without printing, with a 58mm width and 4
            // unmasked digits at each end of masked values.
            var request = new PerformEODRequest()
            {
                PerformEOD = new PerformEOD() { AdditionalInfo = new AdditionalInfo() { print = false, receiptImage = true, useSummary = true, customerReceiptImageEnabled = false, merchantReceiptImageEnabled = false, receiptWidth = "58mm", headUnmaskLength = 4, tailUnmaskLength = 4 } },
                TransactionHandle = new TransactionHandle()
                {
                    SerialNumber = DeviceSerialNumber,
                    Fingerprint = DeviceFingerprint,
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff"),
                    TransactionSequence = Sequence
                }
            };

            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.PostAsync(url, content);
                string body = await response.Content.ReadAsStringAsync();
                PerformEODResponse result = JsonConvert.DeserializeObject<PerformEODResponse>(body);

                if (result != null && result.TransactionHandle != null)
                    Sequence = result.TransactionHandle.TransactionSequence + 1;

                return result;
            }
        }
        #endregion

        #region Start payment
        /// <summary>
        /// Start Payment
        /// </summary>
        public static async Task<StartPaymentResponse> StartPaymentAsync(int price)
        {
            if (string.IsNullOrEmpty(DeviceSerialNumber) || string.IsNullOrEmpty(DeviceFingerprint))
                return null;

            string url = baseUrl + "/StartPayment";
            
            // Amount is the int price widened to decimal with no scaling. The payment is single
            // installment with puan 0 in TRY, offers all five card slots and disallows dismissing
            // the card read. Payment.AdditionalInfo is left null.
            StartPaymentRequest request = new StartPaymentRequest()
            {
                TransactionHandle = new TransactionHandle()
                {
                    SerialNumber = DeviceSerialNumber,
                    Fingerprint = DeviceFingerprint,
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff"),
                    TransactionSequence = Sequence
                },
                Payment = new Payment()
                {
                    Amount = price,
                    installmentCount = 1,
                    puan = 0,
                    CurrencyCode = "TRY",
                    SelectedSlots = new string[] { "rf", "icc", "magneticStripe", "qr", "manual" },
                    CardReadTimeout = 100,
                    AllowDismissCardRead = false,
                }
            };

            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.PostAsync(url, content);
                string body = await response.Content.ReadAsStringAsync();
                StartPaymentResponse result = JsonConvert.DeserializeObject<StartPaymentResponse>(body);

                // As in the other calls, the next request's sequence follows the device's reply,
                // not a local count.
                if (result != null && result.TransactionHandle != null)
                    Sequence = result.TransactionHandle.TransactionSequence + 1;

                return result;
            }
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Cancel Payment
        /// </summary>
        public static async Task<AbortCurrentPaymentResponse> CancelPaymentAsync()
        {
            // Sends the current Sequence, so it must follow the StartPaymentAsync it is meant to
            // abort with no other call in between.
            if (string.IsNullOrEmpty(DeviceSerialNumber) || string.IsNullOrEmpty(DeviceFingerprint))
                return null;

            string url = baseUrl + "/AbortCurrentPayment";
            AbortCurrentPaymentRequest request = new AbortCurrentPaymentRequest()
            {
                TransactionHandle = new TransactionHandle()
                {
                    SerialNumber = DeviceSerialNumber,
                    Fingerprint = DeviceFingerprint,
                    TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff"),
                    TransactionSequence = Sequence
                }
            };

            string json = JsonConvert.SerializeObject(request, Formatting.Indented);
            StringContent content = new StringContent(json, Encoding.UTF8, "application/json");

            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = await client.PostAsync(url, content);
                string body = await response.Content.ReadAsStringAsync();
                AbortCurrentPaymentResponse result = JsonConvert.DeserializeObject<AbortCurrentPaymentResponse>(body);

                if (result != null && result.TransactionHandle != null)
                    Sequence = result.TransactionHandle.TransactionSequence + 1;

                return result;
            }
        }
        #endregion
    }
}

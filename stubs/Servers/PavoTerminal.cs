// Stand-in for the Pavo card terminal's HTTP API. GetDeviceInfo gives its serial number and
// fingerprint; every later call must carry them, and each call after pairing must carry the next
// transaction sequence, which it then moves on. Decline makes StartPayment refuse the card.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class PavoTerminal : HttpStandIn
    {
        public PavoTerminal(int port) : base(port) { }

        public string SerialNumber { get; set; } = "PAV0000001";
        public string Fingerprint { get; set; } = "FP-7D1C-22A9";
        public int Sequence { get; private set; } = 41;
        public bool Decline { get; set; }
        public decimal LastAmount { get; private set; }
        public List<string> Calls { get; } = new List<string>();

        private object Handle(string serial, string fingerprint, int sequence) =>
            new { SerialNumber = serial, Fingerprint = fingerprint, TransactionSequence = sequence, TransactionDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffffff") };

        protected override void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string call = request.Url.AbsolutePath.Trim('/');
            JObject body = ReadJson(request);
            lock (Calls)
            {
                Calls.Add(call);
                if (call == "GetDeviceInfo")
                {
                    Json(response, new
                    {
                        HasError = false,
                        TransactionHandle = Handle(SerialNumber, Fingerprint, Sequence),
                        Data = new { serialNumber = SerialNumber, fingerPrint = Fingerprint }
                    });
                    return;
                }

                var handle = body["TransactionHandle"];
                if ((string)handle?["SerialNumber"] != SerialNumber || (string)handle?["Fingerprint"] != Fingerprint)
                {
                    Json(response, new { HasError = true, Message = "Cihaz eşleşmedi" });
                    return;
                }
                if (call != "Pairing")
                {
                    int sequence = (int?)handle["TransactionSequence"] ?? 0;
                    if (sequence != Sequence + 1)
                    {
                        Json(response, new { HasError = true, Message = $"Beklenen sıra {Sequence + 1}, gelen {sequence}", TransactionHandle = Handle(SerialNumber, Fingerprint, Sequence) });
                        return;
                    }
                    Sequence = sequence;
                }

                var transaction = Handle(SerialNumber, Fingerprint, Sequence);
                switch (call)
                {
                    case "Pairing":
                        Json(response, new { HasError = false, TransactionHandle = transaction });
                        break;
                    case "StartPayment":
                        LastAmount = (decimal)body["Payment"]["Amount"];
                        Json(response, new
                        {
                            HasError = false,
                            Message = Decline ? "Kart reddedildi" : "",
                            TransactionHandle = transaction,
                            Data = new
                            {
                                id = Sequence,
                                amount = LastAmount,
                                isSuccessful = !Decline,
                                batchNo = "0004",
                                cardNo = "5400********1234",
                                cardReaderSlotText = "Temassız",
                                merchant = "000000001234567",
                                createDate = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                                acquirerId = "0062",
                                authorizationCode = Decline ? "" : "A7C21F",
                                retrievalReferenceNo = "5352" + Sequence.ToString("D8")
                            }
                        });
                        break;
                    case "AbortCurrentPayment":
                        Json(response, new { HasError = false, TransactionHandle = transaction, Data = new { abort = "true" } });
                        break;
                    case "PerformEOD":
                        Json(response, new { HasError = false, TransactionHandle = transaction, Data = new { gunSonu = "Gün sonu tamamlandı", eodImage = "" } });
                        break;
                    default:
                        response.StatusCode = 404;
                        break;
                }
            }
        }
    }
}

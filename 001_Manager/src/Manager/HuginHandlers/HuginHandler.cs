/*
 * Runs a TCP listener for a Hugin payment terminal, builds hex command frames for payment, end of
 * day and cancel, and turns the terminal's replies into events. ConnectAsync waits for the
 * configured terminal address and starts a background task that reads the socket. That task hands
 * each chunk it reads, as a hex string, to ProcessData, which picks tagged fields into the shared
 * _paymentResult and answers with acknowledgements and confirmation frames. Every outgoing frame
 * carries _counter as a six-digit sequence, and the counter advances after each successful write.
 * Init must run before the first ConnectAsync so the counter and result object are set up.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Manager.HuginHandlers
{
    public static class HuginHandler
    {
        static TcpClient _client;
        static TcpListener _server;
        /// <summary>
        /// Set by HandleClient when the terminal connects; Payment, EndOfDay, Cancel, SendAck and
        /// the confirmation frames in ProcessData all write to it.
        /// </summary>
        static NetworkStream _clientStream;
        /// <summary>
        /// All events are raised with a null sender. Those raised from ProcessData and
        /// ProcessClient fire on the background reading task, not on the caller's thread.
        /// </summary>
        public static event EventHandler Connected;
        public static event EventHandler Disconnected;
        public static event EventHandler EndOfDayCompleted;
        public static event EventHandler<HuginPaymentResult> PaymentHandler;
        public static event EventHandler<ExceptionModel> ExceptionHandler;

        /// <summary>The terminal's address, the only peer the listener serves.</summary>
        private static readonly string TerminalAddress = System.Configuration.ConfigurationManager.AppSettings["HuginTerminalIp"];

        /// <summary>
        /// Sequence number written into each frame as six zero-padded digits, e.g. 7 becomes
        /// "000007". Init sets it to -1 and HandleClient increments it, so the first connection
        /// starts at 0; Disconnect resets it to 0.
        /// </summary>
        static int _counter;
        /// <summary>
        /// Last result code parsed from tag DFEE26. It keeps its value across messages, and the -1
        /// from Init counts as nonzero in ProcessData's checks.
        /// </summary>
        static int _responseResult;
        /// <summary>
        /// Raw hex of tag DFEE0B, copied into the confirmation frame sent after a result code of 0.
        /// </summary>
        static string _stanNo;
        public static bool IsConnected { get; set; }
        /// <summary>
        /// One instance shared across payments; only Init replaces it, so fields from an earlier
        /// transaction remain until a later message overwrites them.
        /// </summary>
        public static HuginPaymentResult _paymentResult { get; set; }


        /// <summary>
        /// Must run before ConnectAsync; HandleClient's increment relies on _counter starting at
        /// -1, and ProcessData writes into _paymentResult without a null check.
        /// </summary>
        public static void Init()
        {
            _counter = -1;
            _responseResult = -1;
            _stanNo = String.Empty;
            _paymentResult = new HuginPaymentResult();
        }

        /// <summary>
        /// Connect to Hugin Api
        /// </summary>
        public static async Task ConnectAsync(CancellationToken cancellationToken)
        {
            try
            {
                // A second call tears down the previous listener and stream first, which raises
                // Disconnected and resets _counter to 0.
                if (_server != null) Disconnect();

                // Listens on every local interface at port 12346; the terminal is expected to
                // connect in, and the address filter below decides who is served.
                _server = new TcpListener(IPAddress.Any, 12346);
                _server.Start();

                var acceptTask = _server.AcceptTcpClientAsync();

                // Cancelling stops the listener, so the awaited accept ends with an exception;
                // ObjectDisposedException is swallowed below and anything else goes to
                // ExceptionHandler. The registration covers the rejection loop as well.
                using (cancellationToken.Register(() => _server.Stop()))
                {
                    var client = await acceptTask;
                    // Only the terminal's own address (setting HuginTerminalIp) is served; any other
                    // peer is closed and the wait goes on.
                    while (((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString() != TerminalAddress)
                    {
                        client.Close();
                        client = await _server.AcceptTcpClientAsync();
                    }
                    // Not awaited: ConnectAsync returns once the terminal is accepted, and the
                    // blocking read loop runs on a thread-pool task. The listener stays started
                    // until Disconnect.
                    Task.Run(() => HandleClient(client));
                }
            }
            catch (ObjectDisposedException)
            { }
            catch (Exception ee)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
            }
        }
        /// <summary>
        /// Connect to Hugin Api
        /// </summary>
        private static void HandleClient(TcpClient client)
        {
            try
            {
                // Moves _counter from the -1 set by Init to 0 for the first frame of this
                // connection.
                _counter++;
                using (NetworkStream stream = client.GetStream())
                {
                    // The stream is disposed by the using block once ProcessClient returns, yet
                    // _clientStream still refers to it afterwards.
                    _clientStream = stream;
                    // Infinite timeouts make the read below block until data arrives or the socket
                    // closes.
                    _clientStream.ReadTimeout = -1;
                    _clientStream.WriteTimeout = -1;

                    // Connected is raised only after _clientStream is assigned, so a handler can
                    // start sending commands right away.
                    IsConnected = true;
                    Connected?.Invoke(null, EventArgs.Empty);
                    ProcessClient(_clientStream);
                }
            }
            catch (Exception ee)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
            }
        }

        private static void ProcessClient(NetworkStream stream)
        {
            try
            {
                while (true)
                {
                    int readLen = 0;
                    Byte[] bytes = new Byte[2048];
                    // Whatever one Read returns, up to 2048 bytes, is treated as one message by
                    // ProcessData.
                    readLen = stream.Read(bytes, 0, bytes.Length);
                    if (readLen > 0)
                    {
                        // ByteToHex separates bytes with spaces; removing them gives the compact
                        // uppercase form ProcessData searches, e.g. bytes 02 00 become "0200".
                        string result = Translate.ByteToHex(bytes, readLen).Replace(" ", "").ToUpper();
                        ProcessData(result);
                    }
                    else
                    {
                        // The terminal closed the connection.
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            // A closed or failed connection that is still the current one is reported as a disconnect.
            if (_clientStream == stream && IsConnected)
            {
                // IsConnected is checked too so that no second Disconnected event follows one
                // already raised by Disconnect.
                IsConnected = false;
                Disconnected?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Extract Datum
        /// </summary>
        private static void ProcessData(string hexData)
        {
            try
            {
                // Every block below also requires the message to start with byte 02. The blocks
                // run in order in one call, so field tags (including DFEE26 and DFEE0B) are parsed
                // before the acknowledgement and confirmation blocks read _responseResult and
                // _stanNo.
                if (hexData.Length >= 2)
                {
                    //gunsonu tamamlandı sonucu
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E75") && hexData.Contains("DFED0D"))
                    {
                        int deger = hexData.IndexOf("DFED0D");
                        if (deger > 0)
                        {
                            // Tag layout: the six hex characters of the tag, then two characters
                            // of length in bytes, then the value. Here the length must be nonzero
                            // for EndOfDayCompleted to fire; the event carries no data.
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            int uzunluk2 = Convert.ToInt32(uzunluk, 16);
                            if (uzunluk2 > 0)
                            {
                                string deger2 = Translate.HexToAscii(hexData.Substring(deger + 12, 30));
                                string deger3 = Translate.HexToAscii(hexData.Substring(deger + 42, 16));
                                EndOfDayCompleted?.Invoke(null, EventArgs.Empty);
                            }

                        }
                    }

                    //Authorization code
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE1D"))
                    {
                        // Traced, for tag DFEE1D at index i with length characters "06": the value
                        // is the 12 hex characters starting at i + 8, decoded to 6 ASCII
                        // characters.
                        int deger = hexData.IndexOf("DFEE1D");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            string deger2 = hexData.Substring(deger + 6 + 2, Convert.ToInt32(uzunluk, 16) * 2);
                            deger2 = Translate.HexToAscii(deger2);
                            _paymentResult.AuthorizationCode = deger2;
                        }
                    }

                    ///İşlem sonucu response code
                    if (hexData.Substring(0,2) =="02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE26"))
                    {
                        int deger = hexData.IndexOf("DFEE26");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            string deger2 = hexData.Substring(deger + 6 + 2, Convert.ToInt32(uzunluk, 16) * 2);
                            // The value is ASCII digits, so hex "3030" decodes to "00" and parses
                            // to 0; non-numeric text throws and is reported through the outer
                            // catch.
                            _responseResult = int.Parse(Translate.HexToAscii(deger2));
                        }
                    }

                    //Payment type
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE59"))
                    {
                        int deger = hexData.IndexOf("DFEE59");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            string deger2 = hexData.Substring(deger + 6 + 2, Convert.ToInt32(uzunluk, 16) * 2);
                            // Compared as raw hex, so a one-byte value 01 matches "01"; an unknown
                            // code is stored as its hex text.
                            switch (deger2)
                            {
                                case "01": _paymentResult.PaymentType = "Çipli İşlem"; break;
                                case "02": _paymentResult.PaymentType = "Manyetik İşlem"; break;
                                case "03": _paymentResult.PaymentType = "Fallback İşlem"; break;
                                case "04": _paymentResult.PaymentType = "Manuel İşlem"; break;
                                case "05": _paymentResult.PaymentType = "Temassız EMV İşlem"; break;
                                case "06": _paymentResult.PaymentType = "Temassız Manyetik İşlem"; break;
                                default: _paymentResult.PaymentType = deger2; break;
                            }
                        }
                    }

                    //acquirer id
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE06"))
                    {
                        int deger = hexData.IndexOf("DFEE06");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            string deger2 = hexData.Substring(deger + 6 + 2, Convert.ToInt32(uzunluk, 16) * 2);
                            // Stored as raw hex, not ASCII-decoded, like BatchNo, StanNo, Date and
                            // Time below.
                            _paymentResult.AcquirerId = deger2;
                        }
                    }

                    //merchant id 
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE08"))
                    {
                        int deger = hexData.IndexOf("DFEE08");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            int uzunluk2 = Convert.ToInt32(uzunluk, 16);
                            string deger2 = hexData.Substring(deger + 6 + 2, uzunluk2 * 2);
                            deger2 = Translate.HexToAscii(deger2);
                            _paymentResult.MerchantId = deger2;
                        }
                    }


                    //terminal id
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE09"))
                    {
                        int deger = hexData.IndexOf("DFEE09");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            string deger2 = hexData.Substring(deger + 6 + 2, Convert.ToInt32(uzunluk, 16) * 2);
                            deger2 = Translate.HexToAscii(deger2);
                            _paymentResult.TerminalId = deger2;
                        }
                    }

                    //batchNo
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE0A"))
                    {
                        int deger = hexData.IndexOf("DFEE0A");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            string deger2 = hexData.Substring(deger + 6 + 2, Convert.ToInt32(uzunluk, 16) * 2);
                            _paymentResult.BatchNo = deger2;
                        }
                    }

                    //stan no
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE0B"))
                    {
                        int deger = hexData.IndexOf("DFEE0B");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            string deger2 = hexData.Substring(deger + 6 + 2, Convert.ToInt32(uzunluk, 16) * 2);
                            // Kept separately because the success confirmation frame embeds this
                            // value.
                            _stanNo = deger2;
                            _paymentResult.StanNo = deger2;
                        }
                    }

                    //date
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE11"))
                    {
                        int deger = hexData.IndexOf("DFEE11");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            string deger2 = hexData.Substring(deger + 6 + 2, Convert.ToInt32(uzunluk, 16) * 2);
                            _paymentResult.Date = deger2;
                        }
                    }

                    //time
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE12"))
                    {
                        int deger = hexData.IndexOf("DFEE12");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            string deger2 = hexData.Substring(deger + 6 + 2, Convert.ToInt32(uzunluk, 16) * 2);
                            _paymentResult.Time = deger2;
                        }
                    }

                    //card number
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE10"))
                    {
                        int deger = hexData.IndexOf("DFEE10");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            int uzunluk2 = Convert.ToInt32(uzunluk, 16);
                            string deger2 = hexData.Substring(deger + 6 + 2, uzunluk2 * 2);
                            deger2 = Translate.HexToAscii(deger2);
                            _paymentResult.Card = deger2;
                        }
                    }

                    //Referance Number
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && hexData.Contains("DFEE30"))
                    {
                        int deger = hexData.IndexOf("DFEE30");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            int uzunluk2 = Convert.ToInt32(uzunluk, 16);
                            string deger2 = hexData.Substring(deger + 6 + 2, uzunluk2 * 2);
                            deger2 = Translate.HexToAscii(deger2);
                            _paymentResult.ReferanceNo = deger2;
                        }
                    }

                    //komut sonrası acknowledge
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72"))
                    {
                        // Every message containing FF8E72 is acknowledged with a single 06 byte
                        // before any confirmation frame is written.
                        SendAck();
                    }

                    //sonuç acknowledge
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && _responseResult == 0)
                    {

                        // Runs only when the result code parsed in this or an earlier message is
                        // 0. The frame is "0200", a one-byte body length, the body, a checksum and
                        // 03.
                        string first = "0200";
                        string second = "544553543030303032363036FF8A7B2EDF820803#siraDFED0602D0D0DFED0703D0D0D0DFED0802D0D0DFEE0A03000004DFEE0B03#stnDFEE06020001";
                        // Fills the sequence and STAN placeholders in the template before the
                        // length and checksum are worked out, so both cover the final body.
                        second = second.Replace("#sira", _counter.ToString().PadLeft(6, '0'));
                        second = second.Replace("#stn", _stanNo);
                        // The checksum comes from Crc.Hesapla over the body only, excluding the
                        // 0200 prefix, length and trailer.
                        string crc = Crc.Hesapla(second);
                        // Body length in bytes is half the hex length, e.g. 90 hex characters give
                        // 45, which DecimalToHex writes as "2D".
                        decimal val = second.Length / 2m;
                        string val2 = Translate.DecimalToHex(val);
                        first += val2 + second + crc + "03";

                        Byte[] sendBytes = Translate.HexToByte(first);

                        try
                        {
                            _clientStream.Write(sendBytes, 0, sendBytes.Length);
                            _counter++;
                        }
                        catch (Exception ee)
                        {
                            ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
                        }

                    }

                    //sonuç acknowledge
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E72") && _responseResult != 0)
                    {
                        // A nonzero or never-received result code reports a failed payment at once
                        // with whatever fields have been collected.
                        _paymentResult.IsSuccess = false;
                        PaymentHandler?.Invoke(null, _paymentResult);
                        // Unlike the success frame, the length byte "30" is part of the literal
                        // header rather than computed from second, so editing the template means
                        // updating it by hand.
                        string first = "020030";
                        string second = "544553543030303032363036FF8A7E20DF820803#siraDFED0602D0D0DFED0703D0D0D0DFED0802D0D0DFEE06020001";
                        second = second.Replace("#sira", _counter.ToString().PadLeft(6, '0'));
                        string crc = Crc.Hesapla(second);
                        first += second + crc + "03";

                        Byte[] sendBytes = Translate.HexToByte(first);

                        try
                        {
                            _clientStream.Write(sendBytes, 0, sendBytes.Length);
                            _counter++;
                        }
                        catch (Exception ee)
                        {
                            ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
                        }
                    }

                    //Result Response Code
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E7B") && hexData.Contains("DFEE29"))
                    {
                        int deger = hexData.IndexOf("DFEE29");
                        if (deger > 0)
                        {
                            string uzunluk = hexData.Substring(deger + 6, 2);
                            int uzunluk2 = Convert.ToInt32(uzunluk, 16);
                            string deger2 = hexData.Substring(deger + 6 + 2, uzunluk2 * 2);
                            // The value's hex characters are read as decimal digits, e.g. value
                            // bytes "21" give 21, which the switch below names.
                            _paymentResult.PayResult = int.Parse(deger2);

                            string desc = "Dahili Hata Kodu:";
                            switch (_paymentResult.PayResult)
                            {
                                case 0: desc += _paymentResult.PayResult.ToString() + " -- Başarılı"; break;
                                case 10: desc += _paymentResult.PayResult.ToString() + " -- Bağlantı Kurulamadı"; break;
                                case 20: desc += _paymentResult.PayResult.ToString() + " -- Günsonu Yapılmalı"; break;
                                case 21: desc += _paymentResult.PayResult.ToString() + " -- Günsonu Hatalı"; break;
                                case 30: desc += _paymentResult.PayResult.ToString() + " -- Terminal Keyleri Yüklenmeli"; break;
                                case 31: desc += _paymentResult.PayResult.ToString() + " -- Terminal Kurulum Yapılmalı"; break;
                                case 32: desc += _paymentResult.PayResult.ToString() + " -- Terminal Key Exchange Yapılmalı"; break;
                                case 33: desc += _paymentResult.PayResult.ToString() + " -- Terminal Parametre Yüklenmeli / Güncellenmeli"; break;
                                case 40: desc += _paymentResult.PayResult.ToString() + " -- İşlem Batch İçerisinde Yok"; break;
                                case 41: desc += _paymentResult.PayResult.ToString() + " -- İşlem Batche Kaydedilemedi"; break;
                                case 42: desc += _paymentResult.PayResult.ToString() + " -- İşlem Batch İçerisinde Var Ancak Slip Verilemiyor"; break;
                                case 50: desc += _paymentResult.PayResult.ToString() + " -- Kullanıcı Kesti"; break;
                                case 60: desc += _paymentResult.PayResult.ToString() + " -- BKM ID Bulunamadı"; break;
                                default: desc += _paymentResult.PayResult.ToString(); break;
                            }

                            // Only code 0 marks success. The description built above is not stored
                            // on the result or passed to any handler.
                            if (_paymentResult.PayResult == 0)
                                _paymentResult.IsSuccess = true;
                            else
                                _paymentResult.IsSuccess = false;

                            // PaymentHandler receives the shared _paymentResult instance, not a
                            // copy.
                            PaymentHandler?.Invoke(null, _paymentResult);
                        }
                    }

                    //komut sonrası acknowledge
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E7B"))
                    {
                        // Messages containing FF8E7B get the same single-byte acknowledgement as
                        // FF8E72 ones.
                        SendAck();
                    }

                    //sonuç acknowledge
                    if (hexData.Substring(0, 2) == "02" && hexData.Contains("FF8E7B"))
                    {
                        // Every FF8E7B message is confirmed with this frame, whatever the result
                        // code was.
                        string first = "020030";
                        string second = "544553543030303032363036FF8A7E20DF820803#siraDFED0602D0D0DFED0703D0D0D0DFED0802D0D0DFEE06020001";
                        second = second.Replace("#sira", _counter.ToString().PadLeft(6, '0'));
                        string crc = Crc.Hesapla(second);
                        first += second + crc + "03";

                        Byte[] sendBytes = Translate.HexToByte(first);

                        try
                        {
                            _clientStream.Write(sendBytes, 0, sendBytes.Length);
                            _counter++;
                        }
                        catch (Exception ee)
                        {
                            ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
            }
        }

        /// <summary>
        /// Disconnect to Hugin Api
        /// </summary>
        public static void Disconnect()
        {
            try
            {
                // Closing the stream ends the blocked Read in ProcessClient, which then finds
                // IsConnected already false and raises no second event.
                if (_clientStream != null)
                {
                     _clientStream.Close();
                     _clientStream.Dispose();
                }

                if (_client != null)
                {
                    _client.Close();
                    _client = null;
                }

                if (_server != null)
                {
                    _server.Stop();
                    _server.Server.Close();
                    _server = null;
                }
            }
            catch (Exception ee)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
            }
            finally
            {
                // Runs even when closing fails, so Disconnected is always raised, including on the
                // call made from ConnectAsync.
                IsConnected = false;
                Disconnected?.Invoke(null, EventArgs.Empty);
                // Set to 0 here, not -1, so the next HandleClient increment starts that connection
                // at 1 unless Init runs in between.
                _counter = 0;
            }
        }

        /// <summary>
        /// Make Payment to Hugin Terminal
        /// </summary>
        public static void Payment(double price)
        {
            try
            {

                string first = "0200";
                // Frame layout: "0200", computed body length, body, checksum, 03. The amount
                // follows tag DFEE0E with its six-byte length.
                string second = "544553543030303032363036FF8A722CDF820803#siraDFEE020101DFEE0E06";

                second = second.Replace("#sira", _counter.ToString().PadLeft(6, '0'));
                // Amount in minor units as 12 digits, e.g. 12.5 becomes 1250 and then
                // "000000001250". Math.Round on decimal uses round-half-to-even, so 12.345 gives
                // 1234.
                string TutarYaz = ((long)Math.Round((decimal)price * 100)).ToString().PadLeft(12, '0');
                second += TutarYaz + "DFEE0D0102DFED0900DFEE3609FFFFFFFFFFFFFFFFFF";

                // Length is taken after the amount and trailing tags are appended, so it covers
                // the whole body.
                decimal val = second.Length / 2m;
                string val2 = Translate.DecimalToHex(val);
                string crc = Crc.Hesapla(second);
                first += val2 + second + crc + "03";

                Byte[] sendBytes = Translate.HexToByte(first);

                try
                {
                    // Before ConnectAsync has accepted the terminal, _clientStream is null and the
                    // exception goes to ExceptionHandler; _counter advances only after a
                    // successful write.
                    _clientStream.Write(sendBytes, 0, sendBytes.Length);
                    _counter++;
                }
                catch (Exception ee)
                {
                    ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
                }
            }
            catch (Exception ee)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
            }
            finally
            { }
        }


        /// <summary>
        /// Cancel Current Transaction
        /// </summary>
        public static void Cancel()
        {
            try
            {

                byte[] sendBytes = new byte[1]; 
                sendBytes[0] = 0x04;

                try
                {
                    // Returns quietly when no terminal has connected; write failures below are
                    // ignored rather than reported.
                    if (_clientStream == null)
                        return;

                    // The single byte 04 is written twice, and the sequence counter still advances
                    // once.
                    _clientStream.Write(sendBytes, 0, sendBytes.Length);
                    _clientStream.Write(sendBytes, 0, sendBytes.Length);
                    _counter++;
                }
                catch (Exception)
                {
                }

            }
            catch (Exception ee)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
            }
        }

        /// <summary>
        /// Day closure triggers reconciliation of all batches of the terminal
        /// </summary>
        public static void EndOfDay()
        {
            // Same frame layout as Payment, with a body of only the template and sequence number.
            // The reply is handled by the first block of ProcessData, which raises
            // EndOfDayCompleted.
            string first = "0200";
            string second = "544553543030303032363036FF8A7507DF820803#sira";
            second = second.Replace("#sira", _counter.ToString().PadLeft(6, '0'));
            decimal val = second.Length / 2m;
            string val2 = Translate.DecimalToHex(val);
            string crc = Crc.Hesapla(second);
            first += val2 + second + crc + "03";

            Byte[] sendBytes = Translate.HexToByte(first);

            try
            {
                // Not wrapped in an outer try like Payment, but the write failure is still caught
                // and reported.
                _clientStream.Write(sendBytes, 0, sendBytes.Length);
                _counter++;
            }
            catch (Exception ee)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
            }
        }

        /// <summary>
        /// Command Acknowledge
        /// </summary>
        private static void SendAck()
        {
            // Called from ProcessData on the reading thread, so the pause also delays reading the
            // next message by at least 300 ms.
            Thread.Sleep(300);
            string first = "06";

            Byte[] sendBytes = Translate.HexToByte(first);

            try
            {
                _clientStream.Write(sendBytes, 0, sendBytes.Length);
            }
            catch (Exception ee)
            {
                ExceptionHandler?.Invoke(null, new ExceptionModel() { Exception = ee.Message });
            }
        }


    }

    /// <summary>
    /// Collected by ProcessData from tagged fields of terminal replies. Card, TerminalId,
    /// AuthorizationCode, ReferanceNo and MerchantId hold ASCII-decoded text; BatchNo, StanNo,
    /// AcquirerId, Date and Time hold raw hex. PayResult and IsSuccess are set when a result code
    /// arrives.
    /// </summary>
    public class HuginPaymentResult
    {
        public int PayResult { get; set; }
        public bool IsSuccess { get; set; } = false;
        public string Card { get; set; }
        public string TerminalId { get; set; }
        public string BatchNo { get; set; }
        public string StanNo { get; set; }
        public string AuthorizationCode { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string ReferanceNo { get; set; }
        public string MerchantId { get; set; }
        public string AcquirerId { get; set; }
        public string PaymentType { get; set; }
    }
}

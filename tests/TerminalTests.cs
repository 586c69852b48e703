/*
 * These tests run the Hugin, Pavo, PaparaQR and Raspberry handlers end to end against local peers
 * on loopback ports: 12346 for Hugin, 14567 for Pavo, 18443 for PaparaQR and 13000 for the light
 * board. For Hugin, the handler is the listening side, and the test's HuginTerminal dials in to
 * it. Hugin state lives in static members of HuginHandler, so each Hugin test that connects calls
 * Init and ends with Disconnect. Events are awaited through ManualResetEventSlim, and flags are
 * polled with SpinWait.SpinUntil, always with timeouts, so a broken handler fails the test instead
 * of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Manager.HuginHandlers;
using Manager.PaparaQRHandlers;
using Manager.PavoHandlers;
using Manager.RaspberryHandlers;
using StandIns;
using Xunit;

namespace SelfUI.Tests
{
    public class TerminalTests
    {
        /// <summary>
        /// ConnectAsync is started before the terminal dials so the listener is ready to accept it.
        /// Its task must finish within 5 seconds. The test then polls IsConnected, since the flag
        /// may be set after the task completes.
        /// </summary>
        private static HuginTerminal ConnectHugin()
        {
            HuginHandler.Init();
            var connect = HuginHandler.ConnectAsync(CancellationToken.None);
            var terminal = new HuginTerminal().Connect("127.0.0.1", 12346);
            Assert.True(connect.Wait(5000));
            SpinWait.SpinUntil(() => HuginHandler.IsConnected, 5000);
            return terminal;
        }

        /// <summary>Pays and waits for the result and for the kiosk's closing frame (FF8A7E).</summary>
        private static HuginPaymentResult Pay(HuginTerminal terminal, double price)
        {
            // The frame count is taken before paying, so the closing-frame check below only
            // matches frames that arrive after this payment.
            int frames = terminal.Received.Count;
            using (var done = new ManualResetEventSlim())
            {
                HuginPaymentResult result = null;
                EventHandler<HuginPaymentResult> onPayment = (s, r) => { result = r; done.Set(); };
                // The handler subscribes before Payment is called, so a fast result cannot be
                // missed. The finally block unsubscribes, so later Pay calls do not set an
                // already-disposed event.
                HuginHandler.PaymentHandler += onPayment;
                try
                {
                    HuginHandler.Payment(price);
                    Assert.True(done.Wait(10000), "no payment result");
                    // Getting a payment result is not enough. The newest frame from the handler
                    // must also be the closing frame.
                    Assert.True(SpinWait.SpinUntil(() => terminal.Received.Count > frames && terminal.Received[terminal.Received.Count - 1] == "FF8A7E", 5000));
                }
                finally { HuginHandler.PaymentHandler -= onPayment; }
                return result;
            }
        }

        [Fact]
        public void Hugin_PaymentEndOfDayCancelAndDisconnect()
        {
            using (var terminal = ConnectHugin())
            {
                terminal.TerminalId = "PS0000000001";
                var paid = Pay(terminal, 12.50);
                // A price of 12.50 reaches the terminal as a 12-digit amount in minor units,
                // 000000001250.
                Assert.Equal(new[] { "000000001250" }, terminal.Amounts);
                Assert.Equal(0, terminal.ChecksumErrors);
                Assert.True(paid.IsSuccess);
                Assert.Equal(0, paid.PayResult);
                Assert.Equal("A7C21F", paid.AuthorizationCode);
                Assert.Equal("540061******1234", paid.Card);
                Assert.Equal("PS0000000001", paid.TerminalId);
                Assert.Equal("000001234567890", paid.MerchantId);
                Assert.Equal("535200000123", paid.ReferanceNo);
                Assert.Equal(("000004", "000123", "0062"), (paid.BatchNo, paid.StanNo, paid.AcquirerId));
                Assert.Equal("Temassız EMV İşlem", paid.PaymentType);
                Assert.Equal(6, paid.Date.Length);

                // Setting ResultCode to 50 makes the terminal report result 50. The handler then
                // surfaces this as a failed payment with PayResult 50.
                terminal.ResultCode = 50;
                var declined = Pay(terminal, 20);
                Assert.False(declined.IsSuccess);
                Assert.Equal(50, declined.PayResult);

                using (var eod = new ManualResetEventSlim())
                {
                    EventHandler onEod = (s, e) => eod.Set();
                    HuginHandler.EndOfDayCompleted += onEod;
                    HuginHandler.EndOfDay();
                    Assert.True(eod.Wait(5000));
                    HuginHandler.EndOfDayCompleted -= onEod;
                }
                Assert.Equal(1, terminal.EndOfDays);
                Assert.Equal(0, terminal.ChecksumErrors);

                HuginHandler.Cancel();
                // The terminal's cancel counter has to reach 2 once this Cancel call lands.
                Assert.True(SpinWait.SpinUntil(() => terminal.Cancels == 2, 5000));

                bool disconnected = false;
                EventHandler onDisconnected = (s, e) => disconnected = true;
                HuginHandler.Disconnected += onDisconnected;
                // Disconnect raises Disconnected before it returns, because the flag is checked
                // right afterwards with no wait.
                HuginHandler.Disconnect();
                HuginHandler.Disconnected -= onDisconnected;
                Assert.True(disconnected);
                Assert.False(HuginHandler.IsConnected);
            }
        }

        [Fact]
        public void Hugin_ResponseCodeDeclinesAtOnce()
        {
            using (var terminal = ConnectHugin())
            {
                // A response code of 05 alone is enough to make the payment fail.
                terminal.ResponseCode = "05";
                Assert.False(Pay(terminal, 5).IsSuccess);
                HuginHandler.Disconnect();
            }
        }

        [Fact]
        public void Hugin_OnlyTheTerminalIsServedAndItsCloseDisconnects()
        {
            HuginHandler.Init();
            var connect = HuginHandler.ConnectAsync(CancellationToken.None);
            using (var other = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
            {
                other.Connect("127.0.0.1", 12346);
                other.ReceiveTimeout = 5000;
                Assert.Equal(0, other.GetStream().Read(new byte[1], 0, 1));
            }
            Assert.False(HuginHandler.IsConnected);

            var terminal = new HuginTerminal().Connect("127.0.0.1", 12346);
            Assert.True(connect.Wait(5000));
            Assert.True(SpinWait.SpinUntil(() => HuginHandler.IsConnected, 5000));
            // Closing the terminal's socket from its side must clear IsConnected without any call
            // to Disconnect.
            terminal.Dispose();
            Assert.True(SpinWait.SpinUntil(() => !HuginHandler.IsConnected, 5000));
            HuginHandler.Disconnect();
        }

        [Fact]
        public void Hugin_TranslateReadsSpacedHexAndMultiByteNumbers()
        {
            Assert.Equal(new byte[] { 2, 0, 3 }, Translate.HexToByte(Translate.ByteToHex(new byte[] { 2, 0, 3 })));
            // The hex string 0100 is read as two bytes with the high byte first: 1 × 256 + 0 =
            // 256.
            Assert.Equal(256m, Translate.HexToDecimal("0100"));
        }

        [Fact]
        public async Task Pavo_DeviceInfoPairingPaymentCancelAndEndOfDay()
        {
            using (var pavo = new PavoTerminal(14567))
            {
                pavo.Start();
                // Before device info is fetched and the device is paired, StartPaymentAsync
                // returns null.
                Assert.Null(await PavoHandlers.StartPaymentAsync(100));

                var info = await PavoHandlers.GetDeviceInfoAsync();
                Assert.Equal("PAV0000001", info.Data.serialNumber);
                var paired = await PavoHandlers.PairDeviceAsync();
                Assert.False(paired.HasError);

                // The device's sequence counter is recorded here. A successful payment advances it
                // by exactly one, and the transaction handle carries the new value.
                int before = pavo.Sequence;
                var paid = await PavoHandlers.StartPaymentAsync(150);
                Assert.False(paid.HasError, paid.Message);
                Assert.True(paid.Data.isSuccessful);
                Assert.Equal("5400********1234", paid.Data.cardNo);
                Assert.Equal(150, pavo.LastAmount);
                Assert.Equal(before + 1, pavo.Sequence);
                Assert.Equal(pavo.Sequence, paid.TransactionHandle.TransactionSequence);

                pavo.Decline = true;
                var declined = await PavoHandlers.StartPaymentAsync(150);
                Assert.False(declined.Data.isSuccessful);

                var cancelled = await PavoHandlers.CancelPaymentAsync();
                Assert.Equal("true", cancelled.Data.abort);
                var eod = await PavoHandlers.EndOfDayAsync();
                Assert.False(eod.HasError, eod.Message);
                // The successful payment, the decline, the cancel and the end of day together move
                // the sequence four steps past the recorded value.
                Assert.Equal(before + 4, pavo.Sequence);
            }
        }

        [Fact]
        public async Task PaparaQR_SavesTheQRAndSendsTheKeyOfItsType()
        {
            using (var papara = new PaparaQRApi(18443))
            {
                papara.Start();
                // The last argument picks which API key is sent. Type 1 and type 2 reach the API
                // with different keys.
                var result = await PaparaQRHandler.Payment(75m, "REF-42", "Photoroll", 1);
                Assert.True(result.Success, result.Message);
                Assert.Equal("REF-42", papara.LastReferenceId);
                Assert.Equal(75m, papara.LastAmount);
                Assert.Equal("<PAPARA_API_KEY>", papara.LastApiKey);
                // The result's QR value is a path to a saved image file, which must load and be
                // wider than 100 pixels.
                using (var image = Image.FromFile(result.QR)) Assert.True(image.Width > 100);

                await PaparaQRHandler.Payment(75m, "REF-43", "Photoroll", 2);
                Assert.Equal("<PAPARA_API_KEY_TYPE_2>", papara.LastApiKey);

                // With FailWith set, the API answers 503. The handler's message includes the
                // status name.
                papara.FailWith = HttpStatusCode.ServiceUnavailable;
                var failed = await PaparaQRHandler.Payment(75m, "REF-44", "Photoroll", 1);
                Assert.False(failed.Success);
                Assert.Equal("PaparaQR oluşturulamadı. Status Code: ServiceUnavailable", failed.Message);
            }
        }

        [Fact]
        public void Raspberry_SendSetsEveryPinAndTimesOutOnAHungBoard()
        {
            using (var board = new LightBoard(13000))
            {
                board.Start();
                // Each tuple pairs a pin number with the value that pin should be set to on the
                // board.
                var pins = new List<Tuple<int, int>> { Tuple.Create(5, 255), Tuple.Create(6, 0), Tuple.Create(13, 128) };
                Assert.True(RaspberryHandler.Send(pins).Success);
                Assert.Equal(255, board.Pins[5]);
                Assert.Equal(0, board.Pins[6]);
                Assert.Equal(128, board.Pins[13]);

                // With Answer off, the board stops replying. Send has to give up after about 3
                // seconds, so the elapsed time must fall between 2.5 and 6 seconds.
                board.Answer = false;
                var started = DateTime.Now;
                var hung = RaspberryHandler.Send(pins);
                Assert.False(hung.Success);
                Assert.Equal("Raspberry Pi ile bağlantı 3 saniye içerisinde sağlanamadı.", hung.Message);
                Assert.InRange((DateTime.Now - started).TotalSeconds, 2.5, 6);
            }
        }
    }
}

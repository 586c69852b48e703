/*
 * Runs the kiosk's startup sequence when this window loads, then opens MainPage and closes itself.
 * It works off the UI thread and first refreshes the device data saved from the database when an
 * internet connection is found. It then loads the device into MainViewModel.Instance and uses it
 * to set up templates, cash validator, POS terminal, light, printer and camera session, in that
 * order. Most steps have their own try/catch, so a failure is logged and the next step still runs.
 * Hugin and Pavo POS work is started on further tasks that are not awaited, so MainPage can open
 * before they finish. Work that touches the view model from the worker thread goes through
 * Dispatcher.Invoke.
 */
using Manager.ArduinoHandlers;
using Manager.DnpHandlers;
using Manager.HuginHandlers;
using Manager.KodakHandlers;
using Manager.ValidatorHandlers;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Models;
using SelfUI.ViewModel;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Manager.PavoHandlers;

namespace SelfUI.View
{
    public partial class InitializePopup : Window
    {

        public InitializePopup()
        {
            InitializeComponent();
        }

        [LogAspect]
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Run(() =>
            {
                try
                {
                    try
                    {
                        // The JSON save happens only when a connection is detected. GetDevice runs
                        // in both cases, and its result is the Device that every later step reads.
                        if (DatabaseHandler.CheckInternet())
                        {
                            LogHandler.Log("Internet connection detected. Saving tables data as JSON.");
                            var deviceId = DatabaseHandler.GetDeviceId();
                            DatabaseHandler.SaveTablesDataAsJson(deviceId);
                            LogHandler.Log("Device data updated from database.");
                        }
                        MainViewModel.Instance.Device = DatabaseHandler.GetDevice();
                        LogHandler.Log("Device data loaded");
                    }
                    catch (Exception ex)
                    {
                        // If this catch runs, Device keeps whatever value it had before. If that
                        // value is null, the first later access to Device throws into the outer
                        // catch and skips the remaining setup.
                        LogHandler.Log("An error occurred while checking internet or saving data: " + ex.Message);
                    }

                    LogHandler.Log("Template initialization started.");
                    // This call has no try of its own, so a throw here skips validator, POS,
                    // light, printer and camera setup.
                    TemplateHandler.InitializeDevice(MainViewModel.Instance.Device);
                    LogHandler.Log("Template initialization completed.");

                    LogHandler.Log("Validator initialization started.");
                    // True when at least one menu offers a CASH payment. For example, menus that
                    // offer only POS payments, or an empty Menus list, give false, and the
                    // validator is never touched.
                    bool hasCash = MainViewModel.Instance.Device.Menus.Any(m => m.Payments.Any(p => p.Type == PAYMENT_TYPES.CASH));
                    if (hasCash)
                    {
                        try
                        {
                            ValidatorHandler.Init();
                            // Stacked is subscribed after Init and before Search. It uses the
                            // Validator instance that exists once Init has returned, so events
                            // raised after a successful Search reach OnStacked.
                            ValidatorHandler.Validator.Stacked += MainViewModel.Instance.OnStacked;

                            var validatorResult = ValidatorHandler.Search();
                            if (!validatorResult.Success)
                                LogHandler.Log("Validator Error: " + validatorResult.Message, true);
                            else LogHandler.Log("Validator initialization completed successfully.");
                        }
                        catch (Exception ex)
                        {
                            LogHandler.Log("Validator initialization failed: " + ex.Message, true);
                        }
                    }

                    LogHandler.Log("POS initialization started.");
                    bool hasPos = MainViewModel.Instance.Device.Menus.Any(m => m.Payments.Any(p => p.Type == PAYMENT_TYPES.POS));
                    if (hasPos)
                    {
                        // These are two separate checks on the same PosType value, so at most one
                        // of the Hugin or Pavo blocks runs. Any other POS type sets nothing up and
                        // logs nothing.
                        if (MainViewModel.Instance.Device.PosType == POS_TYPES.HUGIN)
                        {
                            try
                            {
                                HuginHandler.Init();
                                // All four handlers are attached before the connection attempt
                                // starts, so events raised while connecting already reach the view
                                // model.
                                HuginHandler.Connected += MainViewModel.Instance.Connected;
                                HuginHandler.PaymentHandler += MainViewModel.Instance.PaymentHandler;
                                HuginHandler.ExceptionHandler += MainViewModel.Instance.ExceptionHandler;
                                HuginHandler.EndOfDayCompleted += MainViewModel.Instance.EndOfDayCompleted;
                                var cts = new System.Threading.CancellationTokenSource();
                                // Not awaited: the surrounding catch sees only errors from Init
                                // and the subscriptions. A failure inside ConnectAsync shows up
                                // only as task.Exception in this continuation, and the log takes
                                // the first inner exception of the AggregateException.
                                Task.Run(() => HuginHandler.ConnectAsync(cts.Token))
                                    .ContinueWith(task =>
                                    {
                                        if (task.Exception != null)
                                            LogHandler.Log("Hugin POS bağlantı hatası: " + task.Exception.InnerException?.Message, true);
                                        else LogHandler.Log("Hugin POS initialization completed successfully.");
                                    });
                            }
                            catch (Exception ex)
                            {
                                LogHandler.Log("Hugin POS initialization failed: " + ex.Message, true);
                            }
                        }

                        if (MainViewModel.Instance.Device.PosType == POS_TYPES.PAVO)
                        {
                            try
                            {
                                LogHandler.Log("Pavo POS başlatılıyor...");

                                // Not awaited. The Pavo steps run in a fixed order: device info,
                                // then pairing, then end of day. A null result from device info or
                                // pairing stops the chain early, while a failed end of day is only
                                // logged.
                                Task.Run(async () =>
                                {
                                    try
                                    {
                                        // Cihaz bilgisi al ve bağlantı testi yap
                                        var deviceInfoResult = await PavoHandlers.GetDeviceInfoAsync();
                                        // The chain goes on only when there is a result and it
                                        // carries a TransactionHandle. A result with a null handle
                                        // counts as a failed connection.
                                        if (deviceInfoResult == null || deviceInfoResult.TransactionHandle == null)
                                        {
                                            LogHandler.Log("Pavo POS cihaz bilgisi alınamadı, bağlantı başarısız.", true);
                                            return;
                                        }

                                        LogHandler.Log("Pavo POS cihaz bilgisi alındı.");

                                        // Cihaz eşleştirme
                                        var pairResult = await PavoHandlers.PairDeviceAsync();
                                        if (pairResult == null)
                                        {
                                            LogHandler.Log("Pavo POS eşleştirme başarısız.", true);
                                            return;
                                        }

                                        LogHandler.Log("Pavo POS eşleştirme başarılı.");

                                        // Gün sonu işlemi
                                        var eodResult = await PavoHandlers.EndOfDayAsync();
                                        if (eodResult == null)
                                        {
                                            LogHandler.Log("Pavo POS gün sonu işlemi başarısız.", true);
                                        }
                                        else
                                        {
                                            LogHandler.Log("Pavo POS gün sonu işlemi başarıyla tamamlandı.");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // This catch handles errors from the three calls, so the
                                        // continuation below sees a fault only if something
                                        // escapes this block.
                                        LogHandler.Log("Pavo POS işlem hatası: " + ex.Message, true);
                                    }
                                })
                                    .ContinueWith(task =>
                                    {
                                        if (task.Exception != null)
                                        {
                                            // Falls back to the AggregateException itself when it
                                            // has no inner exception, so the message below is
                                            // never read from null.
                                            Exception taskError = task.Exception.InnerException ?? task.Exception;
                                            LogHandler.Log("Pavo POS task hatası: " + taskError.Message, true);
                                        }
                                    });
                            }
                            catch (Exception ex)
                            {
                                LogHandler.Log("Pavo POS başlatma hatası: " + ex.Message, true);
                            }
                        }
                    }

                    LogHandler.Log("Light initialization started.");
                    // Reading Light stays outside the inner try. A null light only fails at
                    // light.Type, where that catch logs it.
                    LightModel light = MainViewModel.Instance.Device.Light;

                    try
                    {
                        if (light.Type == LIGHT_TYPES.ARDUINO)
                        {
                            // Arduino path: find the port, load the hex, block this worker thread
                            // for 3 seconds, then flash through the Dispatcher. A failed search or
                            // hex load logs its message and skips the flash.
                            ArduinoResult arduinoResult = ArduinoHandler.Search();
                            if (arduinoResult.Success)
                            {
                                ArduinoResult hexResult = ArduinoHandler.LoadHex();
                                if (hexResult.Success)
                                {
                                    Task.Delay(3000).Wait();
                                    Dispatcher.Invoke(() => MainViewModel.Instance.FlashLight());
                                    LogHandler.Log("Arduino light initialized successfully.");
                                }
                                else
                                    LogHandler.Log("Arduino Hex Error: " + hexResult.Message, true);
                            }
                            else
                                LogHandler.Log("Arduino Port Error: " + arduinoResult.Message, true);
                        }

                        // The Raspberry Pi path has no search or load step and goes straight to
                        // the flash. A light type other than ARDUINO or RASPI does nothing and
                        // logs nothing.
                        if (light.Type == LIGHT_TYPES.RASPI)
                        {
                            Dispatcher.Invoke(() => MainViewModel.Instance.FlashLight());
                            LogHandler.Log("Raspberry Pi light initialized successfully.");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.Log("Light initialization failed: " + ex.Message, true);
                    }

                    LogHandler.Log("Printer initialization started.");
                    PrinterModel printer = MainViewModel.Instance.Device.Printer;

                    try
                    {
                        // Only KODAK and DNP are handled. Any other printer type leaves
                        // RemainPaper unchanged and logs nothing.
                        switch (printer.Type)
                        {
                            case PRINTER_TYPES.KODAK:
                                bool kodakSuccess = false;
                                int kodakCount = 0;
                                string kodakErrorMsg = "";
                                // At most three attempts, with a 5-second sleep after the first
                                // and second failures only. For example, fail, fail, success takes
                                // about 10 seconds plus check time, and the count comes from the
                                // third result. If all three fail, kodakErrorMsg holds the last
                                // attempt's message.
                                for (int i = 0; i < 3; i++)
                                {
                                    var kodakResult = KodakHandler.Check();
                                    if (kodakResult.Success)
                                    {
                                        kodakSuccess = true;
                                        kodakCount = kodakResult.Count;
                                        break;
                                    }
                                    kodakErrorMsg = kodakResult.Message;
                                    if (i < 2) Thread.Sleep(5000);
                                }
                                if (kodakSuccess)
                                {
                                    // The paper count goes to the view model and the database only
                                    // after a successful check, and both run on the UI thread.
                                    Dispatcher.Invoke(() =>
                                    {
                                        MainViewModel.Instance.Device.RemainPaper = kodakCount;
                                        DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, kodakCount);
                                    });
                                    LogHandler.Log("Kodak printer initialized successfully.");
                                }
                                else
                                {
                                    LogHandler.Log("Kodak Error: " + kodakErrorMsg, true);
                                }
                                break;

                            case PRINTER_TYPES.DNP:
                                bool dnpSuccess = false;
                                int dnpCount = 0;
                                string dnpErrorMsg = "";
                                // Same retry scheme as Kodak: three attempts, 5-second sleeps
                                // between them, and dnpErrorMsg keeps the last failure's message.
                                for (int i = 0; i < 3; i++)
                                {
                                    var dnpResult = DnpHandler.Check();
                                    if (dnpResult.Success)
                                    {
                                        dnpSuccess = true;
                                        dnpCount = dnpResult.Count;
                                        break;
                                    }
                                    dnpErrorMsg = dnpResult.Message;
                                    if (i < 2) Thread.Sleep(5000);
                                }
                                if (dnpSuccess)
                                {
                                    // Like the Kodak branch, this sets RemainPaper and calls
                                    // UpdatePaper with the count only after a successful check,
                                    // through the Dispatcher.
                                    Dispatcher.Invoke(() =>
                                    {
                                        MainViewModel.Instance.Device.RemainPaper = dnpCount;
                                        DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, dnpCount);
                                    });
                                    LogHandler.Log("DNP printer initialized successfully.");
                                }
                                else
                                {
                                    LogHandler.Log("DNP Error: " + dnpErrorMsg, true);
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.Log("Printer initialization failed: " + ex.Message, true);
                    }

                    LogHandler.Log("Camera session initialization started.");
                    try
                    {
                        // When OpenSession returns false, nothing is logged, and neither Settings
                        // nor CloseSession is called.
                        bool cameraResult = MainViewModel.Instance.OpenSession();
                        if (cameraResult)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                // Settings runs while the session is open, and CloseSession
                                // follows it in the same Dispatcher call, so the session is closed
                                // again before the main page opens.
                                MainViewModel.Instance.Settings();
                                MainViewModel.Instance.CloseSession();
                            });
                            LogHandler.Log("Camera session initialized successfully.");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHandler.Log("Camera session initialization failed: " + ex.Message, true);
                    }
                }
                catch (Exception ex)
                {
                    // Catches anything not handled by a step's own catch. The steps after the
                    // failing one are skipped, and the method still goes on to open MainPage.
                    LogHandler.Log("Unexpected error during initialization: " + ex.Message, true);
                }
            });

            // Reached on the UI thread once the worker task ends, whatever the outcome, because
            // every exception inside it is caught. The POS tasks started above may still be
            // running at this point.
            MainPage mainPage = new MainPage();
            mainPage.Show();
            Close();
        }
    }
}

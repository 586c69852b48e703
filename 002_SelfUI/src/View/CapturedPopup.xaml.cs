/*
 * Shows the captured photo with a 120-second countdown; closing the popup by any path stops the
 * countdown, plays a click and resets the live-view text. The print button prepares two JPEGs
 * through the shared MainViewModel.Instance: the unpadded original and a margin-padded 300 DPI
 * copy, rotated for Kodak. It then reads the printer's paper count with retries, stores it, closes
 * the session and prints. Afterwards it shows either PrinterPopup and moves to the next camera
 * page, or an ErrorPopup. The DNP and Kodak branches run the same steps through different
 * handlers, and the finally block closes this popup on every path.
 */
using System;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Manager.DnpHandlers;
using Manager.KodakHandlers;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Utilities;
using SelfUI.ViewModel;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CapturedPopup.xaml
    /// </summary>
    public partial class CapturedPopup : Window
    {
        /// <summary>
        /// Seconds left on the countdown, decremented once per tick and mirrored into the
        /// RemainTimer control.
        /// </summary>
        public int RemainTime = 0;
        private DispatcherTimer Timer { get; set; }
        public CapturedPopup()
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;

            // 120 one-second ticks give a two-minute limit.
            RemainTime = 120;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(1);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
            Player.Play(SOUND_TYPE.CLICK);
            MainViewModel.Instance.LiveViewInfoText = LanguageViewModel.Instance.Translate("TakePhoto");
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Example: after 119 ticks RemainTime is 1 and is shown. The 120th tick reaches 0 and
            // closes the window without updating the control.
            RemainTime--;
            if (RemainTime <= 0)
                Close();
            else
                RemainTimer.Value = RemainTime;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The countdown stops while printing and its popups run; the popup closes at the end.
            Timer.Stop();
            try
            {
                Player.Play(SOUND_TYPE.PRINT);
                // PASSPHOTO skips GeneratePrint and uses whatever OrginalPrintImage already holds.
                // A null image returns early, and the finally block still closes the popup without
                // printing.
                if (MainViewModel.Instance.Menu.Type != MENU_TYPES.PASSPHOTO)
                    MainViewModel.Instance.GeneratePrint();

                if (MainViewModel.Instance.OrginalPrintImage == null)
                    return;

                // The codec is found by matching the JPEG format GUID. Both saves below use it
                // with quality 100, the top of the 0–100 scale.
                var jpegCodec = System.Drawing.Imaging.ImageCodecInfo.GetImageDecoders().FirstOrDefault(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
                var encoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                encoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                // The unpadded image is written first. The padded copy built below is the file
                // actually passed to the printer handlers.
                MainViewModel.Instance.OrginalPrintImage.Save(MainViewModel.Instance.OrginalPrintImagePath, jpegCodec, encoderParameters);
                var marginX = MainViewModel.Instance.Device.Printer.MarginX;
                var marginY = MainViewModel.Instance.Device.Printer.MarginY;
                // The canvas grows by one margin on each axis. Example: a 1200x1800 image with
                // MarginX 20 and MarginY 30 gives a 1220x1830 canvas, cleared to white.
                using (var printImage = new System.Drawing.Bitmap(MainViewModel.Instance.OrginalPrintImage.Width + marginX, MainViewModel.Instance.OrginalPrintImage.Height + marginY))
                {
                    printImage.SetResolution(300, 300);
                    using (var g = System.Drawing.Graphics.FromImage(printImage))
                    {
                        g.Clear(System.Drawing.Color.White);
                        switch (MainViewModel.Instance.Device.Printer.Type)
                        {
                            case PRINTER_TYPES.DNP:
                                {
                                    // For DNP the image is offset by both margins, so the white
                                    // strips lie on the left and top.
                                    g.DrawImage(MainViewModel.Instance.OrginalPrintImage, new System.Drawing.Rectangle(marginX, marginY, MainViewModel.Instance.OrginalPrintImage.Width, MainViewModel.Instance.OrginalPrintImage.Height));
                                }
                                break;
                            case PRINTER_TYPES.KODAK:
                                {
                                    // For Kodak only the horizontal offset applies, so the MarginY
                                    // rows stay white below the image.
                                    g.DrawImage(MainViewModel.Instance.OrginalPrintImage, new System.Drawing.Rectangle(marginX, 0, MainViewModel.Instance.OrginalPrintImage.Width, MainViewModel.Instance.OrginalPrintImage.Height));
                                }
                                break;
                        }
                    }
                    // The rotation runs after drawing, so the margins turn with the picture. Width
                    // and height swap, turning 1220x1830 into 1830x1220.
                    if (MainViewModel.Instance.Device.Printer.Type == PRINTER_TYPES.KODAK)
                        printImage.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                    printImage.Save(MainViewModel.Instance.ShiftedPrintImagePath, jpegCodec, encoderParameters);
                }

                // isSingle stays false for every listed menu and for any unlisted menu type. Only
                // PHOTOROLL and RETROFILM set it true before it is passed to Print.
                var isSingle = false;
                switch (MainViewModel.Instance.Menu.Type)
                {
                    case MENU_TYPES.POLACARD:
                    case MENU_TYPES.FILMARK:
                    case MENU_TYPES.PASSPHOTO:
                    case MENU_TYPES.CARIBOU_STYLE:
                    case MENU_TYPES.BURGER_KING:
                    case MENU_TYPES.LEGO:
                    case MENU_TYPES.FOURCUT:
                    case MENU_TYPES.FILMARK_SINGLE:
                        isSingle = false;
                        break;
                    case MENU_TYPES.PHOTOROLL:
                    case MENU_TYPES.RETROFILM:
                        isSingle = true;
                        break;
                }

                switch (MainViewModel.Instance.Device.Printer.Type)
                {
                    case PRINTER_TYPES.DNP:
                        {
                            var check = DnpHandler.Check();
                            if (check.Success)
                            {
                                var current = check.Count;
                                int retry = 0;
                                // A successful check that reports zero paper is retried up to
                                // three times, and a failed recheck ends the loop. Example: counts
                                // 0, 0, 5 stop after the second recheck with current 5.
                                while (current == 0 && retry < 3)
                                {
                                    retry++;
                                    var recheck = DnpHandler.Check();
                                    if (recheck.Success)
                                        current = recheck.Count;
                                    else
                                        break;
                                }
                                // If the count is still zero, the stored RemainPaper is left
                                // unchanged, yet printing still goes ahead.
                                if (current > 0)
                                {
                                    MainViewModel.Instance.Device.RemainPaper = current;
                                    DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, current);
                                }

                                // The session is closed before Print is called, so it is closed
                                // even when the print then fails.
                                MainViewModel.Instance.CloseSession();
                                var total = MainViewModel.Instance.PrintCount;

                                // Either campaign flag adds one copy; for example, PrintCount 2
                                // becomes 3.
                                if (MainViewModel.Instance.IsZennozaCampainActive || MainViewModel.Instance.IsCaribouCampainActive)
                                    total++;

                                var result = DnpHandler.Print(MainViewModel.Instance.ShiftedPrintImagePath, total, isSingle);
                                if (result.Success)
                                {
                                    // The campaign flags are cleared only after a successful
                                    // print, so a failed print keeps the extra copy for the next
                                    // attempt.
                                    MainViewModel.Instance.IsZennozaCampainActive = false;
                                    MainViewModel.Instance.IsCaribouCampainActive = false;
                                    // The blur and the disabled remaining-time stay in place while
                                    // PrinterPopup is modal, and this branch does not restore
                                    // them.
                                    MainViewModel.Instance.BlurRadius = 10;
                                    MainViewModel.Instance.IsRemainTimeEnable = false;
                                    MainViewModel.Instance.UploadImageAsync();
                                    PrinterPopup printerPopup = new PrinterPopup();
                                    printerPopup.ShowDialog();
                                    MainViewModel.Instance.NextCameraPage();
                                }
                                else
                                {
                                    // A failed print is reported like a failed check.
                                    MainViewModel.Instance.BlurRadius = 10;
                                    MainViewModel.Instance.IsRemainTimeEnable = false;
                                    LogHandler.Log("Dnp Printer Hata: " + result.Message, true);
                                    ErrorPopup errorPopup = new ErrorPopup(result.Message, 60);
                                    errorPopup.ShowDialog();
                                    // Blur and remaining-time are restored once the error popup is
                                    // dismissed, but the finally block still closes this popup.
                                    MainViewModel.Instance.BlurRadius = 0;
                                    MainViewModel.Instance.IsRemainTimeEnable = true;
                                }
                            }
                            else
                            {
                                MainViewModel.Instance.BlurRadius = 10;
                                MainViewModel.Instance.IsRemainTimeEnable = false;
                                LogHandler.Log("Dnp Printer Hata: " + check.Message, true);
                                ErrorPopup errorPopup = new ErrorPopup(check.Message, 60);
                                errorPopup.ShowDialog();
                                MainViewModel.Instance.BlurRadius = 0;
                                MainViewModel.Instance.IsRemainTimeEnable = true;
                            }
                        }
                        break;
                    case PRINTER_TYPES.KODAK:
                        {
                            // This branch repeats the DNP flow step for step with KodakHandler and
                            // a Kodak log prefix. Editing one branch leaves the other unchanged.
                            var check = KodakHandler.Check();
                            if (check.Success)
                            {
                                var current = check.Count;
                                int retry = 0;
                                while (current == 0 && retry < 3)
                                {
                                    retry++;
                                    var recheck = KodakHandler.Check();
                                    if (recheck.Success)
                                        current = recheck.Count;
                                    else
                                        break;
                                }
                                if (current > 0)
                                {
                                    MainViewModel.Instance.Device.RemainPaper = current;
                                    DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, current);
                                }

                                MainViewModel.Instance.CloseSession();
                                var total = MainViewModel.Instance.PrintCount;

                                if (MainViewModel.Instance.IsZennozaCampainActive || MainViewModel.Instance.IsCaribouCampainActive)
                                    total++;

                                var result = KodakHandler.Print(MainViewModel.Instance.ShiftedPrintImagePath, total, isSingle);
                                if (result.Success)
                                {
                                    MainViewModel.Instance.IsZennozaCampainActive = false;
                                    MainViewModel.Instance.IsCaribouCampainActive = false;
                                    MainViewModel.Instance.BlurRadius = 10;
                                    MainViewModel.Instance.IsRemainTimeEnable = false;
                                    MainViewModel.Instance.UploadImageAsync();
                                    PrinterPopup printerPopup = new PrinterPopup();
                                    printerPopup.ShowDialog();
                                    MainViewModel.Instance.NextCameraPage();
                                }
                                else
                                {
                                    MainViewModel.Instance.BlurRadius = 10;
                                    MainViewModel.Instance.IsRemainTimeEnable = false;
                                    LogHandler.Log("Kodak Printer Hata: " + result.Message, true);
                                    ErrorPopup errorPopup = new ErrorPopup(result.Message, 60);
                                    errorPopup.ShowDialog();
                                    MainViewModel.Instance.BlurRadius = 0;
                                    MainViewModel.Instance.IsRemainTimeEnable = true;
                                }
                            }
                            else
                            {
                                MainViewModel.Instance.BlurRadius = 10;
                                MainViewModel.Instance.IsRemainTimeEnable = false;
                                LogHandler.Log("Kodak Printer Hata: " + check.Message, true);
                                ErrorPopup errorPopup = new ErrorPopup(check.Message, 60);
                                errorPopup.ShowDialog();
                                MainViewModel.Instance.BlurRadius = 0;
                                MainViewModel.Instance.IsRemainTimeEnable = true;
                            }
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // Exceptions from saving or printer calls are logged and swallowed, without the
                // blur reset done on the error paths.
                LogHandler.Log("An error occurred during the print process: " + ex.Message, false);
            }
            finally
            {
                // This runs after every path, including the early return and exceptions, and
                // Window_Unloaded then stops the countdown.
                Close();
            }
        }
    }
}

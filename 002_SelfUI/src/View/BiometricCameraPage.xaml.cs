/*
 * Runs the print step of a camera page bound to the shared MainViewModel. On load it shows a rules
 * popup while the background is blurred and the countdown is paused. On a button press it renders
 * the print image, checks the printer, prints and moves on. The print path saves the original
 * image as a full-quality JPEG and then makes a shifted copy with the printer's margins, rotated
 * for Kodak. It then asks the DNP or Kodak handler for the paper count, records it, closes the
 * session and prints the shifted file. Each popup on the way is bracketed by the same
 * blur-and-pause pattern, which is undone after the popup closes.
 */
using Manager.DnpHandlers;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.ViewModel;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SelfUI.Utilities;

namespace SelfUI.View
{
    public partial class BiometricCameraPage : Page
    {
        public BiometricCameraPage()
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;
        }


        /// <summary>
        /// Marking boundary feedback as handled keeps the whole window from shifting when a touch
        /// pan reaches the end of a scrollable area.
        /// </summary>
        protected override void OnManipulationBoundaryFeedback(System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Geri sayımlı Yazı ve Bulanık
            MainViewModel.Instance.IsRemainTimeEnable = false;
            MainViewModel.Instance.BlurRadius = 10;
            // ShowDialog blocks until the rules popup closes, either after its ten-second timer or
            // on a tap, so the blur and the countdown pause last exactly that long.
            BiometricRulesPopup biometricRulesPopup = new BiometricRulesPopup();
            biometricRulesPopup.ShowDialog();
            MainViewModel.Instance.IsRemainTimeEnable = true;
            MainViewModel.Instance.BlurRadius = 0;
        }

        /// <summary>
        /// The whole print sequence runs in one try block. Any exception in image building, status
        /// checking or printing ends the click at the catch below, with no page change.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Player.Play(SOUND_TYPE.PRINT);

                // Pass-photo menus do not regenerate the print here and use whatever
                // OrginalPrintImage already holds. For any menu, a null image ends the click
                // silently.
                if (MainViewModel.Instance.Menu.Type != MENU_TYPES.PASSPHOTO)
                    MainViewModel.Instance.GeneratePrint();

                if (MainViewModel.Instance.OrginalPrintImage == null) return;

                // The JPEG codec and a single quality-100 parameter are looked up once and reused
                // for both saved files. First throws if no JPEG codec matches, which lands in the
                // catch.
                ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageDecoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                EncoderParameters encoderParameters = new EncoderParameters(1);
                encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                MainViewModel.Instance.OrginalPrintImage.Save(MainViewModel.Instance.OrginalPrintImagePath, jpegCodec, encoderParameters);

                int marginX = MainViewModel.Instance.Device.Printer.MarginX;
                int marginY = MainViewModel.Instance.Device.Printer.MarginY;

                // The canvas is the image size plus both margins. For example, a 1200x1800 image
                // with MarginX 20 and MarginY 30 gives a 1220x1830 white bitmap.
                using (Bitmap printImage = new Bitmap(MainViewModel.Instance.OrginalPrintImage.Width + marginX, MainViewModel.Instance.OrginalPrintImage.Height + marginY))
                {
                    // Only the stored DPI changes here. The pixel size stays as computed above.
                    printImage.SetResolution(300, 300);

                    using (Graphics g = Graphics.FromImage(printImage))
                    {
                        g.Clear(System.Drawing.Color.White);

                        // DNP offsets the image by both margins and fills the canvas exactly.
                        // Kodak offsets it only horizontally, so its MarginY rows stay white at
                        // the bottom. Any other printer type draws nothing, which leaves a blank
                        // white page.
                        switch (MainViewModel.Instance.Device.Printer.Type)
                        {
                            case PRINTER_TYPES.DNP:
                                g.DrawImage(MainViewModel.Instance.OrginalPrintImage, new Rectangle(marginX, marginY, MainViewModel.Instance.OrginalPrintImage.Width, MainViewModel.Instance.OrginalPrintImage.Height)); break;
                            case PRINTER_TYPES.KODAK:
                                g.DrawImage(MainViewModel.Instance.OrginalPrintImage, new Rectangle(marginX, 0, MainViewModel.Instance.OrginalPrintImage.Width, MainViewModel.Instance.OrginalPrintImage.Height)); break;
                        }
                    }

                    // Rotating after drawing swaps the saved file's dimensions. In the example,
                    // 1220x1830 becomes 1830x1220, turned a quarter turn clockwise.
                    if (MainViewModel.Instance.Device.Printer.Type == PRINTER_TYPES.KODAK) printImage.RotateFlip(RotateFlipType.Rotate90FlipNone);

                    printImage.Save(MainViewModel.Instance.ShiftedPrintImagePath, jpegCodec, encoderParameters);
                }

                // Photo-roll and retro-film menus both pass true to the printer handler. All other
                // menus pass false.
                bool isPhotoRoll = MainViewModel.Instance.Menu.Type == MENU_TYPES.PHOTOROLL || MainViewModel.Instance.Menu.Type == MENU_TYPES.RETROFILM;

                switch (MainViewModel.Instance.Device.Printer.Type)
                {
                    case PRINTER_TYPES.DNP:

                        // Yazıcı Durum Bilgisi
                        DnpResult checkRes = DnpHandler.Check();
                        if (checkRes.Success)
                        {
                            // A paper count of zero is re-queried up to three more times, and a
                            // failed retry stops the loop early while keeping zero. For example,
                            // counts 0, 0, 150 end with remain set to 150 after two retries.
                            int remain = checkRes.Count; int retryCheckPaper = 0;
                            while (remain == 0 && retryCheckPaper < 3)
                            {
                                retryCheckPaper++;

                                DnpResult retryCheckRes = DnpHandler.Check();
                                if (retryCheckRes.Success) remain = retryCheckRes.Count;
                                else break;
                            }
                            // Only a positive count is written to the device and the database, so
                            // a run of zeros leaves the last recorded count in place.
                            if (remain > 0)
                            {
                                MainViewModel.Instance.Device.RemainPaper = remain;
                                DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, remain);
                            }
                            // Yazıcı Durum Bilgisi

                            MainViewModel.Instance.CloseSession();

                            // The session is closed above before printing, whatever the print
                            // result turns out to be. Either campaign flag adds one extra copy: a
                            // PrintCount of 2 sends 3 to the printer.
                            int printCount = MainViewModel.Instance.PrintCount;

                            if (MainViewModel.Instance.IsZennozaCampainActive || MainViewModel.Instance.IsCaribouCampainActive)
                                printCount++;

                            var printRes = DnpHandler.Print(MainViewModel.Instance.ShiftedPrintImagePath, printCount, isPhotoRoll);

                            if (printRes.Success)
                            {
                                // The campaign flags are cleared only after a successful print, so
                                // a retry after a failure still adds the extra copy.
                                MainViewModel.Instance.IsZennozaCampainActive = false;
                                MainViewModel.Instance.IsCaribouCampainActive = false;
                                MainViewModel.Instance.BlurRadius = 10;
                                MainViewModel.Instance.IsRemainTimeEnable = false;

                                // The upload is started without awaiting it, so the printer popup
                                // appears while the upload may still be running.
                                MainViewModel.Instance.UploadImageAsync();

                                PrinterPopup printerPopup = new PrinterPopup();
                                printerPopup.ShowDialog();
                                MainViewModel.Instance.BlurRadius = 0;
                                MainViewModel.Instance.IsRemainTimeEnable = true;

                                // The page advances only on a successful print. A failed print
                                // is reported like a failed check and leaves the customer here.
                                MainViewModel.Instance.NextCameraPage();
                            }
                            else
                            {
                                // On a print failure the page stays where it is after the error
                                // popup closes, so the customer can press the button again.
                                MainViewModel.Instance.BlurRadius = 10;
                                MainViewModel.Instance.IsRemainTimeEnable = false;

                                LogHandler.Log("Dnp Printer Hata: " + printRes.Message, true);

                                ErrorPopup errorPopup = new ErrorPopup(printRes.Message, 60);
                                errorPopup.ShowDialog();

                                MainViewModel.Instance.BlurRadius = 0;
                                MainViewModel.Instance.IsRemainTimeEnable = true;
                            }
                        }
                        else
                        {
                            // When the status check fails, CloseSession and printing are both
                            // skipped, and only the error is shown.
                            MainViewModel.Instance.BlurRadius = 10;
                            MainViewModel.Instance.IsRemainTimeEnable = false;

                            LogHandler.Log("Dnp Printer Hata: " + checkRes.Message, true);

                            ErrorPopup errorPopup = new ErrorPopup(checkRes.Message, 60);
                            errorPopup.ShowDialog();

                            MainViewModel.Instance.BlurRadius = 0;
                            MainViewModel.Instance.IsRemainTimeEnable = true;
                        }

                        break;
                    // The Kodak branch follows the DNP sequence step for step. Only the handler
                    // and the log prefix differ, so a change to one branch usually needs the same
                    // change in the other.
                    case PRINTER_TYPES.KODAK:

                        // Yazıcı Durum Bilgisi
                        Manager.KodakHandlers.KodakResult checkResKodak = Manager.KodakHandlers.KodakHandler.Check();
                        if (checkResKodak.Success)
                        {
                            int remain = checkResKodak.Count; int retryCheckPaper = 0;
                            while (remain == 0 && retryCheckPaper < 3)
                            {
                                retryCheckPaper++;

                                Manager.KodakHandlers.KodakResult retryCheckRes = Manager.KodakHandlers.KodakHandler.Check();
                                if (retryCheckRes.Success) remain = retryCheckRes.Count;
                                else break;
                            }
                            if (remain > 0)
                            {
                                MainViewModel.Instance.Device.RemainPaper = remain;
                                DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, remain);
                            }
                            // Yazıcı Durum Bilgisi

                            MainViewModel.Instance.CloseSession();

                            int printCount = MainViewModel.Instance.PrintCount;

                            if (MainViewModel.Instance.IsZennozaCampainActive || MainViewModel.Instance.IsCaribouCampainActive)
                                printCount++;

                            var printRes = Manager.KodakHandlers.KodakHandler.Print(MainViewModel.Instance.ShiftedPrintImagePath, printCount, isPhotoRoll);

                            if (printRes.Success)
                            {
                                MainViewModel.Instance.IsZennozaCampainActive = false;
                                MainViewModel.Instance.IsCaribouCampainActive = false;
                                MainViewModel.Instance.BlurRadius = 10;
                                MainViewModel.Instance.IsRemainTimeEnable = false;

                                MainViewModel.Instance.UploadImageAsync();

                                PrinterPopup printerPopup = new PrinterPopup();
                                printerPopup.ShowDialog();
                                MainViewModel.Instance.BlurRadius = 0;
                                MainViewModel.Instance.IsRemainTimeEnable = true;

                                MainViewModel.Instance.NextCameraPage();
                            }
                            else
                            {
                                MainViewModel.Instance.BlurRadius = 10;
                                MainViewModel.Instance.IsRemainTimeEnable = false;

                                LogHandler.Log("Kodak Printer Hata: " + printRes.Message, true);

                                ErrorPopup errorPopup = new ErrorPopup(printRes.Message, 60);
                                errorPopup.ShowDialog();

                                MainViewModel.Instance.BlurRadius = 0;
                                MainViewModel.Instance.IsRemainTimeEnable = true;
                            }
                        }
                        else
                        {
                            MainViewModel.Instance.BlurRadius = 10;
                            MainViewModel.Instance.IsRemainTimeEnable = false;

                            LogHandler.Log("Kodak Printer Hata: " + checkResKodak.Message, true);

                            ErrorPopup errorPopup = new ErrorPopup(checkResKodak.Message, 60);
                            errorPopup.ShowDialog();

                            MainViewModel.Instance.BlurRadius = 0;
                            MainViewModel.Instance.IsRemainTimeEnable = true;
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including codec lookup or file saving, is logged, and the blur and
                // countdown pause that a popup may have left are undone.
                LogHandler.Log("An error occurred during the print process: " + ex.Message, false);
                MainViewModel.Instance.BlurRadius = 0;
                MainViewModel.Instance.IsRemainTimeEnable = true;
            }
        }
    }
}

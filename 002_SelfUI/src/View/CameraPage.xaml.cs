/*
 * Runs the capture page, covering its preview and flash animations and the print button. The view
 * model's PreviewAnimationRequested event starts the storyboards on the UI thread, and the
 * storyboard's Completed event hides the preview again. The print handler saves the current print
 * image as a JPEG and builds a copy shifted by the printer margins. It then reads the paper level
 * with retries, stores that level, closes the session and sends the shifted file to the configured
 * printer type. All shared state lives in MainViewModel.Instance.
 */
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Utilities;
using SelfUI.ViewModel;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ManagerDnp = Manager.DnpHandlers;
using ManagerKodak = Manager.KodakHandlers;

namespace SelfUI.View
{
    /// <summary>
    /// Interaction logic for CameraPage.xaml
    /// </summary>
    public partial class CameraPage : Page
    {
        /// <summary>
        /// Taken from the page resources in the constructor. Its Completed handler hides the
        /// preview again.
        /// </summary>
        private Storyboard _previewStoryboard;

        public CameraPage()
        {
            InitializeComponent();
            this.DataContext = MainViewModel.Instance;
            MainViewModel.Instance.PreviewAnimationRequested += OnPreviewAnimationRequested;

            // The resource indexer gives null for a missing key, so the null check covers a page
            // without this storyboard.
            _previewStoryboard = (Storyboard)this.Resources["PreviewAnimationStoryboard"];
            if (_previewStoryboard != null)
            {
                _previewStoryboard.Completed += Storyboard_Completed;
            }
        }

        private void OnPreviewAnimationRequested()
        {
            // Invoke runs the block on the UI thread and waits for it, so the event can be raised
            // from any thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Önizlemenin görünürlük özelliğini sıfırla
                MainViewModel.Instance.PreviewAnimationVisibility = Visibility.Visible;
                // Visibility is set before Begin so the preview shows for the whole animation.
                // Storyboard_Completed sets it back to Hidden.
                _previewStoryboard?.Begin(this);

                // Flaş efektini de tetikle
                Storyboard flashStoryboard = (Storyboard)this.FindResource("FlashEffectStoryboard");
                flashStoryboard?.Begin(this);
            }));
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            // Pairs with the Visible set in OnPreviewAnimationRequested.
            MainViewModel.Instance.PreviewAnimationVisibility = Visibility.Hidden;
        }

        protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF's default window bounce when a touch pan reaches
            // the end of the scroll range.
            e.Handled = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sound plays before any check, so it also plays when the method returns
                // early.
                Player.Play(SOUND_TYPE.PRINT);
                // For the PASSPHOTO menu type the print is not regenerated, so OrginalPrintImage
                // must already be set. If it is null, the method returns silently.
                if (!(MainViewModel.Instance.Menu.Type == MENU_TYPES.PASSPHOTO))
                    MainViewModel.Instance.GeneratePrint();

                if (MainViewModel.Instance.OrginalPrintImage is null)
                    return;

                // Picks the JPEG codec by its format GUID. First throws if there is none, and the
                // outer catch handles that.
                var encoder = ImageCodecInfo.GetImageDecoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                EncoderParameters encoderParameters = new EncoderParameters(1);
                // Quality 100 gives the least lossy JPEG. The same parameters serve both saves.
                encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                // The unshifted image is kept at OrginalPrintImagePath. Only the shifted file at
                // ShiftedPrintImagePath is printed.
                MainViewModel.Instance.OrginalPrintImage.Save(MainViewModel.Instance.OrginalPrintImagePath, encoder, encoderParameters);

                // The margins enlarge the canvas. For example, an image of 1800x1200 with MarginX
                // 20 and MarginY 10 gives a bitmap of 1820x1210.
                int marginX = MainViewModel.Instance.Device.Printer.MarginX;
                int marginY = MainViewModel.Instance.Device.Printer.MarginY;

                using (Bitmap bitmap = new Bitmap(MainViewModel.Instance.OrginalPrintImage.Width + marginX, MainViewModel.Instance.OrginalPrintImage.Height + marginY))
                {
                    // This sets only the DPI metadata and does not resample the pixels.
                    bitmap.SetResolution(300f, 300f);

                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        // The white fill makes the margin strips white in the JPEG.
                        graphics.Clear(System.Drawing.Color.White);

                        switch (MainViewModel.Instance.Device.Printer.Type)
                        {
                            case PRINTER_TYPES.DNP:
                                // The image is offset by both margins. In the example it starts at
                                // (20,10), leaving white strips on the left and top and filling to
                                // the right and bottom edges.
                                graphics.DrawImage(MainViewModel.Instance.OrginalPrintImage, new Rectangle(marginX, marginY, MainViewModel.Instance.OrginalPrintImage.Width, MainViewModel.Instance.OrginalPrintImage.Height));
                                break;
                            case PRINTER_TYPES.KODAK:
                                // The image is offset only horizontally, so the bottom MarginY
                                // rows stay white, 10 rows in the example.
                                graphics.DrawImage(MainViewModel.Instance.OrginalPrintImage, new Rectangle(marginX, 0, MainViewModel.Instance.OrginalPrintImage.Width, MainViewModel.Instance.OrginalPrintImage.Height));
                                break;
                        }
                    }

                    // The Kodak image is turned 90 degrees clockwise after drawing, which swaps
                    // the sides: 1820x1210 becomes 1210x1820.
                    if (MainViewModel.Instance.Device.Printer.Type == PRINTER_TYPES.KODAK)
                        bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);

                    bitmap.Save(MainViewModel.Instance.ShiftedPrintImagePath, encoder, encoderParameters);
                }

                // Passed to the printer handler. It is true only for the PHOTOROLL and RETROFILM
                // menu types.
                bool isPhotoRoll = MainViewModel.Instance.Menu.Type == MENU_TYPES.PHOTOROLL || MainViewModel.Instance.Menu.Type == MENU_TYPES.RETROFILM;
                switch (MainViewModel.Instance.Device.Printer.Type)
                {
                    case PRINTER_TYPES.DNP:
                        var dnpResultCheck = ManagerDnp.DnpHandler.Check();
                        if (dnpResultCheck.Success)
                        {
                            int paperCount = dnpResultCheck.Count;
                            int retryCount = 0;
                            // A reading of zero is checked up to three more times. A failed retry
                            // stops the loop and leaves the count at zero. Readings of 0, 0 and 5
                            // give 5 after two retries.
                            while (paperCount == 0 && retryCount < 3)
                            {
                                retryCount++;
                                var retryResult = ManagerDnp.DnpHandler.Check();
                                if (retryResult.Success)
                                    paperCount = retryResult.Count;
                                else
                                    break;
                            }

                            // Only a positive count updates RemainPaper and the database. The
                            // print still goes ahead when the count stays at zero.
                            if (paperCount > 0)
                            {
                                MainViewModel.Instance.Device.RemainPaper = paperCount;
                                DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, paperCount);
                            }

                            // The session is closed before printing, whatever the print result.
                            MainViewModel.Instance.CloseSession();

                            // One copy is added while either campaign flag is set, so a PrintCount
                            // of 2 becomes 3.
                            var printCount = MainViewModel.Instance.PrintCount;
                            if (MainViewModel.Instance.IsZennozaCampainActive || MainViewModel.Instance.IsCaribouCampainActive)
                                printCount++;

                            var dnpResultPrint = ManagerDnp.DnpHandler.Print(
                                MainViewModel.Instance.ShiftedPrintImagePath,
                                printCount,
                                isPhotoRoll);

                            // On success both campaign flags are cleared, so the extra copy
                            // applies to one print only. The blur is raised and the timer disabled
                            // while the modal PrinterPopup blocks. Both are then restored and the
                            // view moves to the next page. A failed print shows and logs nothing
                            // here.
                            if (dnpResultPrint.Success)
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
                        }
                        else
                        {
                            // A failed check blurs the page, logs the message with the second
                            // argument true, and blocks on an ErrorPopup built from the message
                            // and 60. Blur and timer are restored after it closes.
                            MainViewModel.Instance.BlurRadius = 10;
                            MainViewModel.Instance.IsRemainTimeEnable = false;
                            LogHandler.Log($"Dnp Printer Hata: {dnpResultCheck.Message}", true);
                            ErrorPopup error = new ErrorPopup(dnpResultCheck.Message, 60);
                            error.ShowDialog();
                            MainViewModel.Instance.BlurRadius = 0;
                            MainViewModel.Instance.IsRemainTimeEnable = true;
                        }
                        break;

                    case PRINTER_TYPES.KODAK:
                        // Repeats the DNP steps through KodakHandler, so a change to one branch
                        // usually needs the same change in the other.
                        var kodakResultCheck = ManagerKodak.KodakHandler.Check();
                        if (kodakResultCheck.Success)
                        {
                            int paperCount = kodakResultCheck.Count;
                            int retryCount = 0;
                            while (paperCount == 0 && retryCount < 3)
                            {
                                retryCount++;
                                var retryResult = ManagerKodak.KodakHandler.Check();
                                if (retryResult.Success)
                                    paperCount = retryResult.Count;
                                else
                                    break;
                            }

                            if (paperCount > 0)
                            {
                                MainViewModel.Instance.Device.RemainPaper = paperCount;
                                DatabaseHandler.UpdatePaper(MainViewModel.Instance.Device, paperCount);
                            }

                            MainViewModel.Instance.CloseSession();

                            var printCount = MainViewModel.Instance.PrintCount;
                            if (MainViewModel.Instance.IsZennozaCampainActive || MainViewModel.Instance.IsCaribouCampainActive)
                                printCount++;

                            var kodakResultPrint = ManagerKodak.KodakHandler.Print(
                                MainViewModel.Instance.ShiftedPrintImagePath,
                                printCount,
                                isPhotoRoll);

                            if (kodakResultPrint.Success)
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
                        }
                        else
                        {
                            MainViewModel.Instance.BlurRadius = 10;
                            MainViewModel.Instance.IsRemainTimeEnable = false;
                            LogHandler.Log($"Kodak Printer Hata: {kodakResultCheck.Message}", true);
                            ErrorPopup error = new ErrorPopup(kodakResultCheck.Message, 60);
                            error.ShowDialog();
                            MainViewModel.Instance.BlurRadius = 0;
                            MainViewModel.Instance.IsRemainTimeEnable = true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the flow, such as a failed save or codec lookup, is only
                // logged, and the user sees no error.
                LogHandler.Log($"An error occurred during the print process: {ex.Message}");
            }
        }
    }
}

/*
 * Holds the whole state of a photo booth session in one shared WPF view model and moves the user
 * through its pages. Setting CurrentPage is the hub: entering the menu page resets the session
 * through ClearCache, and entering the camera page clears old selections and preselects a palette
 * or theme, which starts a preview render. Payment comes in through commands and through the cash
 * (OnStacked) and card-terminal callbacks. Each payment path ends in a Next*Page method that
 * records usage and calls OpenSession to start the camera and lights; CloseSession reverses this.
 * Photos reach Captureds from camera event handlers on the UI thread, and once a series is
 * complete the user assigns them to layout slots and picks palettes, themes, stickers and a
 * filter, each change re-running GeneratePreview. GeneratePrint renders the final image under a
 * new ID, and UploadImageAsync sends it and logs the print.
 */
using AForge.Imaging.Filters;
using EOSDigital.API;
using EOSDigital.SDK;
using SelfUI.Base;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Models;
using SelfUI.Utilities;
using SelfUI.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelfUI.ViewModel
{
    /// <summary>
    /// Every page binds to this one object. Its properties are written from the UI thread and also
    /// from camera, cash and terminal callbacks and Task.Run workers, so the WPF images built off
    /// the UI thread are frozen before they are stored.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Lazy&lt;T&gt; builds the instance on the first read of Instance and, in its default
        /// mode, lets only one thread run the factory, so every page reading Instance shares the
        /// same session state.
        /// </summary>
        private static readonly Lazy<MainViewModel> _instance = new Lazy<MainViewModel>(() => new MainViewModel());

        public static MainViewModel Instance { get { return _instance.Value; } }

        /// <summary>
        /// Within this class only the CurrentPage setter writes this field, and that setter carries
        /// all per-page side effects, so assigning the field directly would skip the resets and
        /// defaults below.
        /// </summary>
        private Page _currentPage;

        public Page CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;

                // Every page change gives the user 60 units of idle time again; the field itself
                // starts at 120 for the first page. TakePicture and OnStacked also refill it to
                // 60.
                RemainTime = 60;

                // Entering the menu ends a session: the countdown display is turned off,
                // ClearCache returns choices, prices and photos to their start values, and the
                // language is restored from Device.Language.
                if (_currentPage is MenuPage)
                {
                    // Menu Page
                    IsRemainTimeEnable = false;
                    ClearCache();
                    // Renames the first menu whose Name equals the first literal to the second
                    // literal and stops at it; once renamed it no longer matches, so later visits
                    // leave the list alone unless Device.Menus is reloaded.
                    foreach (MenuModel zennozaMenu in Device.Menus)
                    {
                        if (zennozaMenu.Name == "Elleza Single")
                        {
                            zennozaMenu.Name = "Mustafa Kemal";
                            break;
                        }
                    }
                    // Applied on every return to the menu; a language picked with SelectLanguage
                    // survives this because SelectLanguage stores it on Device, not only on
                    // LanguageViewModel.
                    LanguageViewModel.Instance.CurrentLanguage = Device.Language.LanguageCode;
                }
                else
                    IsRemainTimeEnable = true;

                // Entering the camera page clears IsSelected on the palettes, themes and stickers
                // of every menu, not only the current one, so choices from an earlier session
                // never reach the new preview.
                if (_currentPage is CameraPage)
                {
                    // Camera Page
                    foreach (MenuModel cine in Device.Menus)
                    {
                        foreach (PalleteModel pallet in cine.Pallets)
                            pallet.IsSelected = false;

                        foreach (ThemeModel theme in cine.Themes)
                            theme.IsSelected = false;

                        foreach (StickerModel sticker in cine.Stickers)
                            sticker.IsSelected = false;
                    }

                    var random_stickers = new Random();
                    // Ordering by a random key shuffles the list; each entry replaces
                    // Menu.Stickers and Menu.Themes with new lists. Because the defaults below
                    // take the theme at position 0 after this shuffle, the starting theme can
                    // change from one session to the next.
                    Menu.Stickers = Menu.Stickers.OrderBy(x => random_stickers.Next()).ToList();
                    Menu.Themes = Menu.Themes.OrderBy(x => random_stickers.Next()).ToList();

                    // Overlay visibility for Menu.Type is set before the default selections below,
                    // each of which starts a preview render.
                    ShowOverLays();

                    // Each menu type decides which selector tabs show and what is preselected;
                    // SelectPallete and SelectTheme each start GeneratePreview on a worker thread
                    // and play a click. A type not listed here (PASSPHOTO never reaches this page)
                    // keeps the tab visibilities of the previous session and gets no default
                    // selection.
                    switch (Menu.Type)
                    {
                        case MENU_TYPES.RETROFILM:
                            PalleteTitleVisiable = Visibility.Visible;
                            ThemeTitleVisiable = Visibility.Visible;
                            StickerTitleVisiable = Visibility.Visible;
                            LiveViewInfoTextVisiable = Visibility.Visible;
                            // Takes the first palette and the first theme after the shuffle. An
                            // empty Pallets or Themes list throws here, and this setter has no
                            // catch, so the exception goes to the method that assigned
                            // CurrentPage.
                            SelectPallete(Menu.Pallets[0]);
                            SelectTheme(Menu.Themes[0]);
                            ShowPallete();
                            break;
                        case MENU_TYPES.POLACARD:
                        case MENU_TYPES.PHOTOROLL:
                        case MENU_TYPES.FOURCUT:
                            PalleteTitleVisiable = Visibility.Visible;
                            ThemeTitleVisiable = Visibility.Visible;
                            StickerTitleVisiable = Visibility.Visible;
                            LiveViewInfoTextVisiable = Visibility.Visible;
                            // These three types open on the second palette, so Pallets needs at
                            // least two entries; SelectTheme is not called, so every theme stays
                            // cleared until the user picks one.
                            SelectPallete(Menu.Pallets[1]);
                            ShowPallete();
                            break;
                        // The remaining five types hide the palette tab and open on the theme tab
                        // with the first theme after the shuffle; First throws on an empty theme
                        // list.
                        case MENU_TYPES.CARIBOU_STYLE:
                            PalleteTitleVisiable = Visibility.Collapsed;
                            ThemeTitleVisiable = Visibility.Visible;
                            StickerTitleVisiable = Visibility.Visible;
                            LiveViewInfoTextVisiable = Visibility.Visible;
                            SelectTheme(Menu.Themes.First());
                            ShowTheme();
                            break;
                        case MENU_TYPES.BURGER_KING:
                            PalleteTitleVisiable = Visibility.Collapsed;
                            ThemeTitleVisiable = Visibility.Visible;
                            StickerTitleVisiable = Visibility.Visible;
                            LiveViewInfoTextVisiable = Visibility.Visible;
                            SelectTheme(Menu.Themes.First());
                            ShowTheme();
                            break;
                        case MENU_TYPES.LEGO:
                            PalleteTitleVisiable = Visibility.Collapsed;
                            ThemeTitleVisiable = Visibility.Visible;
                            StickerTitleVisiable = Visibility.Visible;
                            LiveViewInfoTextVisiable = Visibility.Visible;
                            SelectTheme(Menu.Themes.First());
                            ShowTheme();
                            break;
                        case MENU_TYPES.FILMARK:
                            PalleteTitleVisiable = Visibility.Collapsed;
                            ThemeTitleVisiable = Visibility.Visible;
                            StickerTitleVisiable = Visibility.Visible;
                            LiveViewInfoTextVisiable = Visibility.Visible;
                            SelectTheme(Menu.Themes.First());
                            ShowTheme();
                            break;
                        case MENU_TYPES.FILMARK_SINGLE:
                            PalleteTitleVisiable = Visibility.Collapsed;
                            ThemeTitleVisiable = Visibility.Visible;
                            StickerTitleVisiable = Visibility.Visible;
                            LiveViewInfoTextVisiable = Visibility.Visible;
                            SelectTheme(Menu.Themes.First());
                            ShowTheme();
                            break;
                    }
                }

                // Raised after all side effects, so a binding that reacts to the new page already
                // finds the state prepared for it.
                OnPropertyChanged(nameof(CurrentPage));
            }
        }

        /// <summary>
        /// Device configuration read almost everywhere: menus, camera and light types, POS type,
        /// poses, language, name and Id. Nearly every method dereferences it without a null check,
        /// so it has to be set before any page is shown.
        /// </summary>
        private DeviceModel _device;

        public DeviceModel Device
        {
            get { return _device; }
            set
            {
                _device = value;
                OnPropertyChanged(nameof(Device));
            }
        }

        /// <summary>
        /// Session barcode. The Next*Page methods mark it used only when it is non-null and
        /// IsActive equals 1; ClearCache replaces it with a new empty BarcodeModel rather than
        /// null.
        /// </summary>
        private BarcodeModel _barcode;

        public BarcodeModel Barcode
        {
            get { return _barcode; }
            set
            {
                _barcode = value;
                OnPropertyChanged(nameof(Barcode));
            }
        }

        /// <summary>
        /// The menu chosen for the session. Its Type selects the tabs, selection caps, overlay,
        /// capture count and renderer throughout this class; ClearCache resets it to the first
        /// device menu.
        /// </summary>
        private MenuModel _menu;

        public MenuModel Menu
        {
            get { return _menu; }
            set
            {
                _menu = value;
                OnPropertyChanged(nameof(Menu));
            }
        }

        private DateTime _currentMenuLastClick;

        public DateTime CurrentMenuLastClick
        {
            get { return _currentMenuLastClick; }
            set
            {
                _currentMenuLastClick = value;
                OnPropertyChanged(nameof(CurrentMenuLastClick));
            }
        }

        /// <summary>
        /// The paper chosen for the session, always an instance from Menu.Papers (see SelectPaper).
        /// AddPrintCount and RemovePrintCount change its Price, and all payment arithmetic reads
        /// that Price, so payment methods throw when it is null.
        /// </summary>
        private PaperModel _paper;

        public PaperModel Paper
        {
            get { return _paper; }
            set
            {
                _paper = value;
                OnPropertyChanged(nameof(Paper));
            }
        }

        /// <summary>
        /// Selected payment option; NextPaymentPage branches on its Type and throws when it is
        /// null.
        /// </summary>
        private PaymentModel _payment;

        public PaymentModel Payment
        {
            get { return _payment; }
            set
            {
                _payment = value;
                OnPropertyChanged(nameof(Payment));
            }
        }

        /// <summary>
        /// Biometric source country. The Destination and Document setters update the step hints
        /// only while this is non-null.
        /// </summary>
        private CountryModel _source;

        public CountryModel Source
        {
            get { return _source; }
            set
            {
                _source = value;
                OnPropertyChanged(nameof(Source));
            }
        }

        private CountryModel _destination;

        public CountryModel Destination
        {
            get { return _destination; }
            set
            {
                _destination = value;
                // The Destination and Document setters recompute the biometric hints from the
                // three choices: BioMouseCursor1 marks the destination choice, BioMouseCursor2 the
                // document choice, and BioContinueVisiable (followed by BioMouseCursor3) the
                // continue button. While Source is null nothing here changes.
                if (Source != null && Destination != null && Document != null)
                {
                    // Picks the guide image from the destination's DecupeCode: BIO and CA give
                    // bio-tr, SCH and SCH28 give bio-sch, NIST and IR give bio-nist. Any other
                    // code leaves the previous BioPng in place.
                    switch (Destination.DecupeCode)
                    {
                        case "BIO":
                            BioPng = "/Resources/Images/General/bio-tr.png";
                            break;
                        case "SCH28":
                        case "SCH":
                            BioPng = "/Resources/Images/General/bio-sch.png";
                            break;
                        case "NIST":
                        case "IR":
                            BioPng = "/Resources/Images/General/bio-nist.png";
                            break;
                        case "CA":
                            BioPng = "/Resources/Images/General/bio-tr.png";
                            break;
                        default:
                            break;
                    }
                    BioContinueVisiable = Visibility.Visible;
                }
                // Destination chosen but document still open: the hint moves from the destination
                // to the document choice.
                if (Source != null && Destination != null && Document == null)
                {
                    BioMouseCursor1 = Visibility.Hidden;
                    BioMouseCursor2 = Visibility.Visible;
                }
                // Same condition as the first block, so with all three choices made both blocks
                // run; the end state hides both step cursors and shows continue.
                if (Source != null && Destination != null && Document != null)
                {
                    BioMouseCursor1 = Visibility.Hidden;
                    BioMouseCursor2 = Visibility.Hidden;
                    BioContinueVisiable = Visibility.Visible;
                }

                OnPropertyChanged(nameof(Destination));
            }
        }

        private DocumentModel _document;

        public DocumentModel Document
        {
            get { return _document; }
            set
            {
                _document = value;
                if (Source != null && Destination != null && Document != null)
                {
                    // Same code-to-image mapping as the Destination setter; the two switches have
                    // to change together or the image would depend on which choice was made last.
                    switch (Destination.DecupeCode)
                    {
                        case "BIO":
                            BioPng = "/Resources/Images/General/bio-tr.png";
                            break;
                        case "SCH28":
                        case "SCH":
                            BioPng = "/Resources/Images/General/bio-sch.png";
                            break;
                        case "NIST":
                        case "IR":
                            BioPng = "/Resources/Images/General/bio-nist.png";
                            break;
                        case "CA":
                            BioPng = "/Resources/Images/General/bio-tr.png";
                            break;
                        default:
                            break;
                    }
                    BioMouseCursor1 = Visibility.Hidden;
                    BioMouseCursor2 = Visibility.Hidden;
                    BioContinueVisiable = Visibility.Visible;
                }
                // Only Source chosen (Destination and Document both null): the hint points at the
                // destination choice. Setting a Document while Destination is still null matches
                // no block and changes no hint.
                if (Source != null && Destination == null && Document == null)
                {
                    BioMouseCursor1 = Visibility.Visible;
                    BioMouseCursor2 = Visibility.Hidden;
                }
                if (Source != null && Destination != null && Document != null)
                {
                    BioMouseCursor1 = Visibility.Hidden;
                    BioMouseCursor2 = Visibility.Hidden;
                    BioContinueVisiable = Visibility.Visible;
                }
                OnPropertyChanged(nameof(Document));
            }
        }

        private bool _posPaymentSuccess;

        /// <summary>
        /// Outcome of the last card-terminal payment; PaymentHandler sets it for both results and
        /// on errors, and ClearCache clears it.
        /// </summary>
        public bool PosPaymentSuccess
        {
            get { return _posPaymentSuccess; }
            set
            {
                _posPaymentSuccess = value;
                OnPropertyChanged(nameof(PosPaymentSuccess));
            }
        }


        /// <summary>
        /// Once true, Instance_OnSnapshot stops saving and uploading the device's camera preview
        /// image. ClearCache does not reset it, so after the first snapshot no further preview
        /// uploads happen while this instance lives.
        /// </summary>
        private bool _isCameraPreviewTaken = false;

        public bool IsCameraPreviewTaken
        {
            get { return _isCameraPreviewTaken; }
            set
            {
                _isCameraPreviewTaken = value;
                OnPropertyChanged(nameof(IsCameraPreviewTaken));
            }
        }

        private string _logo;

        public string Logo
        {
            get { return _logo; }
            set
            {
                _logo = value;
                OnPropertyChanged(nameof(Logo));
            }
        }

        /// <summary>
        /// Guards Connected so that only the first terminal connection triggers an end-of-day run.
        /// </summary>
        private bool _firstPosEndOfDayCompleted = false;

        public bool FirstPosEndOfDayCompleted
        {
            get { return _firstPosEndOfDayCompleted; }
            set
            {
                _firstPosEndOfDayCompleted = value;
                OnPropertyChanged(nameof(FirstPosEndOfDayCompleted));
            }
        }

        private string _paparaPaymentId;

        public string PaparaPaymentId
        {
            get { return _paparaPaymentId; }
            set
            {
                _paparaPaymentId = value;
                OnPropertyChanged(nameof(PaparaPaymentId));
            }
        }

        private string _paparaVPosPaymentId;

        public string PaparaVPosPaymentId
        {
            get { return _paparaVPosPaymentId; }
            set
            {
                _paparaVPosPaymentId = value;
                OnPropertyChanged(nameof(PaparaVPosPaymentId));
            }
        }

        /// <summary>
        /// Wires each command to its private method. Every can-execute delegate returns true, so
        /// buttons are never disabled through the command and all guards sit inside the methods.
        /// Parameters are cast with as, so an argument of the wrong type arrives as null.
        /// </summary>
        public MainViewModel()
        {
            AddPrintCountCommand = new RelayCommand(param => AddPrintCount(), param => true);
            RemovePrintCountCommand = new RelayCommand(param => RemovePrintCount(), param => true);
            NextMenuPageCommand = new RelayCommand(param => NextMenuPage(), param => true);
            PreviousZennozaPageCommand = new RelayCommand(param => PreviousZennozaPage(), param => true);
            NextBiometricPageCommand = new RelayCommand(param => NextBiometricPage(), param => true);
            PreviousBiometricPageCommand = new RelayCommand(param => PreviousBiometricPage(), param => true);
            NextPaymentPageCommand = new RelayCommand(param => NextPaymentPage(), param => true);
            PreviousPaymentPageCommand = new RelayCommand(param => PreviousPaymentPage(), param => true);
            NextCashPageCommand = new RelayCommand(param => NextCashPage(), param => true);
            PreviousCashPageCommand = new RelayCommand(param => PreviousCashPage(), param => true);
            NextPosPageCommand = new RelayCommand(param => NextPosPage(), param => true);
            PreviousPosPageCommand = new RelayCommand(param => PreviousPosPage(), param => true);
            NextQRPageCommand = new RelayCommand(param => NextQRPage(), param => true);
            PreviousQRPageCommand = new RelayCommand(param => PreviousQRPage(), param => true);
            NextVPosPageCommand = new RelayCommand(param => NextVPosPage(), param => true);
            PreviousVPosPageCommand = new RelayCommand(param => PreviousVPosPage(), param => true);
            PreviousBarcodePageCommand = new RelayCommand(param => PreviousBarcodePage(), param => true);
            NextCameraPageCommand = new RelayCommand(param => NextCameraPage(), param => true);
            SelectPaperCommand = new RelayCommand(param => SelectPaper(param as PaperModel), param => true);
            SelectPaymentCommand = new RelayCommand(param => SelectPayment(param as PaymentModel), param => true);
            SelectLanguageCommand = new RelayCommand(param => SelectLanguage(param as LanguageModel), param => true);
            SelectCapturedCommand = new RelayCommand(param => SelectCaptured(param as CapturedModel), param => true);
            OpenSourcePopupCommand = new RelayCommand(param => OpenSourcePopup(), param => true);
            OpenDestinationPopupCommand = new RelayCommand(param => OpenDestinationPopup(), param => true);
            OpenDocumentPopupCommand = new RelayCommand(param => OpenDocumentPopup(), param => true);
            ShowPalleteCommand = new RelayCommand(param => ShowPallete(), param => true);
            ShowThemeCommand = new RelayCommand(param => ShowTheme(), param => true);
            ShowStickerCommand = new RelayCommand(param => ShowSticker(), param => true);
            SelectPalleteCommand = new RelayCommand(param => SelectPallete(param as PalleteModel), param => true);
            SelectThemeCommand = new RelayCommand(param => SelectTheme(param as ThemeModel), param => true);
            SelectStickerCommand = new RelayCommand(param => SelectSticker(param as StickerModel), param => true);
            SelectFilterCommand = new RelayCommand(param => SelectFilter(param as FilterModel), param => true);
            TakePictureCommand = new RelayCommand(param => TakePicture(), param => true);
            OpenCapturedPopupCommand = new RelayCommand(param => OpenCapturedPopup(), param => true);
        }

        /// <summary>
        /// Photos of the current series in arrival order. The camera callbacks add to it on the UI
        /// thread, TakePicture clears it when a series starts, and SelectCaptured stores each
        /// chosen photo's slot on the item itself.
        /// </summary>
        private ObservableCollection<CapturedModel> _captureds = new ObservableCollection<CapturedModel>();

        public ObservableCollection<CapturedModel> Captureds
        {
            get { return _captureds; }
            set { _captureds = value; }
        }

        /// <summary>
        /// Filter thumbnails built from the last photo of a frame-based series. At most one has
        /// IsSelected, and its Type goes into every preview and print request, with NORMAL when
        /// none is selected.
        /// </summary>
        private ObservableCollection<FilterModel> _filters = new ObservableCollection<FilterModel>();

        public ObservableCollection<FilterModel> FilterCaptureds
        {
            get { return _filters; }
            set { _filters = value; }
        }

        private string _bioSchema = string.Empty;

        public string BioSchema
        {
            get { return _bioSchema; }
            set
            {
                _bioSchema = value;
                OnPropertyChanged(nameof(BioSchema));
            }
        }

        private string _randomPose = string.Empty;

        /// <summary>
        /// Pose suggestion shown while the frame-based camera counts down; GenerateRandomPose
        /// replaces it before each shot.
        /// </summary>
        public string RandomPose
        {
            get { return _randomPose; }
            set
            {
                _randomPose = value;
                OnPropertyChanged(nameof(RandomPose));
            }
        }


        /// <summary>
        /// Tab underline colours: the active tab of palette, theme and sticker gets #F580C8 and the
        /// other two #252627. ShowPallete, ShowTheme, ShowSticker and ClearCache always set all
        /// three together, so exactly one tab is highlighted.
        /// </summary>
        private string _palleteUnderlineColor = "#F580C8";

        public string PalleteUnderlineColor
        {
            get { return _palleteUnderlineColor; }
            set
            {
                _palleteUnderlineColor = value;
                OnPropertyChanged(nameof(PalleteUnderlineColor));
            }
        }

        private string _themeUnderlineColor = "#252627";

        public string ThemeUnderlineColor
        {
            get { return _themeUnderlineColor; }
            set
            {
                _themeUnderlineColor = value;
                OnPropertyChanged(nameof(ThemeUnderlineColor));
            }
        }

        private string _stickerUnderlineColor = "#252627";

        public string StickerUnderlineColor
        {
            get { return _stickerUnderlineColor; }
            set
            {
                _stickerUnderlineColor = value;
                OnPropertyChanged(nameof(StickerUnderlineColor));
            }
        }


        private string _previewAnimationImagePath;

        /// <summary>
        /// Path of the newest snapshot. It is set together with PreviewAnimationVisibility just
        /// before PreviewAnimationRequested fires, so a handler can read both.
        /// </summary>
        public string PreviewAnimationImagePath
        {
            get { return _previewAnimationImagePath; }
            set
            {
                _previewAnimationImagePath = value;
                OnPropertyChanged(nameof(PreviewAnimationImagePath));
            }
        }

        /// <summary>
        /// Raised on the thread that runs Instance_OnSnapshot, not through the dispatcher, so a
        /// subscriber that touches UI elements has to marshal to the UI thread itself.
        /// </summary>
        public event Action PreviewAnimationRequested;

        private Visibility _previewAnimationVisibility = Visibility.Collapsed;

        public Visibility PreviewAnimationVisibility
        {
            get { return _previewAnimationVisibility; }
            set
            {
                _previewAnimationVisibility = value;
                OnPropertyChanged(nameof(PreviewAnimationVisibility));
            }
        }

        private string _liveViewInfoText = "Fotoğraf çek";

        /// <summary>
        /// Prompt over the live view. TakePicture, the two capture callbacks and ClearCache replace
        /// it with translated texts; the initial value only shows until the first of them runs.
        /// </summary>
        public string LiveViewInfoText
        {
            get { return _liveViewInfoText; }
            set
            {
                _liveViewInfoText = value;
                OnPropertyChanged(nameof(LiveViewInfoText));
            }
        }

        private Visibility _liveViewInfoTextVisiable = Visibility.Visible;

        public Visibility LiveViewInfoTextVisiable
        {
            get { return _liveViewInfoTextVisiable; }
            set
            {
                _liveViewInfoTextVisiable = value;
                OnPropertyChanged(nameof(LiveViewInfoTextVisiable));
            }
        }

        private string _bioPng = string.Empty;

        /// <summary>
        /// Guide image of the biometric page, chosen from the destination's DecupeCode by the
        /// Destination and Document setters; ClearCache does not reset it.
        /// </summary>
        public string BioPng
        {
            get { return _bioPng; }
            set
            {
                _bioPng = value;
                OnPropertyChanged(nameof(BioPng));
            }
        }

        private string _fps = string.Empty;

        public string Fps
        {
            get { return _fps; }
            set
            {
                _fps = value;
                OnPropertyChanged(nameof(Fps));
            }
        }

        private string _carouselTitle;

        public string CarouselTitle
        {
            get { return _carouselTitle; }
            set
            {
                _carouselTitle = value;
                OnPropertyChanged(nameof(CarouselTitle));
            }
        }

        private Thickness _palleteThickness = new Thickness(0, -10, 0, 0);

        /// <summary>
        /// Top margins of the three tabs: the active one is raised by 10 (top margin -10), the
        /// others sit at 0.
        /// </summary>
        public Thickness PalleteThickness
        {
            get { return _palleteThickness; }
            set
            {
                _palleteThickness = value;
                OnPropertyChanged(nameof(PalleteThickness));
            }
        }

        private Thickness _themeThickness = new Thickness(0, 0, 0, 0);

        public Thickness ThemeThickness
        {
            get { return _themeThickness; }
            set
            {
                _themeThickness = value;
                OnPropertyChanged(nameof(ThemeThickness));
            }
        }

        private Thickness _stickerThickness = new Thickness(0, 0, 0, 0);

        public Thickness StickerThickness
        {
            get { return _stickerThickness; }
            set
            {
                _stickerThickness = value;
                OnPropertyChanged(nameof(StickerThickness));
            }
        }



        private bool _captureButtonEnable = true;

        /// <summary>
        /// Besides enabling capture, this swaps two overlays: while capture is allowed the
        /// selection area shows and the pose advice hides, and while a series runs (false) the
        /// reverse. StartLiveView, the capture callbacks and capture failures set it back to true.
        /// </summary>
        public bool CaptureButtonEnable
        {
            get { return _captureButtonEnable; }
            set
            {
                _captureButtonEnable = value;

                if (_captureButtonEnable)
                {
                    AdvicePoseVisiable = Visibility.Hidden;
                    SelectionVisiable = Visibility.Visible;
                }
                else
                {
                    AdvicePoseVisiable = Visibility.Visible;
                    SelectionVisiable = Visibility.Hidden;
                }

                OnPropertyChanged(nameof(CaptureButtonEnable));
            }
        }

        private bool _isRemainTimeEnable = true;

        /// <summary>
        /// Drives only the visibility of the idle countdown: every modal popup in this class sets
        /// it false before ShowDialog and true afterwards, and the menu page keeps it false.
        /// </summary>
        public bool IsRemainTimeEnable
        {
            get { return _isRemainTimeEnable; }
            set
            {
                _isRemainTimeEnable = value;
                if (_isRemainTimeEnable)
                    RemainTimeVisiable = Visibility.Visible;
                else
                    RemainTimeVisiable = Visibility.Hidden;
                OnPropertyChanged(nameof(IsRemainTimeEnable));
            }
        }

        private double _paid = 0;

        /// <summary>
        /// Money counted for the session. OnStacked adds each accepted value; NextPaymentPage,
        /// PreviousBarcodePage and ClearCache reset it to 0.
        /// </summary>
        public double Paid
        {
            get { return _paid; }
            set
            {
                _paid = value;
                OnPropertyChanged(nameof(Paid));
            }
        }

        private double _remain = 0;

        /// <summary>
        /// Amount still due. OnStacked computes it as Paper.Price minus Paid minus Discount and
        /// floors it at 0; NextPaymentPage starts it at the full price.
        /// </summary>
        public double Remain
        {
            get { return _remain; }
            set
            {
                _remain = value;
                OnPropertyChanged(nameof(Remain));
            }
        }

        private bool _isZennozaCampainActive = false;

        /// <summary>
        /// ClearCache clears both campaign flags and shows the cancel-campaign popup when either
        /// was set.
        /// </summary>
        public bool IsZennozaCampainActive
        {
            get { return _isZennozaCampainActive; }
            set
            {
                _isZennozaCampainActive = value;
                OnPropertyChanged(nameof(IsZennozaCampainActive));
            }
        }

        private bool _isCaribouCampainActive = false;

        public bool IsCaribouCampainActive
        {
            get { return _isCaribouCampainActive; }
            set
            {
                _isCaribouCampainActive = value;
                OnPropertyChanged(nameof(IsCaribouCampainActive));
            }
        }

        private double _discount = 0;

        /// <summary>
        /// Subtracted from the price in OnStacked's remaining-amount check and in the card amount
        /// PaymentHandler records.
        /// </summary>
        public double Discount
        {
            get { return _discount; }
            set
            {
                _discount = value;
                OnPropertyChanged(nameof(Discount));
            }
        }

        private int _printCount = 0;

        /// <summary>
        /// Number of copies, held between 1 and 5 by AddPrintCount and RemovePrintCount; ClearCache
        /// sets it to 1.
        /// </summary>
        public int PrintCount
        {
            get { return _printCount; }
            set
            {
                _printCount = value;
                OnPropertyChanged(nameof(PrintCount));
            }
        }

        private int _remainCaptureCount = 0;

        public int RemainCaptureCount
        {
            get { return _remainCaptureCount; }
            set
            {
                _remainCaptureCount = value;
                // Also derives the counter text and its visibility: 4 gives "4/9" and the counter
                // stays visible, while 9 or more hides it, since a series has at most nine shots.
                RemainCaptureCountText = _remainCaptureCount.ToString() + "/9";

                if (_remainCaptureCount >= 9)
                    RemainCaptureCountVisiable = Visibility.Collapsed;
                else
                    RemainCaptureCountVisiable = Visibility.Visible;

                OnPropertyChanged(nameof(RemainCaptureCount));
            }
        }

        private string _remainCaptureCountText = string.Empty;

        public string RemainCaptureCountText
        {
            get { return _remainCaptureCountText; }
            set
            {
                _remainCaptureCountText = value;
                OnPropertyChanged(nameof(RemainCaptureCountText));
            }
        }

        private int _blurRadius = 0;

        /// <summary>
        /// Blur behind modal popups: 10 while one is open, 0 otherwise.
        /// </summary>
        public int BlurRadius
        {
            get { return _blurRadius; }
            set
            {
                _blurRadius = value;
                OnPropertyChanged(nameof(BlurRadius));
            }
        }

        public int _remainCaptureTime = 0;

        /// <summary>
        /// Per-shot countdown written by TakePicture's worker thread: 5, 4, 3, 2, 1, each held for
        /// 700 ms, then 0 when the inner loop exits, and reset to 5 when the series ends.
        /// </summary>
        public int RemainCaptureTime
        {
            get { return _remainCaptureTime; }
            set
            {
                _remainCaptureTime = value;
                OnPropertyChanged(nameof(RemainCaptureTime));
            }
        }


        public int _remainTime = 120;

        public int RemainTime
        {
            get { return _remainTime; }
            set
            {
                _remainTime = value;
                OnPropertyChanged(nameof(RemainTime));
            }
        }

        private WriteableBitmap _liveView;

        /// <summary>
        /// Latest live frame. Both live-view callbacks store a frozen WriteableBitmap, which is why
        /// they can assign it from a camera thread; null clears the feed.
        /// </summary>
        public WriteableBitmap LiveView
        {
            get { return _liveView; }
            set
            {
                _liveView = value;
                OnPropertyChanged(nameof(LiveView));
            }
        }

        private BitmapImage _preview;

        /// <summary>
        /// Rendered layout from GeneratePreview, built through a PNG stream and frozen so the
        /// worker threads that run GeneratePreview can assign it.
        /// </summary>
        public BitmapImage Preview
        {
            get { return _preview; }
            set
            {
                _preview = value;
                OnPropertyChanged(nameof(Preview));
            }
        }

        private BitmapImage _printQR;

        /// <summary>
        /// QR image for the print: taken from the renderer's QR in GeneratePrint, or built from
        /// OrginalImageID at 130×130 for pass photos in GeneratePreview.
        /// </summary>
        public BitmapImage PrintQR
        {
            get { return _printQR; }
            set
            {
                _printQR = value;
                OnPropertyChanged(nameof(PrintQR));
            }
        }

        private Bitmap _previewPrintImage;

        /// <summary>
        /// GDI+ copy of the last successful preview result, kept alongside the WPF Preview image.
        /// </summary>
        public Bitmap PreviewPrintImage
        {
            get { return _previewPrintImage; }
            set
            {
                _previewPrintImage = value;
                OnPropertyChanged(nameof(PreviewPrintImage));
            }
        }

        private Bitmap _orginalPrintImage;

        /// <summary>
        /// GDI+ copy of the final print image. GeneratePrint clears it first and sets it only on
        /// success; for pass photos GeneratePreview sets it instead.
        /// </summary>
        public Bitmap OrginalPrintImage
        {
            get { return _orginalPrintImage; }
            set
            {
                _orginalPrintImage = value;
                OnPropertyChanged(nameof(OrginalPrintImage));
            }
        }

        private string _orginalPrintImagePath;

        /// <summary>
        /// File the final render is written to (the request's OutputPath) and the file
        /// UploadImageAsync reads. It gets a new GUID name under LocalApplicationData\SelfUI\Print
        /// on each GeneratePrint call and on each pass-photo preview.
        /// </summary>
        public string OrginalPrintImagePath
        {
            get { return _orginalPrintImagePath; }
            set
            {
                _orginalPrintImagePath = value;
                OnPropertyChanged(nameof(OrginalPrintImagePath));
            }
        }

        private Guid _orginalImageID;

        /// <summary>
        /// ID of the final image; GeneratePrint passes it to the renderer, and InsertPrintedLog
        /// stores it. The pass-photo QR is also built from it.
        /// </summary>
        public Guid OrginalImageID
        {
            get { return _orginalImageID; }
            set
            {
                _orginalImageID = value;
                OnPropertyChanged(nameof(OrginalImageID));
            }
        }

        private string _shiftedPrintImagePath;

        /// <summary>
        /// Second GUID-named file in the print folder, renewed together with OrginalPrintImagePath.
        /// </summary>
        public string ShiftedPrintImagePath
        {
            get { return _shiftedPrintImagePath; }
            set
            {
                _shiftedPrintImagePath = value;
                OnPropertyChanged(nameof(ShiftedPrintImagePath));
            }
        }

        private Visibility _helloVisiable;

        public Visibility HelloVisiable
        {
            get { return _helloVisiable; }
            set
            {
                _helloVisiable = value;
                OnPropertyChanged(nameof(HelloVisiable));
            }
        }

        private Visibility _discountVisiable;

        public Visibility DiscountVisiable
        {
            get { return _discountVisiable; }
            set
            {
                _discountVisiable = value;
                OnPropertyChanged(nameof(DiscountVisiable));
            }
        }

        private Visibility _palleteTitleVisiable = Visibility.Visible;

        public Visibility PalleteTitleVisiable
        {
            get { return _palleteTitleVisiable; }
            set
            {
                _palleteTitleVisiable = value;
                OnPropertyChanged(nameof(PalleteTitleVisiable));
            }
        }

        private Visibility _themeTitleVisiable = Visibility.Visible;

        public Visibility ThemeTitleVisiable
        {
            get { return _themeTitleVisiable; }
            set
            {
                _themeTitleVisiable = value;
                OnPropertyChanged(nameof(ThemeTitleVisiable));
            }
        }

        private Visibility _stickerTitleVisiable = Visibility.Visible;

        public Visibility StickerTitleVisiable
        {
            get { return _stickerTitleVisiable; }
            set
            {
                _stickerTitleVisiable = value;
                OnPropertyChanged(nameof(StickerTitleVisiable));
            }
        }

        private Visibility _remainCaptureCountVisiable = Visibility.Visible;

        public Visibility RemainCaptureCountVisiable
        {
            get { return _remainCaptureCountVisiable; }
            set
            {
                _remainCaptureCountVisiable = value;
                OnPropertyChanged(nameof(RemainCaptureCountVisiable));
            }
        }

        private Visibility _palleteVisiable = Visibility.Visible;

        /// <summary>
        /// Panels behind the three tabs; after any Show* call exactly one is Visible. The defaults
        /// start on the palette panel.
        /// </summary>
        public Visibility PalleteVisiable
        {
            get { return _palleteVisiable; }
            set
            {
                _palleteVisiable = value;
                OnPropertyChanged(nameof(PalleteVisiable));
            }
        }

        private Visibility _themeVisiable = Visibility.Hidden;

        public Visibility ThemeVisiable
        {
            get { return _themeVisiable; }
            set
            {
                _themeVisiable = value;
                OnPropertyChanged(nameof(ThemeVisiable));
            }
        }

        private Visibility _stickerVisiable = Visibility.Hidden;

        public Visibility StickerVisiable
        {
            get { return _stickerVisiable; }
            set
            {
                _stickerVisiable = value;
                OnPropertyChanged(nameof(StickerVisiable));
            }
        }

        private Visibility _bioContinueVisiable;

        public Visibility BioContinueVisiable
        {
            get { return _bioContinueVisiable; }
            set
            {
                // BioMouseCursor3 follows this value, so the continue hint shows exactly when the
                // continue button does.
                _bioContinueVisiable = value;

                if (_bioContinueVisiable == Visibility.Visible)
                    BioMouseCursor3 = Visibility.Visible;
                else
                    BioMouseCursor3 = Visibility.Hidden;
                OnPropertyChanged(nameof(BioContinueVisiable));
            }
        }

        private Visibility _bioMouseCursor1 = Visibility.Visible;

        /// <summary>
        /// First of three step hints on the biometric page; the Destination setter describes which
        /// step each one marks.
        /// </summary>
        public Visibility BioMouseCursor1
        {
            get { return _bioMouseCursor1; }
            set
            {
                _bioMouseCursor1 = value;
                OnPropertyChanged(nameof(BioMouseCursor1));
            }
        }

        private Visibility _bioMouseCursor2 = Visibility.Hidden;

        public Visibility BioMouseCursor2
        {
            get { return _bioMouseCursor2; }
            set
            {
                _bioMouseCursor2 = value;
                OnPropertyChanged(nameof(BioMouseCursor2));
            }
        }

        private Visibility _bioMouseCursor3 = Visibility.Hidden;

        public Visibility BioMouseCursor3
        {
            get { return _bioMouseCursor3; }
            set
            {
                _bioMouseCursor3 = value;
                OnPropertyChanged(nameof(BioMouseCursor3));
            }
        }

        private Visibility _overlayVisible = Visibility.Visible;

        /// <summary>
        /// Set per menu type by ShowOverLays when the camera page opens; ClearCache collapses it.
        /// </summary>
        public Visibility OverlayVisible
        {
            get { return _overlayVisible; }
            set
            {
                _overlayVisible = value;
                OnPropertyChanged(nameof(OverlayVisible));
            }
        }

        private Visibility _captureTimeVisiable = Visibility.Hidden;

        /// <summary>
        /// Countdown badge during a series; the SDK path hides it just before each shot, and both
        /// paths hide it when the series ends.
        /// </summary>
        public Visibility CaptureTimeVisiable
        {
            get { return _captureTimeVisiable; }
            set
            {
                _captureTimeVisiable = value;
                OnPropertyChanged(nameof(CaptureTimeVisiable));
            }
        }

        private Visibility _printVisiable = Visibility.Hidden;

        /// <summary>
        /// Print button: shown when the number of selected photos equals the menu's cap
        /// (SelectCaptured) or when a pass photo renders, and hidden at the start of a series and
        /// on failed previews.
        /// </summary>
        public Visibility PrintVisiable
        {
            get { return _printVisiable; }
            set
            {
                _printVisiable = value;
                OnPropertyChanged(nameof(PrintVisiable));
            }
        }

        private Visibility _remainTimeVisiable = Visibility.Hidden;

        public Visibility RemainTimeVisiable
        {
            get { return _remainTimeVisiable; }
            set
            {
                _remainTimeVisiable = value;
                OnPropertyChanged(nameof(RemainTimeVisiable));
            }
        }

        private Visibility _filterVisiable = Visibility.Collapsed;

        /// <summary>
        /// Filter strip; within this class only Instance_OnSnapshot shows it, after the ninth
        /// frame-based photo.
        /// </summary>
        public Visibility FilterVisiable
        {
            get { return _filterVisiable; }
            set
            {
                _filterVisiable = value;
                OnPropertyChanged(nameof(FilterVisiable));
            }
        }

        private Visibility _advicePoseVisiable = Visibility.Collapsed;

        /// <summary>
        /// This and SelectionVisiable are driven by the CaptureButtonEnable setter and always hold
        /// opposite states after it runs.
        /// </summary>
        public Visibility AdvicePoseVisiable
        {
            get { return _advicePoseVisiable; }
            set
            {
                _advicePoseVisiable = value;
                OnPropertyChanged(nameof(AdvicePoseVisiable));
            }
        }

        private Visibility _selectionVisiable = Visibility.Collapsed;

        public Visibility SelectionVisiable
        {
            get { return _selectionVisiable; }
            set
            {
                _selectionVisiable = value;
                OnPropertyChanged(nameof(SelectionVisiable));
            }
        }

        public ICommand SelectCapturedCommand { get; set; }
        public ICommand AddPrintCountCommand { get; set; }
        public ICommand RemovePrintCountCommand { get; set; }
        public ICommand NextMenuPageCommand { get; set; }
        public ICommand PreviousMenuPageCommand { get; set; }
        public ICommand PreviousZennozaPageCommand { get; set; }
        public ICommand NextBiometricPageCommand { get; set; }
        public ICommand PreviousBiometricPageCommand { get; set; }
        public ICommand NextDiscountPageCommand { get; set; }
        public ICommand NextPaymentPageCommand { get; set; }
        public ICommand PreviousPaymentPageCommand { get; set; }
        public ICommand NextCashPageCommand { get; set; }
        public ICommand PreviousCashPageCommand { get; set; }
        public ICommand NextPosPageCommand { get; set; }
        public ICommand PreviousPosPageCommand { get; set; }
        public ICommand NextQRPageCommand { get; set; }
        public ICommand PreviousQRPageCommand { get; set; }
        public ICommand NextVPosPageCommand { get; set; }
        public ICommand PreviousVPosPageCommand { get; set; }
        public ICommand PreviousBarcodePageCommand { get; set; }
        public ICommand NextCameraPageCommand { get; set; }
        public ICommand PreviousCameraPageCommand { get; set; }
        public ICommand SelectLanguageCommand { get; set; }
        public ICommand SelectPaperCommand { get; set; }
        public ICommand SelectPaymentCommand { get; set; }
        public ICommand OpenSourcePopupCommand { get; set; }
        public ICommand OpenDestinationPopupCommand { get; set; }
        public ICommand OpenDocumentPopupCommand { get; set; }
        public ICommand ShowPalleteCommand { get; set; }
        public ICommand ShowThemeCommand { get; set; }
        public ICommand ShowStickerCommand { get; set; }
        public ICommand SelectPalleteCommand { get; set; }
        public ICommand SelectThemeCommand { get; set; }
        public ICommand SelectStickerCommand { get; set; }
        public ICommand SelectFilterCommand { get; set; }
        public ICommand TakePictureCommand { get; set; }
        public ICommand OpenCapturedPopupCommand { get; set; }

        // Private
        // Common
        [LogAspect]
        private void AddPrintCount()
        {
            try
            {
                // The count is clamped after the change, so at 5 a click briefly sets 6 and then 5
                // again, and the price is recomputed either way.
                Player.Play(SOUND_TYPE.CLICK);
                PrintCount++;
                if (PrintCount > 5)
                    PrintCount = 5;
                // Price is always DefaultPrice times the count, never derived from the old Price,
                // so repeated clicks do not compound: DefaultPrice 40 with count 3 gives 120. A
                // null Paper throws here and is only logged, after PrintCount has already changed.
                Paper.Price = Paper.DefaultPrice * PrintCount;
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in AddPrintCount: " + exc.Message);
            }
        }

        [LogAspect]
        private void RemovePrintCount()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                PrintCount--;
                // Lower bound 1: at count 1 a click gives 0, then 1 again, leaving Price equal to
                // DefaultPrice.
                if (PrintCount < 1)
                    PrintCount = 1;
                Paper.Price = Paper.DefaultPrice * PrintCount;
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in RemovePrintCount: " + exc.Message);
            }
        }

        [LogAspect]
        public void NextMenuPage()
        {
            try
            {
                // Pass-photo menus need a destination country and a document; the biometric page
                // is shown only when a list offers more than one entry, and a single-entry list is
                // filled in automatically.
                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                {
                    // Both lists have choices: clear both and start the hint at the destination.
                    // Lists with a count of 0 match none of the four branches, and the page stays
                    // where it is.
                    if (Menu.Countries.Count > 1 && Menu.Documents.Count > 1)
                    {
                        Destination = null;
                        Document = null;
                        BioContinueVisiable = Visibility.Hidden;
                        BioMouseCursor1 = Visibility.Visible;
                        BioMouseCursor2 = Visibility.Hidden;
                        CurrentPage = new BiometricPage();
                    }
                    else if (Menu.Countries.Count == 1 && Menu.Documents.Count == 1)
                    {
                        // One country and one document: both are set and the biometric page is
                        // skipped.
                        Destination = Menu.Countries.First();
                        Document = Menu.Documents.First();
                        CurrentPage = new PaymentPage();
                    }
                    else if (Menu.Countries.Count > 1 && Menu.Documents.Count == 1)
                    {
                        // Only the country is open: the single document is set and the hint starts
                        // at the destination.
                        Destination = null;
                        Document = Menu.Documents.First();
                        BioContinueVisiable = Visibility.Hidden;
                        BioMouseCursor1 = Visibility.Visible;
                        BioMouseCursor2 = Visibility.Hidden;
                        CurrentPage = new BiometricPage();
                    }
                    else if (Menu.Countries.Count == 1 && Menu.Documents.Count > 1)
                    {
                        // Only the document is open: the single country is set and the hint starts
                        // at the document choice.
                        Destination = Menu.Countries.First();
                        Document = null;
                        BioContinueVisiable = Visibility.Hidden;
                        BioMouseCursor1 = Visibility.Hidden;
                        BioMouseCursor2 = Visibility.Visible;
                        CurrentPage = new BiometricPage();
                    }
                }
                else
                {
                    // Every other menu type goes straight to the payment page.
                    CurrentPage = new PaymentPage();
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in NextMenuPage: " + exc.Message);
            }
        }

        // ZennoZa Page
        [LogAspect]
        private void PreviousZennozaPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                CurrentPage = new MenuPage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in PreviousZennozaPage: " + exc.Message);
            }
        }

        // Biometric Page
        [LogAspect]
        private void NextBiometricPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // The price of the menu's first paper decides whether payment is needed: above 0
                // the payment page follows, otherwise NextBarcodePage starts the camera session at
                // once. An empty Papers list throws and is only logged.
                if (Menu.Papers.First().Price > 0)
                    CurrentPage = new PaymentPage();
                else
                    NextBarcodePage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in NextBiometricPage: " + exc.Message);
            }
        }

        [LogAspect]
        private void PreviousBiometricPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // Returning to the menu resets the biometric choices through ClearCache in the
                // CurrentPage setter.
                CurrentPage = new MenuPage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in PreviousBiometricPage: " + exc.Message);
            }
        }

        // Payment Page
        [LogAspect]
        private void NextPaymentPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // Every entry into a payment method restarts the accounting: nothing paid, no
                // discount, the full Paper.Price due. Paper and Payment must be set, or the method
                // throws and only logs.
                Paid = 0;
                Discount = 0;
                Remain = Paper.Price;
                switch (Payment.Type)
                {
                    case PAYMENT_TYPES.CASH:
                        CurrentPage = new CashPage();
                        break;
                    case PAYMENT_TYPES.POS:
                        // Card, QR and virtual POS payments need the network; when CheckInternet
                        // fails the user stays on the payment page.
                        if (DatabaseHandler.CheckInternet())
                        {
                            // The device's terminal model picks the card page; a POS type other
                            // than the two checked leaves the page unchanged.
                            if (Device.PosType == POS_TYPES.HUGIN)
                                CurrentPage = new PosPage();
                            if (Device.PosType == POS_TYPES.PAVO)
                                CurrentPage = new PavoPage();
                        }
                        break;
                    case PAYMENT_TYPES.QR:
                        if (DatabaseHandler.CheckInternet())
                            CurrentPage = new QRPage();
                        break;
                    case PAYMENT_TYPES.VPOS:
                        if (DatabaseHandler.CheckInternet())
                            CurrentPage = new VPosPage();
                        break;
                    // These two types, like any type not listed, do not navigate from here.
                    case PAYMENT_TYPES.FLASK:
                    case PAYMENT_TYPES.IRAQ:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in NextPaymentPage: " + exc.Message);
            }
        }

        [LogAspect]
        private void PreviousPaymentPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // Goes back to the biometric page only when NextMenuPage would have shown it, that
                // is when more than one country or document exists; otherwise back to the menu,
                // which resets the session.
                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                {
                    if (Menu.Countries.Count > 1 || Menu.Documents.Count > 1)
                        CurrentPage = new BiometricPage();
                    else
                        CurrentPage = new MenuPage();
                }
                else
                {
                    CurrentPage = new MenuPage();
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in PreviousPaymentPage: " + exc.Message);
            }
        }

        // Cash Page
        [LogAspect]
        private void NextCashPage()
        {
            try
            {
                // The barcode is consumed only here, after payment; a null or inactive barcode is
                // left alone.
                if (Barcode != null && Barcode.IsActive == 1)
                    DatabaseHandler.UseBarcode(Barcode.Id);

                // Pass photos use their own camera page. Other menus render the preview at once on
                // this thread, in addition to the render the CameraPage setter already started for
                // its default selection.
                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    CurrentPage = new BiometricCameraPage();
                else
                {
                    CurrentPage = new CameraPage();
                    GeneratePreview();
                }

                // Opens the camera and lights on the calling thread, including a 250 ms wait.
                // Usage is recorded whatever OpenSession returns.
                OpenSession();
                DatabaseHandler.AddMenuUsage(Device.Id, Menu.Name);
                // Destination must be set for pass photos, or this call throws after the page,
                // session and menu usage are already done.
                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    DatabaseHandler.AddCountryUsage(Device.Id, Destination.CountryCode);
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in NextCashPage: " + exc.Message);
            }
        }

        [LogAspect]
        private void PreviousCashPage()
        {
            try
            {
                // While the cancel dialog is open the countdown display is off and the background
                // blurred; both are restored before the result is checked.
                Player.Play(SOUND_TYPE.CLICK);
                IsRemainTimeEnable = false;
                BlurRadius = 10;

                var popup = new CancelPaymentPopup(PAYMENT_TYPES.CASH);
                var popup_result = popup.ShowDialog();
                IsRemainTimeEnable = true;
                BlurRadius = 0;

                // ShowDialog returns bool?; only an explicit true returns to the menu (and so
                // resets the session), while false or null keeps the user on the cash page.
                if (popup_result == true)
                    CurrentPage = new MenuPage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in PreviousCashPage: " + exc.Message);
            }
        }

        // Pos Page
        [LogAspect]
        public void NextPosPage()
        {
            try
            {
                // Same sequence as NextCashPage. PaymentHandler calls this on the UI thread after
                // a successful card payment, once the accept popup has closed.
                if (Barcode != null && Barcode.IsActive == 1)
                    DatabaseHandler.UseBarcode(Barcode.Id);

                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    CurrentPage = new BiometricCameraPage();
                else
                {
                    CurrentPage = new CameraPage();
                    GeneratePreview();
                }

                OpenSession();
                DatabaseHandler.AddMenuUsage(Device.Id, Menu.Name);
                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    DatabaseHandler.AddCountryUsage(Device.Id, Destination.CountryCode);
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in NextPosPage: " + exc.Message);
            }
        }

        [LogAspect]
        private void PreviousPosPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                IsRemainTimeEnable = false;
                BlurRadius = 10;

                // Same cancel flow as the cash page; the popup is told the payment type so it can
                // treat the card payment.
                var popup = new CancelPaymentPopup(PAYMENT_TYPES.POS);
                var popup_result = popup.ShowDialog();
                IsRemainTimeEnable = true;
                BlurRadius = 0;

                if (popup_result == true)
                    CurrentPage = new MenuPage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in PreviousPosPage: " + exc.Message);
            }
        }


        // QR Page
        [LogAspect]
        public void NextQRPage()
        {
            try
            {
                // Same sequence as NextCashPage, for the QR payment path.
                if (Barcode != null && Barcode.IsActive == 1)
                    DatabaseHandler.UseBarcode(Barcode.Id);

                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    CurrentPage = new BiometricCameraPage();
                else
                {
                    CurrentPage = new CameraPage();
                    GeneratePreview();
                }

                OpenSession();
                DatabaseHandler.AddMenuUsage(Device.Id, Menu.Name);
                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    DatabaseHandler.AddCountryUsage(Device.Id, Destination.CountryCode);
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in NextQRPage: " + exc.Message);
            }
        }

        [LogAspect]
        private void PreviousQRPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                IsRemainTimeEnable = false;
                BlurRadius = 10;

                // Same cancel flow as the cash page, for QR payments.
                var popup = new CancelPaymentPopup(PAYMENT_TYPES.QR);
                var popup_result = popup.ShowDialog();
                IsRemainTimeEnable = true;
                BlurRadius = 0;

                if (popup_result == true)
                    CurrentPage = new MenuPage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in PreviousQRPage: " + exc.Message);
            }
        }


        // VPOS Page
        [LogAspect]
        public void NextVPosPage()
        {
            try
            {
                // Same sequence as NextCashPage, for the virtual POS path.
                if (Barcode != null && Barcode.IsActive == 1)
                    DatabaseHandler.UseBarcode(Barcode.Id);

                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    CurrentPage = new BiometricCameraPage();
                else
                {
                    CurrentPage = new CameraPage();
                    GeneratePreview();
                }

                OpenSession();
                DatabaseHandler.AddMenuUsage(Device.Id, Menu.Name);
                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    DatabaseHandler.AddCountryUsage(Device.Id, Destination.CountryCode);
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in NextQRPage: " + exc.Message);
            }
        }

        [LogAspect]
        private void PreviousVPosPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                IsRemainTimeEnable = false;
                BlurRadius = 10;

                // Same cancel flow as the cash page, for virtual POS payments.
                var popup = new CancelPaymentPopup(PAYMENT_TYPES.VPOS);
                var popup_result = popup.ShowDialog();
                IsRemainTimeEnable = true;
                BlurRadius = 0;

                if (popup_result == true)
                    CurrentPage = new MenuPage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in PreviousQRPage: " + exc.Message);
            }
        }

        // Barcode Page
        [LogAspect]
        public void NextBarcodePage()
        {
            try
            {
                // Same sequence as NextCashPage; NextBiometricPage calls it directly when the
                // first paper is free.
                if (Barcode != null && Barcode.IsActive == 1)
                    DatabaseHandler.UseBarcode(Barcode.Id);

                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    CurrentPage = new BiometricCameraPage();
                else
                {
                    CurrentPage = new CameraPage();
                    GeneratePreview();
                }

                OpenSession();
                DatabaseHandler.AddMenuUsage(Device.Id, Menu.Name);
                if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    DatabaseHandler.AddCountryUsage(Device.Id, Destination.CountryCode);
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in NextBarcodePage: " + exc.Message);
            }
        }

        [LogAspect]
        private void PreviousBarcodePage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);

                // Payment state is reset before leaving; the MenuPage setter then runs ClearCache,
                // which resets it again together with the rest of the session.
                Payment = null;
                Paid = 0;
                Remain = Paper.Price;
                Discount = 0;

                CurrentPage = new MenuPage();

                // Logs the resulting page type to trace navigation.
                LogHandler.Log("CurrentPage set to: " + CurrentPage.GetType().Name);
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in PreviousBarcodePage: " + exc.Message);
            }
        }

        // Camera Page
        [LogAspect]
        public void NextCameraPage()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // Finishing on the camera page returns to the menu, whose setter resets the
                // session through ClearCache.
                CurrentPage = new MenuPage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in NextCameraPage: " + exc.Message);
            }
        }

        // Common methods
        [LogAspect]
        private void SelectPaper(PaperModel selectedPaper)
        {
            try
            {
                if (selectedPaper == null)
                    return;

                // Looks the paper up in the current menu by Count, so the stored Paper is the
                // menu's own instance, whose Price AddPrintCount changes and ClearCache resets. If
                // no paper has that Count, Paper becomes null.
                if (selectedPaper != null)
                    Paper = Menu.Papers.FirstOrDefault(f => f.Count == selectedPaper.Count);

                // Choosing paper always leads to the payment page, even when the lookup found
                // nothing.
                CurrentPage = new PaymentPage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in SelectPaper: " + exc.Message);
            }
        }

        [LogAspect]
        private void SelectPayment(PaymentModel selectedPayment)
        {
            try
            {
                // The click plays before the null guard, so even a null parameter makes a sound.
                Player.Play(SOUND_TYPE.CLICK);
                if (selectedPayment == null)
                    return;

                // Matched by Type in Menu.Payments. If the menu has no such type, Payment becomes
                // null and NextPaymentPage throws and logs; NextPaymentPage also plays a second
                // click.
                if (selectedPayment != null)
                    Payment = Menu.Payments.FirstOrDefault(f => f.Type == selectedPayment.Type);

                NextPaymentPage();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in SelectPayment: " + exc.Message);
            }
        }

        // Language
        [LogAspect]
        private void SelectLanguage(LanguageModel selectLanguage)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                if (selectLanguage == null)
                    return;

                // Stored on Device so that the MenuPage setter re-applies this language on every
                // return to the menu.
                Device.Language = selectLanguage;
                LanguageViewModel.Instance.CurrentLanguage = Device.Language.LanguageCode;
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in SelectLanguage: " + exc.Message);
            }
        }

        // Select Captured
        [LogAspect]
        private int? FindFirstEmptySlot(int slotCount)
        {
            // Collects the slots held by selected photos and returns the lowest free index below
            // slotCount, or null when all are taken. Example: slotCount 4 with slots 0 and 2 used
            // returns 1; with 0 to 3 used it returns null.
            var usedSlots = new HashSet<int>(
                Captureds
                    .Where(c => c.IsSelected && c.SlotIndex.HasValue)
                    .Select(c => c.SlotIndex.Value)
            );

            for (int i = 0; i < slotCount; i++)
            {
                if (!usedSlots.Contains(i))
                    return i;
            }

            return null;
        }

        // SelectCaptured
        [LogAspect]
        private void SelectCaptured(CapturedModel selectCaptured)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // Photos are matched by Path, so the parameter only needs the same path as an item
                // in Captureds. A null parameter throws here and is logged.
                var found = Captureds.FirstOrDefault(f => f.Path == selectCaptured.Path);
                if (found == null)
                    return;

                var threasHolds = GetThreasHolds();
                // The cap per menu type comes from GetThreasHolds; a type not listed there allows
                // 6.
                if (!threasHolds.TryGetValue(Menu.Type, out int max)) max = 6;

                int selectedCount = Captureds.Count(f => f.IsSelected);

                // Clicking a selected photo frees its slot, and the next pick reuses the lowest
                // free slot: with slots 0, 1 and 2 taken and slot 1 freed, the next pick gets 1.
                if (found.IsSelected)
                {
                    if (found.SlotIndex.HasValue)
                        found.SlotIndex = null;

                    found.IsSelected = false;
                }
                else
                {
                    // A new pick is refused at the cap. FindFirstEmptySlot returning null guards
                    // the same state from the slot side.
                    if (selectedCount >= max)
                        return;

                    var slotIndex = FindFirstEmptySlot(max);
                    if (slotIndex == null)
                        return;

                    found.IsSelected = true;
                    found.IsPreview = false;
                    found.SlotIndex = slotIndex.Value;
                }

                selectedCount = Captureds.Count(f => f.IsSelected);
                // Print is offered only when the count equals the cap exactly: a four-slot layout
                // needs all four filled, and freeing one hides it again.
                PrintVisiable = selectedCount == max ? Visibility.Visible : Visibility.Hidden;

                // Renders on the calling thread, unlike the palette, theme, sticker and filter
                // selectors, which use Task.Run.
                GeneratePreview();
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in SelectCaptured: " + exc.Message);
            }
        }

        // Biometric
        [LogAspect]
        private void OpenSourcePopup()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // Shared popup pattern, also used by the next two methods: blur the background and
                // turn off the countdown display, block on the modal ShowDialog, then restore
                // both.
                BlurRadius = 10;
                IsRemainTimeEnable = false;
                var popup = new BiometricSourcePopup();
                popup.ShowDialog();
                BlurRadius = 0;
                IsRemainTimeEnable = true;
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in OpenSourcePopup: " + exc.Message);
            }
        }

        [LogAspect]
        private void OpenDestinationPopup()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                BlurRadius = 10;
                IsRemainTimeEnable = false;
                var popup = new BiometricDestinationPopup();
                popup.ShowDialog();
                BlurRadius = 0;
                IsRemainTimeEnable = true;
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in OpenDestinationPopup: " + exc.Message);
            }
        }

        [LogAspect]
        private void OpenDocumentPopup()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                BlurRadius = 10;
                IsRemainTimeEnable = false;
                var popup = new BiometricDocumentPopup();
                popup.ShowDialog();
                BlurRadius = 0;
                IsRemainTimeEnable = true;
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in OpenDocumentPopup: " + exc.Message);
            }
        }

        // Payment
        [LogAspect]
        public void OnStacked(object sender, double value)
        {
            try
            {
                // Each accepted amount is stored first, rounded to int by Convert.ToInt32. Remain
                // is then recomputed from Price, Paid and Discount and floored at 0, and the idle
                // time is refilled.
                DatabaseHandler.AddCash(Device.Id, Menu, Convert.ToInt32(value));
                Paid += value;
                Remain = Paper.Price - Paid - Discount;
                RemainTime = 60;
                if (Remain < 0)
                    Remain = 0;

                // Paid and Discount together must cover the price, as Remain shows. Only the amount
                // that crosses the price moves on, so a later note does not open the session again.
                if (Paid + Discount >= Paper.Price && Paid - value + Discount < Paper.Price)
                {
                    // Example with Price 100 and Discount 0: two notes of 50 give Paid 100, and
                    // the check sees 100 ≥ 100 and 50 < 100, so NextCashPage is queued once. A
                    // further note of 20 gives 120 ≥ 100, but 100 < 100 fails, so nothing is
                    // queued again. BeginInvoke runs the page change and session open on the UI
                    // thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { NextCashPage(); }));
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString(), false);
            }
        }

        // Hugin
        [LogAspect]
        public void Connected(object sender, EventArgs e)
        {
            try
            {
                // Records the connection on the handler; the first connection of this instance
                // also starts an end-of-day run.
                Manager.HuginHandlers.HuginHandler.IsConnected = true;
                if (!FirstPosEndOfDayCompleted)
                {
                    // The flag is set before the call, so even if EndOfDay throws it is not
                    // retried on later connections.
                    FirstPosEndOfDayCompleted = true;
                    System.Threading.Thread.Sleep(250);
                    Manager.HuginHandlers.HuginHandler.EndOfDay();
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString(), false);
            }
        }

        [LogAspect]
        public void EndOfDayCompleted(object sender, EventArgs e)
        {
            try
            {
                // Waits 250 ms after end of day, then disconnects from the terminal; Connected
                // will run again on the next connection.
                System.Threading.Thread.Sleep(250);
                Manager.HuginHandlers.HuginHandler.Disconnect();
                LogHandler.Log("End of day complated", false);
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString(), false);
            }
        }

        [LogAspect]
        public void ExceptionHandler(object sender, Manager.HuginHandlers.ExceptionModel e)
        {
            // Terminal exceptions are only logged; PosPaymentSuccess is not changed here.
            LogHandler.Log("Pos Exception occurred: " + e.Exception);
        }

        [LogAspect]
        public void PaymentHandler(object sender, Manager.HuginHandlers.HuginPaymentResult e)
        {
            try
            {
                var message =
                    $"PayResult: {e.PayResult}{Environment.NewLine}" +
                    $"Card: {e.Card}{Environment.NewLine}" +
                    $"TerminalId: {e.TerminalId}{Environment.NewLine}" +
                    $"BatchNo: {e.BatchNo}{Environment.NewLine}" +
                    $"StanNo: {e.StanNo}{Environment.NewLine}" +
                    $"AuthorizationCode: {e.AuthorizationCode}{Environment.NewLine}" +
                    $"Date: {e.Date}{Environment.NewLine}" +
                    $"Time: {e.Time}{Environment.NewLine}" +
                    $"ReferenceNo: {e.ReferanceNo}{Environment.NewLine}" +
                    $"MerchantId: {e.MerchantId}{Environment.NewLine}" +
                    $"AcquirerId: {e.AcquirerId}{Environment.NewLine}" +
                    $"PaymentType: {e.PaymentType}";

                if (e.IsSuccess)
                {
                    // The amount stored is Price minus Discount cast to int, which drops any
                    // fraction: 149.90 is stored as 149.
                    DatabaseHandler.AddCreditCard(Device.Id, Menu, (int)(Paper.Price - Discount), e.Card, e.TerminalId, e.BatchNo, e.AuthorizationCode, e.Date, e.Time, e.ReferanceNo, e.MerchantId, e.AcquirerId, e.PaymentType);
                    PosPaymentSuccess = true;

                    // The accept popup and NextPosPage run on the UI thread in that order, so the
                    // camera session opens only after the user closes the popup.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BlurRadius = 10;
                        IsRemainTimeEnable = false;
                        var popup = new AcceptPaymentPopup();
                        popup.ShowDialog();
                        BlurRadius = 0;
                        IsRemainTimeEnable = true;

                        NextPosPage();
                    }));
                }
                else
                {
                    PosPaymentSuccess = false;

                    // A failed payment shows the abort popup only while the card page is current;
                    // on any other page it is only recorded in PosPaymentSuccess.
                    if (CurrentPage is PosPage)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            BlurRadius = 10;
                            IsRemainTimeEnable = false;
                            var popup = new AbortPaymentPopup();
                            popup.ShowDialog();
                            BlurRadius = 0;
                            IsRemainTimeEnable = true;
                        }));
                    }
                }
            }
            catch (Exception exc)
            {
                // Any error while handling the result counts as a failed payment.
                PosPaymentSuccess = false;
                LogHandler.Log(exc.ToString(), false);
            }
        }

        [LogAspect]
        private void ShowPallete()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);

                // The three Show* methods switch tabs the same way: the active tab gets the
                // highlight colour, its panel becomes Visible and it is raised by 10, while the
                // other two are reset.
                PalleteUnderlineColor = "#F580C8";
                ThemeUnderlineColor = "#252627";
                StickerUnderlineColor = "#252627";

                PalleteVisiable = Visibility.Visible;
                ThemeVisiable = Visibility.Collapsed;
                StickerVisiable = Visibility.Collapsed;

                PalleteThickness = new Thickness(0, -10, 0, 0);
                ThemeThickness = new Thickness(0, 0, 0, 0);
                StickerThickness = new Thickness(0, 0, 0, 0);
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in ShowPallete: " + exc.Message);
            }
        }

        [LogAspect]
        private void ShowTheme()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);

                PalleteUnderlineColor = "#252627";
                ThemeUnderlineColor = "#F580C8";
                StickerUnderlineColor = "#252627";

                PalleteVisiable = Visibility.Collapsed;
                ThemeVisiable = Visibility.Visible;
                StickerVisiable = Visibility.Collapsed;

                PalleteThickness = new Thickness(0, 0, 0, 0);
                ThemeThickness = new Thickness(0, -10, 0, 0);
                StickerThickness = new Thickness(0, 0, 0, 0);
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in ShowTheme: " + exc.Message);
            }
        }

        [LogAspect]
        private void ShowSticker()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);

                PalleteUnderlineColor = "#252627";
                ThemeUnderlineColor = "#252627";
                StickerUnderlineColor = "#F580C8";

                PalleteVisiable = Visibility.Collapsed;
                ThemeVisiable = Visibility.Collapsed;
                StickerVisiable = Visibility.Visible;

                PalleteThickness = new Thickness(0, 0, 0, 0);
                ThemeThickness = new Thickness(0, 0, 0, 0);
                StickerThickness = new Thickness(0, -10, 0, 0);
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in ShowSticker: " + exc.Message);
            }
        }

        [LogAspect]
        private void ShowOverLays()
        {
            try
            {
                // Only the listed layout types draw an overlay on the live view; the remaining
                // types and any unknown type keep it collapsed.
                switch (Menu.Type)
                {
                    case MENU_TYPES.PHOTOROLL:
                    case MENU_TYPES.FILMARK:
                    case MENU_TYPES.RETROFILM:
                    case MENU_TYPES.CARIBOU_STYLE:
                    case MENU_TYPES.BURGER_KING:
                    case MENU_TYPES.LEGO:
                    case MENU_TYPES.FILMARK_SINGLE:
                        OverlayVisible = Visibility.Visible;
                        break;
                    case MENU_TYPES.POLACARD:
                    case MENU_TYPES.PASSPHOTO:
                    case MENU_TYPES.FOURCUT:
                        OverlayVisible = Visibility.Collapsed;
                        break;
                    default:
                        OverlayVisible = Visibility.Collapsed;
                        break;
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in ShowOverLays: " + exc.Message);
            }
        }

        [LogAspect]
        private void SelectPallete(PalleteModel selectedPalette)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // Single selection by Background. All palettes are cleared before the lookup, so a
                // null parameter (which throws at the lookup) or a Background matching none leaves
                // no palette selected, and no preview is started.
                foreach (var pallet in Menu.Pallets)
                    pallet.IsSelected = false;

                var selectedPalleteModel = Menu.Pallets.FirstOrDefault(f => f.Background == selectedPalette.Background);
                if (selectedPalleteModel != null)
                {
                    selectedPalleteModel.IsSelected = true;
                    // The render runs on a worker thread so the click returns at once; quick
                    // successive clicks can start renders that overlap.
                    Task.Run(() =>
                    {
                        GeneratePreview();
                    });
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in SelectPallete: " + exc.Message);
            }
        }

        [LogAspect]
        private void SelectTheme(ThemeModel selectedTheme)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);

                // Clicking the theme that is already selected deselects it, except for LEGO,
                // BURGER_KING, CARIBOU_STYLE, FILMARK and FILMARK_SINGLE, where it stays selected.
                // For those menus a theme, once chosen, can be swapped but never cleared. Clicking
                // any other theme clears all themes first, so at most one is ever selected. A null
                // argument throws inside this lookup, and the catch only logs it.
                var selectedThemeModel = Menu.Themes.FirstOrDefault(f => f.Preview == selectedTheme.Preview && f.IsSelected);
                if (selectedThemeModel != null)
                {
                    if (Menu.Type != MENU_TYPES.LEGO && Menu.Type != MENU_TYPES.BURGER_KING && Menu.Type != MENU_TYPES.CARIBOU_STYLE && Menu.Type != MENU_TYPES.FILMARK && Menu.Type != MENU_TYPES.FILMARK_SINGLE)
                        selectedThemeModel.IsSelected = false;
                }
                else
                {
                    foreach (var theme in Menu.Themes)
                        theme.IsSelected = false;

                    // Matched by Preview; only the first theme with that Preview is selected.
                    var themeModel = Menu.Themes.FirstOrDefault(f => f.Preview == selectedTheme.Preview);
                    if (themeModel != null)
                    {
                        themeModel.IsSelected = true;
                    }
                }

                // Renders even when the click changed nothing, as when the kept theme is clicked
                // again on the menu types that never clear it.
                Task.Run(() =>
                {
                    GeneratePreview();
                });
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in SelectTheme: " + exc.Message);
            }
        }

        [LogAspect]
        private void SelectSticker(StickerModel selectedSticker)
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);

                // Toggle: a selected sticker with the same Sticker value is cleared without any
                // limit check.
                var selectedStickerModel = Menu.Stickers.FirstOrDefault(f => f.Sticker == selectedSticker.Sticker && f.IsSelected);
                if (selectedStickerModel != null)
                {
                    selectedStickerModel.IsSelected = false;
                }
                else
                {
                    int totalSelected = Menu.Stickers.Count(s => s.IsSelected);

                    // Per-type caps, the same numbers as GetThreasHolds but written separately
                    // here, so changing one does not change the other; types not listed, such as
                    // PASSPHOTO, have no cap. Example: POLACARD with 2 selected ignores a third
                    // pick and renders nothing.
                    if ((totalSelected >= 3 && Menu.Type == MENU_TYPES.PHOTOROLL) ||
                        (totalSelected >= 4 && Menu.Type == MENU_TYPES.FOURCUT) ||
                        (totalSelected >= 2 && Menu.Type == MENU_TYPES.POLACARD) ||
                        (totalSelected >= 3 && Menu.Type == MENU_TYPES.RETROFILM) ||
                        (totalSelected >= 3 && Menu.Type == MENU_TYPES.FILMARK) ||
                        (totalSelected >= 3 && Menu.Type == MENU_TYPES.FILMARK_SINGLE) ||
                        (totalSelected >= 3 && Menu.Type == MENU_TYPES.LEGO) ||
                        (totalSelected >= 3 && Menu.Type == MENU_TYPES.BURGER_KING) ||
                        (totalSelected >= 2 && Menu.Type == MENU_TYPES.CARIBOU_STYLE))
                    {
                        return;
                    }

                    var stickerModel = Menu.Stickers.FirstOrDefault(f => f.Sticker == selectedSticker.Sticker);
                    if (stickerModel != null) stickerModel.IsSelected = true;
                }

                Task.Run(() =>
                {
                    GeneratePreview();
                });
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in SelectSticker: " + exc.Message);
            }
        }

        [LogAspect]
        private void SelectFilter(FilterModel selectedFilter)
        {
            try
            {
                if (selectedFilter == null)
                    return;

                Player.Play(SOUND_TYPE.CLICK);
                // Single selection among FilterCaptureds. The parameter itself is marked, so it
                // must be one of those items for GeneratePreview's lookup to find it.
                foreach (var filter in FilterCaptureds)
                    filter.IsSelected = false;

                selectedFilter.IsSelected = true;

                Task.Run(() =>
                {
                    GeneratePreview();
                });
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in SelectFilter: " + exc.Message);
            }
        }

        // Camera
        [LogAspect]
        public bool OpenSession()
        {
            try
            {
                // EOSDigital camera branch: connect, then attach the download, live-view and state
                // handlers. A failed connect returns false before the lights or live view are
                // touched.
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    var connectResult = Manager.CameraHandlers.CanonCameraHandler.Instance.Connect();
                    if (!connectResult.Success)
                    {
                        LogHandler.Log(connectResult.Message, true);
                        return false;
                    }

                    // Handlers are attached on every successful call and detached only in
                    // CloseSession, so calling OpenSession twice without CloseSession makes each
                    // event run its handler twice.
                    Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera.DownloadReady += MainCamera_DownloadReady;
                    Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera.LiveViewUpdated += MainCamera_LiveViewUpdated;
                    Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera.StateChanged += MainCamera_StateChanged;

                    // Task.Delay(...).Wait() blocks the calling thread, which is the UI thread
                    // when the Next*Page methods call this.
                    Task.Delay(250).Wait();
                }

                // Frame-based camera branch: live frames and snapshots arrive as GDI+ bitmaps
                // through OnFrameReceived and OnSnapshot.
                if (Device.Camera.Type == CAMERA_TYPES.LOGITECH)
                {
                    var connectResult = Manager.CameraHandlers.LogitechCameraHandler.Instance.Connect();
                    if (!connectResult.Success)
                    {
                        LogHandler.Log(connectResult.Message, true);
                        return false;
                    }

                    Manager.CameraHandlers.LogitechCameraHandler.Instance.OnFrameReceived += Instance_OnFrameReceived;
                    Manager.CameraHandlers.LogitechCameraHandler.Instance.OnSnapshot += Instance_OnSnapshot;

                    Task.Delay(250).Wait();
                }

                // Lights go on before live view starts, for either camera type.
                OpenLight();
                StartLiveView();
                return true;
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString(), false);
                return false;
            }
        }

        [LogAspect]
        public void Settings()
        {
            try
            {
                // Only the Canon camera takes the booth's camera settings.
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                    Manager.CameraHandlers.CanonCameraHandler.Instance.Settings(Device.Camera.AEMode, Device.Camera.AvFNumber, Device.Camera.IsoMode, Device.Camera.WhiteBalanceMode, Device.Camera.ExposureCompMode, Device.Camera.ImageQualityMode, Device.Camera.PictureStyleMode);
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString());
            }
        }

        [LogAspect]
        public void CloseSession()
        {
            try
            {
                // Teardown runs in reverse of OpenSession: stop live view, lights off, wait 1 s,
                // detach handlers, disconnect; the caller is blocked for about 1.25 s plus the
                // device calls.
                Task.Delay(250).Wait();
                StopLiveView();
                CloseLight();
                Task.Delay(1000).Wait();

                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera.DownloadReady -= MainCamera_DownloadReady;
                    Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera.LiveViewUpdated -= MainCamera_LiveViewUpdated;
                    Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera.StateChanged -= MainCamera_StateChanged;

                    var disconnectResult = Manager.CameraHandlers.CanonCameraHandler.Instance.Disconnect();
                    // A failed disconnect is logged and ends the method; the handlers are already
                    // detached by then.
                    if (!disconnectResult.Success)
                    {
                        LogHandler.Log(disconnectResult.Message, false);
                        return;
                    }
                }

                if (Device.Camera.Type == CAMERA_TYPES.LOGITECH)
                {
                    Manager.CameraHandlers.LogitechCameraHandler.Instance.OnFrameReceived -= Instance_OnFrameReceived;
                    Manager.CameraHandlers.LogitechCameraHandler.Instance.OnSnapshot -= Instance_OnSnapshot;

                    var disconnectResult = Manager.CameraHandlers.LogitechCameraHandler.Instance.Disconnect();
                    if (!disconnectResult.Success)
                    {
                        LogHandler.Log(disconnectResult.Message, false);
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString(), false);
            }
        }

        [LogAspect]
        public void StartLiveView()
        {
            try
            {
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    // Reopens the session when the camera object is absent or its session is
                    // closed; OpenSession itself calls StartLiveView again after connecting.
                    if (Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera == null || !Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera.SessionOpen)
                        OpenSession();

                    var startResult = Manager.CameraHandlers.CanonCameraHandler.Instance.StartLiveView();
                    if (!startResult.Success)
                    {
                        LogHandler.Log(startResult.Message, false);
                        return;
                    }
                }

                if (Device.Camera.Type == CAMERA_TYPES.LOGITECH)
                {
                    var startResult = Manager.CameraHandlers.LogitechCameraHandler.Instance.StartLiveView();
                    if (!startResult.Success)
                    {
                        LogHandler.Log(startResult.Message, false);
                        return;
                    }
                }

                // Reached only when live view started. It re-enables capture, which also swaps the
                // overlays through the CaptureButtonEnable setter.
                CaptureButtonEnable = true;
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString(), false);
            }
        }

        [LogAspect]
        public void StopLiveView()
        {
            try
            {
                // On success the live frame is cleared and capture disabled; on failure both are
                // left as they were.
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    var stopResult = Manager.CameraHandlers.CanonCameraHandler.Instance.StopLiveView();
                    if (!stopResult.Success)
                    {
                        LogHandler.Log(stopResult.Message, false);
                        return;
                    }
                    LiveView = null;
                    CaptureButtonEnable = false;
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString(), false);
            }
        }

        [LogAspect]
        public void TakePicture()
        {
            try
            {
                // Prepares the SDK series on the calling thread: the previous photos and counter
                // are cleared, and Print, the live frame and the capture button are turned off.
                if (Device.Camera.Type == CAMERA_TYPES.CANON)
                {
                    Player.Play(SOUND_TYPE.CAMERA);
                    LiveViewInfoText = LanguageViewModel.Instance.Translate("LookAtCamera");
                    CaptureTimeVisiable = Visibility.Visible;
                    PrintVisiable = Visibility.Hidden;
                    Captureds.Clear();
                    RemainCaptureCount = 0;
                    LiveView = null;
                    CaptureButtonEnable = false;

                    // The series runs on a worker thread: 9 shots, or 1 for pass photos. Each shot
                    // refills the idle time and counts RemainCaptureTime from 5 down to 1 with 700
                    // ms per step, about 3.5 s, before the shutter.
                    Task.Run(() =>
                    {
                        int take_count = 9;
                        if (Menu.Type == MENU_TYPES.PASSPHOTO)
                            take_count = 1;

                        for (; take_count > 0; take_count--)
                        {
                            RemainTime = 60;
                            RemainCaptureTime = 5;
                            for (; RemainCaptureTime >= 1; RemainCaptureTime--)
                            {
                                Task.Delay(700).Wait();
                            }

                            CaptureTimeVisiable = Visibility.Hidden;

                            // The session can close mid-series, for example through a Shutdown
                            // event, so it is reopened before each shot.
                            if (Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera == null || !Manager.CameraHandlers.CanonCameraHandler.Instance.MainCamera.SessionOpen)
                                OpenSession();
                            // TakePhoto triggers the shot; the file is added to Captureds in
                            // MainCamera_DownloadReady, not here.
                            var captureResult = Manager.CameraHandlers.CanonCameraHandler.Instance.TakePhoto();
                            if (!captureResult.Success)
                            {
                                LogHandler.Log(captureResult.Message, false);
                                // The customer can start the series again.
                                CaptureButtonEnable = true;
                                return;
                            }

                            // A 1 s pause follows each shot before the badge shows again, so a
                            // 9-shot series takes roughly 9 × 4.5 s.
                            Task.Delay(1000).Wait();
                            CaptureTimeVisiable = Visibility.Visible;
                        }
                        // After the last shot the countdown is reset to 5 and the badge hidden.
                        RemainCaptureTime = 5;
                        CaptureTimeVisiable = Visibility.Hidden;
                    });
                }

                if (Device.Camera.Type == CAMERA_TYPES.LOGITECH)
                {
                    // The frame-based series differs: the idle time is also refilled up front, the
                    // live frame stays on, each shot first picks a random pose, the shutter sound
                    // plays here, and Instance_OnSnapshot is the method that adds the photos.
                    Player.Play(SOUND_TYPE.CAMERA);
                    LiveViewInfoText = LanguageViewModel.Instance.Translate("LookAtCamera");
                    RemainTime = 60;
                    CaptureTimeVisiable = Visibility.Visible;
                    PrintVisiable = Visibility.Hidden;
                    Captureds.Clear();
                    RemainCaptureCount = 0;
                    CaptureButtonEnable = false;

                    Task.Run(() =>
                    {
                        int take_count = 9;
                        if (Menu.Type == MENU_TYPES.PASSPHOTO)
                            take_count = 1;

                        for (; take_count > 0; take_count--)
                        {
                            // A new pose is picked before each countdown, so each of the nine
                            // shots can show a different suggestion.
                            GenerateRandomPose();
                            RemainTime = 60;
                            RemainCaptureTime = 5;
                            for (; RemainCaptureTime >= 1; RemainCaptureTime--)
                            {
                                Task.Delay(700).Wait();
                            }

                            Player.Play(SOUND_TYPE.SHUTTER);

                            var captureResult = Manager.CameraHandlers.LogitechCameraHandler.Instance.TakePhoto();
                            if (!captureResult.Success)
                            {
                                LogHandler.Log(captureResult.Message, false);
                                CaptureButtonEnable = true;
                                return;
                            }
                            CaptureTimeVisiable = Visibility.Visible;
                        }
                        RemainCaptureTime = 5;
                        CaptureTimeVisiable = Visibility.Hidden;
                    });
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString(), false);
            }
        }

        [LogAspect]
        public void OpenCapturedPopup()
        {
            try
            {
                Player.Play(SOUND_TYPE.CLICK);
                // Opens the photo selection popup on demand, with the same blur and countdown
                // handling as the other popups.
                BlurRadius = 10;
                IsRemainTimeEnable = false;
                var popup = new CapturedPopup();
                popup.ShowDialog();
                BlurRadius = 0;
                IsRemainTimeEnable = true;
            }
            catch (Exception exc)
            {
                LogHandler.Log(exc.ToString(), false);
            }
        }

        private void MainCamera_StateChanged(Camera sender, StateEventID eventID, int parameter)
        {
            // A Shutdown state event from the camera tears the session down through CloseSession,
            // which also turns the lights off.
            if (eventID == StateEventID.Shutdown)
                CloseSession();
        }

        private void MainCamera_LiveViewUpdated(Camera sender, Stream img)
        {
            try
            {
                // Rewinds the camera's stream so decoding starts at its first byte.
                img.Position = 0;

                using (var wrapStream = new WrapStream(img))
                {
                    // OnLoad decodes the whole frame immediately, so nothing refers to the stream
                    // after the using block ends.
                    var bitmapFrame = BitmapFrame.Create(wrapStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

                    TransformGroup transformGroup = new TransformGroup();
                    // Rotates by 90 degrees, then mirrors horizontally; the order of the
                    // transforms in the group decides the final orientation.
                    transformGroup.Children.Add(new RotateTransform(90));
                    transformGroup.Children.Add(new ScaleTransform(-1, 1));  // Yatay ayna

                    var transformedBitmap = new TransformedBitmap(bitmapFrame, transformGroup);

                    // 🔹 WriteableBitmap'i oluştur
                    var writableBitmap = new WriteableBitmap(transformedBitmap);
                    writableBitmap.Freeze(); // 🔹 Thread-safe yapıyoruz

                    LiveView = writableBitmap;
                }
            }
            catch (Exception exc) { LogHandler.Log($"An error occurred while MainCamera_LiveViewUpdated: {exc.Message}", false); }
            finally
            {
                // Forces a full collection after every frame, successful or not, and waits for
                // finalizers on the thread that raised the event.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private void Instance_OnFrameReceived(Bitmap frame)
        {
            try
            {
                // Null frames are skipped and the previous frame stays on screen.
                if (frame == null) return;

                using (var stream = new MemoryStream())
                {
                    // Converts the GDI+ bitmap to a WPF bitmap by a JPEG round trip in memory,
                    // decoded with OnLoad so the stream can be disposed right after. This path
                    // mirrors only and does not rotate, unlike the SDK live view.
                    frame.Save(stream, ImageFormat.Jpeg);
                    stream.Seek(0, SeekOrigin.Begin);

                    var bitmapFrame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    var transformedBitmap = new TransformedBitmap(bitmapFrame, new ScaleTransform(-1, 1));

                    var writableBitmap = new WriteableBitmap(transformedBitmap);
                    writableBitmap.Freeze();

                    LiveView = writableBitmap;
                }
            }
            catch (Exception exc) { LogHandler.Log($"An error occurred in Instance_OnFrameReceived: {exc.Message}", false); }
        }

        [LogAspect]
        private void Instance_OnSnapshot(Bitmap frame)
        {
            try
            {
                // Each snapshot is saved under LocalApplicationData\SelfUI\Captureds with a
                // timestamp and a GUID in its name, so two shots in the same second still get
                // distinct files.
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string capturedPath = Path.Combine(localFolder, "SelfUI", "Captureds");
                if (!Directory.Exists(capturedPath)) Directory.CreateDirectory(capturedPath);

                string fileName = Path.Combine(capturedPath, $"photo_{DateTime.Now:yyyyMMddHHmmss}_{Guid.NewGuid()}.jpg");

                // Target size for the menu type: the first entry from GetCapturedSizes.
                var sizes = ImageHandler.GetCapturedSizes(Menu.Type);
                var size = sizes.FirstOrDefault();

                // The frame is locked while it is copied and processed. The copy is mirrored to
                // match the mirrored live view, scaled to the target width, centre-cropped to the
                // target height, sharpened with AForge's Sharpen filter and saved as JPEG.
                lock (frame)
                {
                    using (var rotated = new Bitmap(frame))
                    {
                        rotated.RotateFlip(RotateFlipType.RotateNoneFlipX);

                        using (var scaled = ImageHandler.ScaleByWidth(rotated, size.width))
                        using (var cropped = ImageHandler.CropCenter(scaled, size.width, size.height))
                        {
                            var filter = new Sharpen();
                            using (var applied = filter.Apply(cropped))
                            {
                                applied.Save(fileName, ImageFormat.Jpeg);
                            }
                        }

                        // Until the flag is set, the snapshot also stores an unprocessed mirrored
                        // copy named after the device and starts its upload without awaiting it;
                        // the flag is set right after the upload starts.
                        if (!IsCameraPreviewTaken)
                        {
                            var cameraPath = Path.Combine(capturedPath, $"{Device.DeviceName}.jpg");
                            using (var previewCopy = new Bitmap(frame))
                            {
                                previewCopy.RotateFlip(RotateFlipType.RotateNoneFlipX);
                                previewCopy.Save(cameraPath, ImageFormat.Jpeg);
                            }
                            UploadCameraPreview(cameraPath);
                            IsCameraPreviewTaken = true;
                        }
                    }
                }
                // The animation path, visibility and event are set before the photo joins
                // Captureds.
                PreviewAnimationImagePath = fileName;
                PreviewAnimationVisibility = Visibility.Visible;
                PreviewAnimationRequested?.Invoke();

                // Invoke blocks this thread until the UI thread has added the photo and updated
                // the counter, and on the last photo built the filters and closed the selection
                // popup.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Captureds.Add(new CapturedModel { IsPreview = false, IsSelected = false, Path = fileName });
                    RemainCaptureCount++;

                    if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    {
                        if (Captureds.Count >= 1)
                        {
                            CaptureButtonEnable = true;
                            GeneratePreview();
                        }
                    }
                    else
                    {
                        // The ninth photo ends the series: a thumbnail of this last photo is built
                        // for each FILTER_TYPES value, with NORMAL preselected, each passed
                        // through a PNG stream and frozen.
                        if (Captureds.Count >= 9)
                        {
                            FilterVisiable = Visibility.Visible;
                            FilterCaptureds.Clear();
                            foreach (FILTER_TYPES type in Enum.GetValues(typeof(FILTER_TYPES)))
                            {
                                using (var filterImage = ImageHandler.FilterImage(fileName, type))
                                using (var ms = new MemoryStream())
                                {
                                    filterImage.Save(ms, ImageFormat.Png);
                                    ms.Position = 0;

                                    BitmapImage bitmapImage = new BitmapImage();
                                    bitmapImage.BeginInit();
                                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                    bitmapImage.StreamSource = ms;
                                    bitmapImage.EndInit();
                                    bitmapImage.Freeze();

                                    FilterCaptureds.Add(new FilterModel
                                    {
                                        Type = type,
                                        Image = bitmapImage,
                                        Name = type.ToString(),
                                        IsSelected = type == FILTER_TYPES.NORMAL
                                    });
                                }
                            }

                            CaptureButtonEnable = true;
                            LiveViewInfoText = LanguageViewModel.Instance.Translate("MakeYourSelections");
                            BlurRadius = 10;
                            IsRemainTimeEnable = false;

                            // ShowDialog blocks until the user closes the selection popup, and
                            // because this runs inside Dispatcher.Invoke, the snapshot thread
                            // waits for it as well.
                            var popup = new CapturedPopup();
                            popup.Dispatcher.Invoke(() => popup.ShowDialog());
                            popup.Close();

                            BlurRadius = 0;
                        }
                    }

                    // The countdown display comes back only if the camera page is still current.
                    if (CurrentPage is CameraPage)
                        IsRemainTimeEnable = true;
                }));
            }
            catch (Exception exc)
            {
                // On any failure capture is re-enabled so the user can start again.
                CaptureButtonEnable = true;
                LogHandler.Log($"Error while handling photo in Instance_OnSnapshot: {exc.Message}", false);
            }
        }

        [LogAspect]
        private void MainCamera_DownloadReady(Camera sender, DownloadInfo Info)
        {
            try
            {
                // The camera file is downloaded into the same captures folder under the name the
                // camera gives it, then RotateImageIfNeeded is applied to it.
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string capturedPath = System.IO.Path.Combine(localFolder, "SelfUI", "Captureds");
                if (!Directory.Exists(capturedPath)) Directory.CreateDirectory(capturedPath);

                sender.DownloadFile(Info, capturedPath);
                string fileName = Path.Combine(capturedPath, Info.FileName);
                Manager.CameraHandlers.CanonCameraHandler.RotateImageIfNeeded(fileName);

                // Same bookkeeping as Instance_OnSnapshot without the filter thumbnails, so
                // FilterCaptureds stays empty on this path and previews use NORMAL.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Captureds.Add(new CapturedModel { IsPreview = false, IsSelected = false, Path = fileName });
                    RemainCaptureCount++;

                    if (Menu.Type == MENU_TYPES.PASSPHOTO)
                    {
                        if (Captureds.Count >= 1)
                        {
                            CaptureButtonEnable = true;
                            GeneratePreview();
                        }
                    }
                    else
                    {
                        if (Captureds.Count >= 9)
                        {
                            CaptureButtonEnable = true;
                            LiveViewInfoText = LanguageViewModel.Instance.Translate("MakeYourSelections");
                            BlurRadius = 10;
                            IsRemainTimeEnable = false;
                            var popup = new CapturedPopup();
                            popup.Dispatcher.Invoke(new Action(() => { popup.ShowDialog(); }));
                            popup.Close();
                            BlurRadius = 0;
                        }
                    }

                    if (CurrentPage is CameraPage)
                        IsRemainTimeEnable = true;
                }));
            }
            catch (Exception exc) { LogHandler.Log($"Error download photo from DeviceManager_PhotoCaptured: {exc.Message}", false); }
        }

        [LogAspect]
        private Dictionary<MENU_TYPES, int> GetThreasHolds()
        {
            try
            {
                // Returns a new dictionary on every call; each value is the number of photos
                // (slots) that layout takes, and PASSPHOTO takes 1.
                return new Dictionary<MENU_TYPES, int>
                {
                    { MENU_TYPES.PHOTOROLL, 3 },
                    { MENU_TYPES.FOURCUT, 4 },
                    { MENU_TYPES.POLACARD, 2 },
                    { MENU_TYPES.RETROFILM, 3 },
                    { MENU_TYPES.PASSPHOTO, 1 },
                    { MENU_TYPES.FILMARK, 3 },
                    { MENU_TYPES.FILMARK_SINGLE, 3 },
                    { MENU_TYPES.LEGO, 3 },
                    { MENU_TYPES.BURGER_KING, 3 },
                    { MENU_TYPES.CARIBOU_STYLE, 2 },
                };
            }
            catch (Exception exc) { LogHandler.Log($"Error in GetThreasHolds: {exc.Message}", false); return null; }
        }

        [LogAspect]
        public void OpenLight()
        {
            try
            {
                // Each pair is (pin, value) for the front, top, back and init channels, sent
                // together in one call.
                var pins = new List<Tuple<int, int>>();
                switch (Device.Light.Type)
                {
                    case LIGHT_TYPES.RASPI:
                        // First light type: the configured open values are sent unchanged.
                        pins = new List<Tuple<int, int>>
                        {
                            Tuple.Create(Device.Light.FrontPin, Device.Light.OpenFrontPwm),
                            Tuple.Create(Device.Light.TopPin, Device.Light.OpenTopPwm),
                            Tuple.Create(Device.Light.BackPin, Device.Light.OpenBackPwm),
                            Tuple.Create(Device.Light.InitPin, Device.Light.OpenInitPwm)
                        };

                        var sendResult = Manager.RaspberryHandlers.RaspberryHandler.Send(pins);
                        if (!sendResult.Success)
                            LogHandler.Log(sendResult.Message, true);
                        break;
                    // Second light type: the values are read as percentages and scaled to 0–255
                    // with integer arithmetic, e.g. 60 gives 60×255/100 = 153, 33 gives 8415/100 =
                    // 84, 100 gives 255.
                    case LIGHT_TYPES.ARDUINO:
                        // Open light
                        pins = new List<Tuple<int, int>>
                        {
                            Tuple.Create(Device.Light.FrontPin, Device.Light.OpenFrontPwm * 255 / 100),
                            Tuple.Create(Device.Light.TopPin, Device.Light.OpenTopPwm * 255 / 100),
                            Tuple.Create(Device.Light.BackPin, Device.Light.OpenBackPwm * 255 / 100),
                            Tuple.Create(Device.Light.InitPin, Device.Light.OpenInitPwm * 255 / 100)
                        };

                        var arduino_sendResult = Manager.ArduinoHandlers.ArduinoHandler.Send(pins);
                        if (!arduino_sendResult.Success)
                            LogHandler.Log(arduino_sendResult.Message, false);
                        break;
                }
            }
            catch (Exception exc) { LogHandler.Log($"Error while opening the light: {exc.Message}", false); }
        }

        [LogAspect]
        public void CloseLight()
        {
            try
            {
                var pins = new List<Tuple<int, int>>();
                switch (Device.Light.Type)
                {
                    // Closing mirrors OpenLight with the Close* values: sent unchanged for this
                    // type, scaled by 255/100 for the other.
                    case LIGHT_TYPES.RASPI:
                        pins = new List<Tuple<int, int>>
                        {
                            Tuple.Create(Device.Light.FrontPin, Device.Light.CloseFrontPwm),
                            Tuple.Create(Device.Light.TopPin, Device.Light.CloseTopPwm),
                            Tuple.Create(Device.Light.BackPin, Device.Light.CloseBackPwm),
                            Tuple.Create(Device.Light.InitPin, Device.Light.CloseInitPwm)
                        };

                        var sendResult = Manager.RaspberryHandlers.RaspberryHandler.Send(pins);
                        if (!sendResult.Success)
                            LogHandler.Log(sendResult.Message, false);
                        break;
                    case LIGHT_TYPES.ARDUINO:
                        // Close light
                        pins = new List<Tuple<int, int>>
                        {
                            Tuple.Create(Device.Light.FrontPin, Device.Light.CloseFrontPwm * 255 / 100),
                            Tuple.Create(Device.Light.TopPin, Device.Light.CloseTopPwm * 255 / 100),
                            Tuple.Create(Device.Light.BackPin, Device.Light.CloseBackPwm * 255 / 100),
                            Tuple.Create(Device.Light.InitPin, Device.Light.CloseInitPwm * 255 / 100)
                        };

                        var arduino_sendResult = Manager.ArduinoHandlers.ArduinoHandler.Send(pins);
                        if (!arduino_sendResult.Success)
                            LogHandler.Log(arduino_sendResult.Message, false);
                        break;
                }
            }
            catch (Exception exc) { LogHandler.Log($"Error while closing the light: {exc.Message}", false); }
        }

        [LogAspect]
        public void FlashLight()
        {
            try
            {
                // Blocks the calling thread for 3 s between switching the lights on and off.
                OpenLight();
                Task.Delay(3000).Wait();
                CloseLight();
            }
            catch (Exception exc) { LogHandler.Log(exc.ToString(), false); }
        }

        // Preview
        [LogAspect]
        public void GeneratePreview()
        {
            try
            {
                // Preview request: the current photos copied into a new list, and the selected
                // filter or NORMAL.
                var request = new ImageProcessRequest
                {
                    SelectedMenu = Menu,
                    Captureds = Captureds.ToList(),
                    IsPreview = true, // Sadece önizleme için al
                    FilterType = FilterCaptureds.FirstOrDefault(f => f.IsSelected)?.Type ?? FILTER_TYPES.NORMAL
                };

                var result = new ImageProcessResponse();
                switch (Menu.Type)
                {
                    case MENU_TYPES.PHOTOROLL:
                        result = ImageHandler.Photoroll(request);
                        break;
                    case MENU_TYPES.FOURCUT:
                        result = ImageHandler.FourCut(request);
                        break;
                    case MENU_TYPES.POLACARD:
                        result = ImageHandler.Polacard(request);
                        break;
                    case MENU_TYPES.RETROFILM:
                        result = ImageHandler.Retrofilm(request);
                        break;
                    case MENU_TYPES.CARIBOU_STYLE:
                        result = ImageHandler.CaribouStyle(request);
                        break;
                    case MENU_TYPES.BURGER_KING:
                        result = ImageHandler.BurgerKing(request);
                        break;
                    case MENU_TYPES.LEGO:
                        result = ImageHandler.Lego(request);
                        break;
                    case MENU_TYPES.FILMARK:
                        result = ImageHandler.Filmark(request);
                        break;
                    // FILMARK_SINGLE uses the same renderer as FILMARK.
                    case MENU_TYPES.FILMARK_SINGLE:
                        result = ImageHandler.Filmark(request);
                        break;
                    case MENU_TYPES.PASSPHOTO:
                        // Pass photos get fresh print paths on every preview, and the render
                        // blocks this thread through .Result. Destination supplies DecupeCode and
                        // Country, so it must be set.
                        try
                        {
                            string localFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                            string printFolder = System.IO.Path.Combine(localFolder, "SelfUI", "Print");
                            if (!Directory.Exists(printFolder)) Directory.CreateDirectory(printFolder);
                            OrginalPrintImagePath = System.IO.Path.Combine(printFolder, $"{Guid.NewGuid()}.jpg");
                            ShiftedPrintImagePath = System.IO.Path.Combine(printFolder, $"{Guid.NewGuid()}.jpg");

                            result = Task.Run(() =>
                            {
                                return ImageHandler.PassPhoto(request, Destination.DecupeCode, Destination.Country, Device.DeviceName);
                            }).Result;
                        }
                        finally
                        {
                            // On failure Print is hidden and the error popup is shown on the UI
                            // thread, blocking until it is closed; Dispatcher.Invoke lets this
                            // work from the worker threads that run GeneratePreview.
                            if (result is null || !result.Success)
                            {
                                PrintVisiable = Visibility.Hidden;

                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Show error message
                                    var popup = new BiometricErrorPopup();
                                    popup.ShowDialog();
                                }));
                            }
                            else
                            {
                                // The QR is built from OrginalImageID at 130×130, passed through a
                                // PNG stream and frozen.
                                using (Bitmap qrBitmap = ImageHandler.GenerateQRCode(OrginalImageID, 130, 130))
                                using (var qrStream = new MemoryStream())
                                {
                                    qrBitmap.Save(qrStream, ImageFormat.Png);
                                    qrStream.Position = 0;

                                    var qrImage = new BitmapImage();
                                    qrImage.BeginInit();
                                    qrImage.StreamSource = qrStream;
                                    qrImage.CacheOption = BitmapCacheOption.OnLoad;
                                    qrImage.EndInit();
                                    qrImage.Freeze();
                                    PrintQR = qrImage;
                                }

                                PrintVisiable = Visibility.Visible;
                                OrginalPrintImage = new Bitmap(result.Image);
                            }
                        }
                        break;
                    default:
                        break;
                }

                // For every menu type a successful result becomes both a GDI+ copy
                // (PreviewPrintImage) and a frozen WPF image (Preview); otherwise Print is hidden
                // and Preview cleared.
                if (result.Success)
                {
                    PreviewPrintImage = new Bitmap(result.Image);

                    using (var previewImageStream = new MemoryStream())
                    {
                        result.Image.Save(previewImageStream, ImageFormat.Png);
                        previewImageStream.Position = 0;

                        var previewBitmapImage = new BitmapImage();
                        previewBitmapImage.BeginInit();
                        previewBitmapImage.StreamSource = previewImageStream;
                        previewBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        previewBitmapImage.EndInit();
                        previewBitmapImage.Freeze();

                        Preview = previewBitmapImage;
                    }
                }
                else
                {
                    PrintVisiable = Visibility.Hidden;
                    Preview = null;
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in GeneratePreview: " + exc.Message);
            }
        }

        [LogAspect]
        public void GeneratePrint()
        {
            try
            {
                string localFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string printFolder = System.IO.Path.Combine(localFolder, "SelfUI", "Print");
                if (!Directory.Exists(printFolder)) Directory.CreateDirectory(printFolder);

                // A new image ID and file names are created on every call. The QR and the upload
                // refer to this ID. The last print image is dropped first, so a failed run leaves
                // none and the callers print nothing.
                OrginalPrintImage = null;
                OrginalImageID = Guid.NewGuid();
                OrginalPrintImagePath = System.IO.Path.Combine(printFolder, $"{Guid.NewGuid()}.jpg");
                ShiftedPrintImagePath = System.IO.Path.Combine(printFolder, $"{Guid.NewGuid()}.jpg");

                // Final render request: the same photos and filter as the preview, plus
                // OutputPath, ImageId and today's short date string, formatted with the current
                // culture, as Text.
                var request = new ImageProcessRequest
                {
                    SelectedMenu = Menu,
                    Captureds = Captureds.ToList(),
                    OutputPath = OrginalPrintImagePath,
                    ImageId = OrginalImageID,
                    IsPreview = false,
                    FilterType = FilterCaptureds.FirstOrDefault(f => f.IsSelected)?.Type ?? FILTER_TYPES.NORMAL,
                    Text = DateTime.Now.ToShortDateString()
                };

                var result = new ImageProcessResponse();
                // PASSPHOTO has no case here; for those menus OrginalPrintImage comes from
                // GeneratePreview.
                switch (Menu.Type)
                {
                    case MENU_TYPES.PHOTOROLL:
                        result = ImageHandler.Photoroll(request);
                        break;
                    case MENU_TYPES.FOURCUT:
                        result = ImageHandler.FourCut(request);
                        break;
                    case MENU_TYPES.POLACARD:
                        result = ImageHandler.Polacard(request);
                        break;
                    case MENU_TYPES.RETROFILM:
                        result = ImageHandler.Retrofilm(request);
                        break;
                    case MENU_TYPES.LEGO:
                        result = ImageHandler.Lego(request);
                        break;
                    case MENU_TYPES.BURGER_KING:
                        result = ImageHandler.BurgerKing(request);
                        break;
                    case MENU_TYPES.CARIBOU_STYLE:
                        result = ImageHandler.CaribouStyle(request);
                        break;
                    case MENU_TYPES.FILMARK:
                        result = ImageHandler.Filmark(request);
                        break;
                    case MENU_TYPES.FILMARK_SINGLE:
                        result = ImageHandler.Filmark(request);
                        break;
                }

                // On success PrintQR comes from the renderer's QR and OrginalPrintImage is a copy
                // of result.Image.
                if (result.Success)
                {
                    using (var previewQRStream = new MemoryStream())
                    {
                        result.QR.Save(previewQRStream, ImageFormat.Png);
                        previewQRStream.Position = 0;

                        var previewBitmapQRImage = new BitmapImage();
                        previewBitmapQRImage.BeginInit();
                        previewBitmapQRImage.StreamSource = previewQRStream;
                        previewBitmapQRImage.CacheOption = BitmapCacheOption.OnLoad;
                        previewBitmapQRImage.EndInit();
                        previewBitmapQRImage.Freeze();

                        PrintQR = previewBitmapQRImage;
                    }

                    OrginalPrintImage = new Bitmap(result.Image);

                    using (var previewPrintImageStream = new MemoryStream())
                    {
                        result.Image.Save(previewPrintImageStream, ImageFormat.Png);
                        previewPrintImageStream.Position = 0;

                        var previewBitmapPrintImage = new BitmapImage();
                        previewBitmapPrintImage.BeginInit();
                        previewBitmapPrintImage.StreamSource = previewPrintImageStream;
                        previewBitmapPrintImage.CacheOption = BitmapCacheOption.OnLoad;
                        previewBitmapPrintImage.EndInit();
                        previewBitmapPrintImage.Freeze();
                    }
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log("An error occurred in GeneratePrint: " + exc.Message);
            }
        }

        [LogAspect]
        public async Task UploadImageAsync()
        {
            try
            {
                // Sends the saved print as Base64 inside JSON; the file is held in memory as bytes
                // and again as a string while the request is built.
                byte[] imageData = System.IO.File.ReadAllBytes(OrginalPrintImagePath);
                string base64Image = Convert.ToBase64String(imageData);
                imageData = null;
                using (var httpClient = new HttpClient())
                {
                    // The endpoint comes from the UploadImageUrl app setting, with a built-in
                    // fallback when the setting is absent.
                    string apiEndpoint = System.Configuration.ConfigurationManager.AppSettings["UploadImageUrl"] ?? "https://photo.kiosk-backend.example/upload-image";
                    // FileName is the GUID part of the path without its extension, the same value
                    // InsertPrintedLog stores.
                    var photoRequest = new QRRequestModel { Base64Image = base64Image, FileName = Path.GetFileNameWithoutExtension(OrginalPrintImagePath)};
                    string jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(photoRequest);

                    var httpContent = new StringContent(jsonContent, System.Text.Encoding.UTF8, "application/json");
                    // The header goes on a client created for this call and disposed after it.
                    httpClient.DefaultRequestHeaders.Add("X-Api-Key", "YOUR_API_KEY");
                    var response = await httpClient.PostAsync(apiEndpoint, httpContent);
                    // A non-success status logs the code and body and returns before the
                    // printed-log insert, so only uploaded images are recorded.
                    if (!response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        LogHandler.Log($"Error: API request failed. Code: {response.StatusCode}, Content: {responseContent}");
                        return;
                    }
                }
                // Records device name, image ID, menu name and file name for the uploaded print.
                DatabaseHandler.InsertPrintedLog(Device.DeviceName, OrginalImageID, Menu.Name, Path.GetFileNameWithoutExtension(OrginalPrintImagePath), "");
            }
            catch (Exception exc)
            {
                LogHandler.Log("Error: An error occurred during the API request. Details: " + exc.Message, false);
                return;
            }
        }

        [LogAspect]
        public async Task UploadCameraPreview(string path)
        {
            string base64Image;
            try
            {
                // Reading and sending use separate try blocks, so an unreadable file logs its own
                // message and nothing is sent.
                byte[] imageData = System.IO.File.ReadAllBytes(path);
                base64Image = Convert.ToBase64String(imageData);
                imageData = null;
            }
            catch (Exception exc)
            {
                LogHandler.Log("Error: Failed to read the image file. Details: " + exc.Message, false);
                return;
            }

            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Endpoint from UploadCameraPreviewUrl with a fallback; this path sends no API
                    // key header and writes no database record.
                    string apiEndpoint = System.Configuration.ConfigurationManager.AppSettings["UploadCameraPreviewUrl"] ?? "https://api.kiosk-backend.example/cinefoto/UploadCameraPreview";
                    var photoRequest = new QRRequestModel { Base64Image = base64Image, FileName = Path.GetFileNameWithoutExtension(path) };
                    string jsonContent = Newtonsoft.Json.JsonConvert.SerializeObject(photoRequest);

                    var httpContent = new StringContent(jsonContent, System.Text.Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(apiEndpoint, httpContent);
                    if (!response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        LogHandler.Log($"Error: API request failed. Code: {response.StatusCode}, Content: {responseContent}", false);
                        return;
                    }
                }
            }
            catch (Exception exc)
            {
                LogHandler.Log("Error: An error occurred during the API request. Details: " + exc.Message, false);
                return;
            }
        }

        // Other
        // Random pose
        [LogAspect]
        public void GenerateRandomPose()
        {
            try
            {
                // Null or empty Poses leaves RandomPose as it was; otherwise each pose is equally
                // likely. Errors are swallowed without logging.
                if (Device?.Poses != null && Device.Poses.Count > 0)
                {
                    var random = new Random();
                    RandomPose = Device.Poses[random.Next(Device.Poses.Count)];
                }
            }
            catch (Exception exc) { }
        }

        // Clear Cache
        [LogAspect]
        public void ClearCache()
        {
            try
            {
                // Device.Menus must not be empty: First throws, and the empty catch then silently
                // skips every later reset.
                Menu = Device.Menus.First();
                Barcode = new BarcodeModel();
                Paper = null;
                Payment = null;
                // Clearing Destination and Document runs their setters; with Source still set,
                // Document = null shows BioMouseCursor1, which the explicit assignments further
                // down hide again.
                Destination = null;
                Document = null;
                CaptureButtonEnable = true;
                PrintCount = 1;
                Paid = 0;
                Remain = 1000;
                Discount = 0;
                Preview = null;
                PrintQR = null;
                PreviewPrintImage = null;
                LiveViewInfoText = LanguageViewModel.Instance.Translate("TakePhoto");
                // Emptying both lists clears the photo selection and the filter strip bound to
                // them.
                Captureds.Clear();
                FilterCaptureds.Clear();
                RemainCaptureCount = 0;
                PalleteVisiable = Visibility.Visible;
                ThemeVisiable = Visibility.Collapsed;
                StickerVisiable = Visibility.Collapsed;
                OverlayVisible = Visibility.Collapsed;
                FilterVisiable = Visibility.Collapsed;
                PosPaymentSuccess = false;

                PalleteThickness = new Thickness(0, -10, 0, 0);
                ThemeThickness = new Thickness(0, 0, 0, 0);
                StickerThickness = new Thickness(0, 0, 0, 0);

                PalleteUnderlineColor = "#F580C8";
                ThemeUnderlineColor = "#252627";
                StickerUnderlineColor = "#252627";

                // All biometric hints are hidden; NextMenuPage shows the right one on the next
                // pass-photo visit.
                BioContinueVisiable = Visibility.Hidden;
                BioMouseCursor1 = Visibility.Hidden;
                BioMouseCursor2 = Visibility.Hidden;
                LiveView = null;
                PrintVisiable = Visibility.Hidden;

                PreviewAnimationImagePath = string.Empty;
                PreviewAnimationVisibility = Visibility.Hidden;

                // Restores every paper price of every menu to DefaultPrice, undoing the
                // multiplication done by AddPrintCount.
                foreach (var menu in Device.Menus)
                {
                    foreach (var paper in menu.Papers)
                        paper.Price = paper.DefaultPrice;
                }

                // A running campaign ends with the session: both flags are cleared and a popup
                // with the translated cancel text blocks until closed.
                if (IsZennozaCampainActive || IsCaribouCampainActive)
                {
                    IsCaribouCampainActive = false;
                    IsZennozaCampainActive = false;
                    BlurRadius = 10;
                    var popup = new CampainPopup(LanguageViewModel.Instance.Translate("CancelCampain"));
                    popup.ShowDialog();
                    BlurRadius = 0;
                }
            }
            catch (Exception exc) { }
        }

        // Stop Devices
        [LogAspect]
        public void StopDevices()
        {
            try
            {
                // Closes the camera session and lights; any exception is dropped without logging.
                CloseSession();
            }
            catch (Exception exc) { }
        }
    }
}

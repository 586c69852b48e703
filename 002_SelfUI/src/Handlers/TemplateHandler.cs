/*
 * Sets up a kiosk device's display data. It fills image paths, names and colours on the device's
 * menus, payments, countries, documents and languages, and it syncs per-menu image folders and a
 * colour list from an FTP server into a local cache beside the executing assembly.
 * InitializeDevice is the only public entry point and runs every step in a fixed order on the same
 * DeviceModel, writing results into its models and into the MainViewModel singleton. The FTP steps
 * check connectivity and fall back to the local cache when offline, and errors inside their try
 * blocks are logged without stopping setup. Prints and layers attach to themes that the preview
 * step builds, so that step must run first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using SelfUI.Enums;
using SelfUI.Models;
using SelfUI.ViewModel;

namespace SelfUI.Handlers
{
    /// <summary>
    /// All members are static and work on models passed in; the only state kept here is the FTP
    /// base address.
    /// </summary>
    public static class TemplateHandler
    {
        private static readonly string FtpBase = System.Configuration.ConfigurationManager.AppSettings["TemplateFtpUrl"] ?? "ftp://203.0.113.10/";

        /// <summary>
        /// Runs every setup step on one device in a fixed order: logo and menu templates, then the
        /// FTP-backed pallets, previews, prints, layers and stickers, then poses, per-menu
        /// payments, pass photo countries and documents, and languages. Previews come before prints
        /// and layers because those two pair files with the themes that previews create. The catch
        /// only rethrows, so any exception a step lets out leaves the remaining steps unrun and
        /// reaches the caller.
        /// </summary>
        [LogAspect]
        public static void InitializeDevice(DeviceModel deviceModel)
        {
            try
            {
                // Logo and menu templates only set paths and view model values, so they run before
                // any network access.
                InitializeLogoTemplates(deviceModel);
                InitializeMenuTemplates(deviceModel);

                // The FTP-backed steps log their own errors inside their try blocks, so a failed
                // download still lets setup continue with whatever the local cache holds.
                InitializePallets(deviceModel.Menus);
                InitializePreviews(deviceModel.Menus);
                InitializePrints(deviceModel.Menus);
                InitializeLayers(deviceModel.Menus);
                InitializeStickers(deviceModel.Menus);
                InitializePoses(deviceModel);

                // Each menu carries its own payment list, so every list is filled separately.
                foreach (var menu in deviceModel.Menus)
                    InitializePaymentTemplates(menu.Payments);

                // Only the first menu of PASSPHOTO type gets country and document images; with no
                // such menu this part is skipped.
                var passMenu = deviceModel.Menus.FirstOrDefault(f => f.Type == MENU_TYPES.PASSPHOTO);
                if (passMenu != null)
                {
                    // Countries and documents come from the pass photo menu itself, not from the
                    // device.
                    InitializeCountryTemplates(passMenu.Countries);
                    InitializeDocumentTemplates(passMenu.Documents);
                }

                // Languages belong to the device, not to a menu, so they are filled regardless of
                // which menus exist.
                InitializeLanguageTemplates(deviceModel.Languages);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the tile image and product image for each known menu type. The tile image uses the
        /// Velvalin folder unless the group is MELRIRIX. The product image is the same for every
        /// group. Menu types not listed here keep whatever paths they already had.
        /// </summary>
        [LogAspect]
        private static void InitializeMenuTemplates(DeviceModel deviceModel)
        {
            // The carousel title is a fixed Turkish prompt set on the shared MainViewModel,
            // whatever the group or menu set.
            MainViewModel.Instance.CarouselTitle = "Hoş geldiniz, lütfen bir ürün seçin";
            // Menus are changed in place; the list itself is not replaced or reordered.
            for (var i = 0; i < deviceModel.Menus.Count; i++)
            {
                var menu = deviceModel.Menus[i];
                switch (menu.Type)
                {
                    case MENU_TYPES.POLACARD:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/polacard.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/polacard.png";
                        // The group check comes after the default assignment, so for a MELRIRIX
                        // device with a POLACARD menu the tile ends as Melririx/polacard.jpg while
                        // ProductPath stays Product/polacard.png. Every case below repeats this
                        // pattern with its own file name.
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/polacard.jpg";
                        break;
                    case MENU_TYPES.FILMARK:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/filmark.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/filmark.png";
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/filmark.jpg";
                        break;
                    case MENU_TYPES.FILMARK_SINGLE:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/filmark_single.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/filmark_single.png";
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/filmark_single.jpg";
                        break;
                    case MENU_TYPES.PASSPHOTO:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/passphoto.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/passphoto.png";
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/passphoto.jpg";
                        break;
                    case MENU_TYPES.PHOTOROLL:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/photoroll.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/photoroll.png";
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/photoroll.jpg";
                        break;
                    case MENU_TYPES.FOURCUT:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/fourcut.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/fourcut.png";
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/fourcut.jpg";
                        break;
                    case MENU_TYPES.RETROFILM:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/retrofilm.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/retrofilm.png";
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/retrofilm.jpg";
                        break;
                    case MENU_TYPES.CARIBOU_STYLE:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/caribou_style.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/caribou_style.png";
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/caribou_style.jpg";
                        break;
                    case MENU_TYPES.BURGER_KING:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/bk.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/bk.png";
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/bk.jpg";
                        break;
                    case MENU_TYPES.LEGO:
                        menu.ImagePath = "/Resources/Images/Menu/Velvalin/lego.jpg";
                        menu.ProductPath = "/Resources/Images/Menu/Product/lego.png";
                        if (deviceModel.Group == GROUP_TYPES.MELRIRIX) menu.ImagePath = "/Resources/Images/Menu/Melririx/lego.jpg";
                        break;
                }
            }
        }

        /// <summary>
        /// Melririx is the default logo. Only VELVALIN and ILOVE replace it, so any other group
        /// shows the Melririx logo.
        /// </summary>
        [LogAspect]
        private static void InitializeLogoTemplates(DeviceModel deviceModel)
        {
            try
            {
                // The logo is an absolute path under the executing assembly's folder, unlike the
                // menu and payment paths, which are root-relative resource paths. The default is
                // set first and the group checks below may overwrite it; the two checks cannot
                // both match, so at most one override applies.
                MainViewModel.Instance.Logo = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "melririx.png");
                if (deviceModel.Group == GROUP_TYPES.VELVALIN) MainViewModel.Instance.Logo = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "velvalin.png");
                if (deviceModel.Group == GROUP_TYPES.ILOVE) MainViewModel.Instance.Logo = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "ilove.png");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Gives each payment option its colour, icon and displayed name according to its type.
        /// Names go through LanguageViewModel's Translate with a fixed key, so they reflect the
        /// language in effect when this runs. Types not listed keep their current values, and
        /// BARCODE, FLASK and IRAQ share one colour, icon and the "Barcode" name.
        /// </summary>
        [LogAspect]
        private static void InitializePaymentTemplates(List<PaymentModel> paymentModels)
        {
            for (var i = 0; i < paymentModels.Count; i++)
            {
                var payment = paymentModels[i];
                switch (payment.Type)
                {
                    case PAYMENT_TYPES.CASH:
                        payment.Color = "#FFD4CB";
                        payment.ImagePath = "/Resources/Images/Payment/cash.png";
                        payment.Name = LanguageViewModel.Instance.Translate("Cash");
                        break;
                    case PAYMENT_TYPES.POS:
                        payment.Color = "#B2B5DB";
                        payment.ImagePath = "/Resources/Images/Payment/pos.png";
                        payment.Name = LanguageViewModel.Instance.Translate("Pos");
                        break;
                    case PAYMENT_TYPES.VPOS:
                        payment.Color = "#B2B5DB";
                        payment.ImagePath = "/Resources/Images/Payment/vpos.png";
                        payment.Name = LanguageViewModel.Instance.Translate("VPos");
                        break;
                    case PAYMENT_TYPES.QR:
                        payment.Color = "#FFC3E8";
                        payment.ImagePath = "/Resources/Images/Payment/mobile.png";
                        payment.Name = LanguageViewModel.Instance.Translate("Qr");
                        break;
                    case PAYMENT_TYPES.BARCODE:
                    case PAYMENT_TYPES.FLASK:
                    case PAYMENT_TYPES.IRAQ:
                        payment.Color = "#FFC3E8";
                        payment.ImagePath = "/Resources/Images/Payment/barcode.png";
                        payment.Name = LanguageViewModel.Instance.Translate("Barcode");
                        break;
                }
            }
        }

        /// <summary>
        /// Points each country at a flag image named after its lower-cased code, using the
        /// invariant culture so the casing does not depend on the machine's locale: code "TR" gives
        /// "/Resources/Images/Flag/tr.png". A null CountryCode throws, and because nothing here
        /// catches it, the exception leaves InitializeDevice.
        /// </summary>
        [LogAspect]
        private static void InitializeCountryTemplates(List<CountryModel> countryModels)
        {
            for (var i = 0; i < countryModels.Count; i++)
            {
                var country = countryModels[i];
                country.ImagePath = "/Resources/Images/Flag/" + country.CountryCode.ToLower(CultureInfo.InvariantCulture) + ".png";
            }
        }

        /// <summary>
        /// Picks an icon by the document's exact Turkish name. A string switch compares ordinally
        /// and case-sensitively, so a name with other casing or extra spaces keeps its current
        /// ImagePath. Two of the names share the id icon.
        /// </summary>
        [LogAspect]
        private static void InitializeDocumentTemplates(List<DocumentModel> documentModels)
        {
            for (var i = 0; i < documentModels.Count; i++)
            {
                var document = documentModels[i];
                switch (document.Document)
                {
                    case "Vize":
                        document.ImagePath = "/Resources/Images/General/visa.png";
                        break;
                    case "Pasaport":
                        document.ImagePath = "/Resources/Images/General/passport.png";
                        break;
                    case "Sürücü Belgesi":
                        document.ImagePath = "/Resources/Images/General/driverlicence.png";
                        break;
                    case "Kimlik":
                        document.ImagePath = "/Resources/Images/General/id.png";
                        break;
                    case "Vesikalık":
                        document.ImagePath = "/Resources/Images/General/id.png";
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the same flag rule as countries, keyed on LanguageCode: "EN" becomes
        /// "/Resources/Images/Flag/en.png". Countries and languages share the Flag folder, so a
        /// language and a country with the same code show the same image.
        /// </summary>
        [LogAspect]
        private static void InitializeLanguageTemplates(List<LanguageModel> languageModels)
        {
            for (var i = 0; i < languageModels.Count; i++)
            {
                var language = languageModels[i];
                language.ImagePath = "/Resources/Images/Flag/" + language.LanguageCode.ToLower(CultureInfo.InvariantCulture) + ".png";
            }
        }

        /// <summary>
        /// Loads colour pallets for every menu from a comma-separated colors.txt. Online, the
        /// server copy is downloaded and overwrites the local cache; offline, the cache is read.
        /// Any exception, including a failed download, is logged and swallowed, and menus not yet
        /// reached keep their previous Pallets.
        /// </summary>
        [LogAspect]
        private static void InitializePallets(List<MenuModel> menuModels)
        {
            var url = FtpBase + "colors.txt";
            var username = "<FTP_USERNAME>";
            var password = "<FTP_PASSWORD>";
            // The local cache file sits next to the executable and is also the offline source.
            var filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "colors.txt");
            try
            {
                string content;
                // Connectivity is checked once for the whole pallet step here, but once per menu
                // in the image steps below.
                if (DatabaseHandler.CheckInternet())
                {
                    var request = (FtpWebRequest)WebRequest.Create(url);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = new NetworkCredential(username, password);
                    using (var response = (FtpWebResponse)request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        // If reading the response throws, the cache keeps its previous content,
                        // because WriteAllText runs only after ReadToEnd has returned the whole
                        // file.
                        if (!File.Exists(filePath)) File.Create(filePath).Close();
                        content = reader.ReadToEnd();
                        File.WriteAllText(filePath, content);
                    }
                }
                else
                {
                    // Creating an empty cache when none exists makes the offline read return an
                    // empty string, so every menu ends with an empty pallet list instead of an
                    // exception.
                    if (!File.Exists(filePath)) File.Create(filePath).Close();
                    content = File.ReadAllText(filePath);
                }

                // The split is done once and reused for every menu; blank lines are dropped here.
                var lines = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var menu in menuModels)
                {
                    // Each menu gets its own new PalleteModel objects, so selecting a pallet on
                    // one menu does not mark it on another.
                    var pallets = new List<PalleteModel>();
                    foreach (var line in lines)
                    {
                        var parts = line.Split(',');
                        // A line needs at least three comma-separated fields with an integer first
                        // field; other lines are skipped, and fields past the third are ignored. "
                        // 3 , #112233 , #FFFFFF " gives Index 3, Background "#112233", Foreground
                        // "#FFFFFF", while "x,#1,#2" and "4,#1" are skipped.
                        if (parts.Length <= 2 || !int.TryParse(parts[0].Trim(), out var index)) continue;
                        var pallet = new PalleteModel
                        {
                            Index = index,
                            Background = parts[1].Trim(),
                            Foreground = parts[2].Trim(),
                            IsSelected = false
                        };
                        pallets.Add(pallet);
                    }

                    // Pallets are ordered by Index, not by line order. Duplicate indexes are all
                    // kept, in file order, since OrderBy is stable.
                    menu.Pallets = pallets.OrderBy(p => p.Index).ToList();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("Unexpected error while initializing pallets: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Builds each menu's themes from the images in that menu's Previews folder, first
        /// mirroring the server folder into the local one when online. Each menu has its own try,
        /// so an error for one menu is logged and the next menu is still processed. A menu that
        /// fails before its themes are rebuilt keeps its previous Themes, which the print and layer
        /// steps then use.
        /// </summary>
        [LogAspect]
        private static void InitializePreviews(List<MenuModel> menuModels)
        {
            foreach (var menu in menuModels)
            {
                // The menu's Name serves as both the server folder and the local folder name, so
                // it must match the server's folder layout.
                var url = FtpBase + menu.Name + "/Previews/";
                var username = "<FTP_USERNAME>";
                var password = "<FTP_PASSWORD>";
                var folderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", menu.Name, "Previews");
                // The folder is created outside the try, so an error creating it is not logged
                // here but propagates out of InitializeDevice.
                if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

                try
                {
                    List<string> localImages;

                    if (DatabaseHandler.CheckInternet())
                    {
                        // One listing request is made per menu. The same credentials go with every
                        // request, including each file download.
                        var request = (FtpWebRequest)WebRequest.Create(url);
                        request.Method = WebRequestMethods.Ftp.ListDirectory;
                        request.Credentials = new NetworkCredential(username, password);
                        using (var response = (FtpWebResponse)request.GetResponse())
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            // ListDirectory returns one name per line, and trimming after the
                            // split on '\n' removes the '\r' of CRLF listings. Only .jpg and .png
                            // names, in any case of extension, that pass IsPlainFileName are kept.
                            var filesOnServer = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            var serverImages = filesOnServer.Select(f => f.Trim()).Where(f => IsPlainFileName(f) && (f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))).ToArray();

                            // Local entries are reduced to bare file names so they can be compared
                            // directly with the server names, and Contains compares them
                            // case-sensitively. A ".part" file left by a broken download is not
                            // listed, because it does not end in .jpg or .png.
                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();

                            // Download missing from FTP
                            foreach (var fileName in serverImages)
                                if (!localImages.Contains(fileName))
                                    DownloadFile(url + fileName, Path.Combine(folderPath, fileName), username, password);

                            // Delete from local if missing on FTP
                            foreach (var fileName in localImages)
                                if (!serverImages.Contains(fileName))
                                    File.Delete(Path.Combine(folderPath, fileName));

                            // Refresh after sync
                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();
                        }
                    }
                    else
                    {
                        // Offline fallback: load local only
                        if (Directory.Exists(folderPath))
                        {
                            // Offline, the folder holds whatever the last successful sync left
                            // there.
                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();
                        }
                        else
                        {
                            // This break leaves the loop over menus, so any remaining menus are
                            // skipped as well.
                            break;
                        }
                    }

                    // Themes are rebuilt from scratch on each run, one per local image, so a
                    // preview removed from the server disappears after the next online start.
                    var themes = new List<ThemeModel>();
                    foreach (var local in localImages)
                    {
                        // Preview holds the absolute local path. Its base name is the key that the
                        // print and layer steps match on.
                        var theme = new ThemeModel
                        {
                            Index = 0,
                            Preview = Path.Combine(folderPath, local),
                            IsSelected = false
                        };
                        themes.Add(theme);
                    }

                    // Every theme has Index 0, so this ordering keeps the directory listing order,
                    // because OrderBy is stable.
                    menu.Themes = themes.OrderBy(t => t.Index).ToList();
                }
                catch (Exception ex)
                {
                    LogHandler.Log("Unexpected error while initializing previews: " + ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Attaches a print image to each existing theme of each menu, after syncing the menu's
        /// Prints folder the same way previews are synced. A theme gets a print only when a file in
        /// Prints has the same base name as its preview, ignoring the extension: preview "a.jpg"
        /// pairs with print "a.png". Themes without a match keep their previous Print.
        /// </summary>
        [LogAspect]
        private static void InitializePrints(List<MenuModel> menuModels)
        {
            foreach (var menu in menuModels)
            {
                var url = FtpBase + menu.Name + "/Prints/";
                var username = "<FTP_USERNAME>";
                var password = "<FTP_PASSWORD>";
                var folderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", menu.Name, "Prints");
                if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

                try
                {
                    List<string> localImages;

                    if (DatabaseHandler.CheckInternet())
                    {
                        var request = (FtpWebRequest)WebRequest.Create(url);
                        request.Method = WebRequestMethods.Ftp.ListDirectory;
                        request.Credentials = new NetworkCredential(username, password);
                        using (var response = (FtpWebResponse)request.GetResponse())
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            var filesOnServer = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            var serverImages = filesOnServer.Select(f => f.Trim()).Where(f => IsPlainFileName(f) && (f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))).ToArray();

                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();

                            // Download missing from FTP
                            foreach (var fileName in serverImages)
                                if (!localImages.Contains(fileName))
                                    DownloadFile(url + fileName, Path.Combine(folderPath, fileName), username, password);

                            // Delete local if missing on FTP
                            foreach (var fileName in localImages)
                                if (!serverImages.Contains(fileName))
                                    File.Delete(Path.Combine(folderPath, fileName));

                            // Refresh after sync
                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();
                        }
                    }
                    else
                    {
                        // Offline fallback
                        if (Directory.Exists(folderPath))
                        {
                            // Offline, the prints come from what the previous sync left in the
                            // Prints folder.
                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();
                        }
                        else
                        {
                            break;
                        }
                    }

                    // This relies on menu.Themes having been set by InitializePreviews, and a null
                    // list throws into the catch below. The inner loop has no early exit, so if
                    // two prints share a base name, such as "a.jpg" and "a.png", the one listed
                    // last wins. Base names are compared case-sensitively.
                    foreach (var theme in menu.Themes)
                    {
                        foreach (var local in localImages)
                        {
                            if (Path.GetFileNameWithoutExtension(local) == Path.GetFileNameWithoutExtension(theme.Preview))
                            {
                                theme.Print = Path.Combine(folderPath, local);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged per menu, and the loop moves on to the next menu.
                    LogHandler.Log("Unexpected error while initializing themes: " + ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Syncs each menu's Layers folder in the same way as prints and pairs files with themes
        /// into theme.Layer. A theme with no same-named layer keeps its previous Layer.
        /// </summary>
        [LogAspect]
        private static void InitializeLayers(List<MenuModel> menuModels)
        {
            foreach (var menu in menuModels)
            {
                var url = FtpBase + menu.Name + "/Layers/";
                var username = "<FTP_USERNAME>";
                var password = "<FTP_PASSWORD>";
                var folderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", menu.Name, "Layers");
                if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

                try
                {
                    List<string> localImages;

                    if (DatabaseHandler.CheckInternet())
                    {
                        var request = (FtpWebRequest)WebRequest.Create(url);
                        request.Method = WebRequestMethods.Ftp.ListDirectory;
                        request.Credentials = new NetworkCredential(username, password);
                        using (var response = (FtpWebResponse)request.GetResponse())
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            var filesOnServer = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            var serverImages = filesOnServer.Select(f => f.Trim()).Where(f => IsPlainFileName(f) && (f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))).ToArray();

                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();

                            // Download missing from FTP
                            foreach (var fileName in serverImages)
                                if (!localImages.Contains(fileName))
                                    DownloadFile(url + fileName, Path.Combine(folderPath, fileName), username, password);

                            // Delete local if missing on FTP
                            foreach (var fileName in localImages)
                                if (!serverImages.Contains(fileName))
                                    File.Delete(Path.Combine(folderPath, fileName));

                            // Refresh after sync
                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();
                        }
                    }
                    else
                    {
                        // Offline fallback
                        if (Directory.Exists(folderPath))
                        {
                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Pairing is by base name against the preview, so layer "a.png" attaches to
                    // the theme whose preview is "a.jpg", and the last matching file listed wins.
                    foreach (var theme in menu.Themes)
                    {
                        foreach (var local in localImages)
                        {
                            if (Path.GetFileNameWithoutExtension(local) == Path.GetFileNameWithoutExtension(theme.Preview))
                            {
                                theme.Layer = Path.Combine(folderPath, local);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHandler.Log("Unexpected error while initializing layers: " + ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Syncs each menu's sticker folder and rebuilds menu.Stickers from its images, as previews
        /// do for themes. Stickers are not paired with themes, and each menu's errors are logged
        /// separately.
        /// </summary>
        [LogAspect]
        private static void InitializeStickers(List<MenuModel> menuModels)
        {
            foreach (var menu in menuModels)
            {
                var url = FtpBase + menu.Name + "/stickers/";
                var username = "<FTP_USERNAME>";
                var password = "<FTP_PASSWORD>";
                var folderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", menu.Name, "Stickers");
                if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

                try
                {
                    List<string> localImages;

                    if (DatabaseHandler.CheckInternet())
                    {
                        var request = (FtpWebRequest)WebRequest.Create(url);
                        request.Method = WebRequestMethods.Ftp.ListDirectory;
                        request.Credentials = new NetworkCredential(username, password);
                        using (var response = (FtpWebResponse)request.GetResponse())
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            var filesOnServer = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            var serverImages = filesOnServer.Select(f => f.Trim()).Where(f => IsPlainFileName(f) && (f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase))).ToArray();

                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();

                            // Download missing from FTP
                            foreach (var fileName in serverImages)
                                if (!localImages.Contains(fileName))
                                    DownloadFile(url + fileName, Path.Combine(folderPath, fileName), username, password);

                            // Delete from local if missing on FTP
                            foreach (var fileName in localImages)
                                if (!serverImages.Contains(fileName))
                                    File.Delete(Path.Combine(folderPath, fileName));

                            // Refresh after sync
                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();
                        }
                    }
                    else
                    {
                        // Offline fallback: load local only
                        if (Directory.Exists(folderPath))
                        {
                            localImages = Directory.GetFiles(folderPath, "*.*")
                                .Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                                .Select(Path.GetFileName)
                                .ToList();
                        }
                        else
                        {
                            break;
                        }
                    }

                    var stickers = new List<StickerModel>();
                    foreach (var local in localImages)
                    {
                        // Every sticker gets Index 0, so the ordering below keeps the folder's
                        // listing order.
                        var sticker = new StickerModel
                        {
                            Index = 0,
                            Sticker = Path.Combine(folderPath, local),
                            IsSelected = false
                        };
                        stickers.Add(sticker);
                    }

                    menu.Stickers = stickers.OrderBy(t => t.Index).ToList();
                }
                catch (Exception ex)
                {
                    LogHandler.Log("Unexpected error while initializing themes: " + ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Appends ten pose paths, "/Resources/Images/Pose/1.png" through ".../10.png", in order.
        /// Existing entries stay, so calling this twice on the same device leaves twenty entries.
        /// </summary>
        [LogAspect]
        private static void InitializePoses(DeviceModel deviceModel)
        {
            try
            {
                for (var pose = 1; pose <= 10; pose++) deviceModel.Poses.Add($"/Resources/Images/Pose/{pose}.png");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies one server file to a local path, replacing a local file with the same name. The
        /// copy is written under a ".part" name and takes the real name only once it is complete,
        /// so a broken transfer leaves no cut image under the name that the sync compares.
        /// </summary>
        [LogAspect]
        private static void DownloadFile(string ftpFilePath, string localFilePath, string username, string password)
        {
            var request = (FtpWebRequest)WebRequest.Create(ftpFilePath);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential(username, password);

            using (var response = (FtpWebResponse)request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            using (var fileStream = new FileStream(localFilePath + ".part", FileMode.Create))
            {
                // If the copy throws, the exception leaves before the rename and the real file
                // name is untouched. The per-menu catch in the calling step logs it.
                responseStream.CopyTo(fileStream);
            }
            // File.Delete does nothing when the file is absent, and File.Move fails when the
            // target exists, so deleting first lets the fresh copy take the real name.
            File.Delete(localFilePath);
            File.Move(localFilePath + ".part", localFilePath);
        }

        /// <summary>
        /// Accepts a server name only if it is non-empty, contains none of the platform's invalid
        /// file name characters (a set that includes the directory separator), and is not "." or
        /// "..". So "sub/a.jpg" is dropped, while "a.jpg" passes and is used unchanged as the local
        /// file name.
        /// </summary>
        private static bool IsPlainFileName(string fileName)
        {
            return fileName.Length > 0
                && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && fileName != "."
                && fileName != "..";
        }
    }
}

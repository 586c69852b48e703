/*
 * Composes 1200x1800 print images from captured photo files for several menu layouts, and supplies
 * the filter, QR, scaling and encoding helpers those layouts use. Each drawing layout (Photoroll
 * through FourCut) resolves its photo slots with BuildCapturedSlots, loads and filters them
 * through FilterImage or MakeGrayScale, and collects (bitmap, point, size) tuples for photos,
 * logos, QR codes and stickers plus text entries. It then paints those lists in a fixed layer
 * order onto a fresh canvas and returns a clone in an ImageProcessResponse. When the request is a
 * preview, logos, QR codes and text are left out and no separate QR is returned. PassPhoto instead
 * sends the last capture to a local HTTP service and returns the image it sends back.
 */
using AForge.Imaging.Filters;
using Newtonsoft.Json;
using QRCoder;
using SelfUI.Enums;
using SelfUI.Models;
using SelfUI.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Media.Imaging;

namespace SelfUI.Handlers
{
    /// <summary>
    /// Holds no fields of its own; besides the request, the only outside state read is
    /// MainViewModel.Instance, whose Logo path is loaded by every non-preview layout and whose
    /// OrginalPrintImagePath supplies the identifier used by PassPhoto.
    /// </summary>
    public static class ImageHandler
    {
        /// <summary>
        /// Maps a menu type to one (width, height) pair per capture the menu expects; the list
        /// length is the capture count. For example, POLACARD yields two 800x1000 entries and
        /// FOURCUT four 555x800 entries. The switch returns a new list on every call, so callers
        /// may change it freely.
        /// </summary>
        [LogAspect]
        public static List<(int width, int height)> GetCapturedSizes(MENU_TYPES type)
        {
            switch (type)
            {
                case MENU_TYPES.PHOTOROLL:
                    return new List<(int, int)> {
                        (540, 540), (540, 540), (540, 540),
                        (540, 540), (540, 540), (540, 540),
                    };
                case MENU_TYPES.POLACARD:
                    return new List<(int, int)> { (800, 1000), (800, 1000) };
                case MENU_TYPES.RETROFILM:
                    return new List<(int, int)> {
                        (470, 470), (470, 470), (470, 470),
                        (470, 470), (470, 470), (470, 470)
                    };
                // These four menu types fall through to one shared result of three 540x540
                // squares.
                case MENU_TYPES.FILMARK:
                case MENU_TYPES.BURGER_KING:
                case MENU_TYPES.LEGO:
                case MENU_TYPES.FILMARK_SINGLE:
                    return new List<(int, int)> { (540, 540), (540, 540), (540, 540) };
                case MENU_TYPES.CARIBOU_STYLE:
                    return new List<(int, int)> { (480, 480), (480, 480), (480, 480), (480, 480) };
                case MENU_TYPES.FOURCUT:
                    return new List<(int, int)> { (555, 800), (555, 800), (555, 800), (555, 800) };
                // Any menu type not listed above, including values added to the enum later, gets a
                // single 540x540 capture.
                default:
                    return new List<(int, int)> { (540, 540) };
            }
        }

        /// <summary>
        /// Produces exactly slotCount entries, one per slot index from 0 up to slotCount - 1,
        /// filling each with the selected capture for that index or a bundled placeholder. For
        /// slotCount 3 with selected captures at SlotIndex 0 and 2, the result is [capture 0,
        /// placeholder captured_2.jpg, capture 2]. The layouts index the result directly by
        /// position, so this fixed length is what lets them read capturedSlots[2] without a bounds
        /// check even when fewer photos were taken.
        /// </summary>
        [LogAspect]
        public static List<CapturedModel> BuildCapturedSlots(List<CapturedModel> captureds, int slotCount = 6)
        {
            // The placeholder prefix is resolved next to the running assembly, so the
            // Resources/Images/General folder must be deployed beside the executable; the slot
            // number and .jpg extension are appended later.
            var placeholderBase = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");

            // slotCount boyunca döngü kur
            var result = new List<CapturedModel>(slotCount);
            for (var i = 0; i < slotCount; i++)
            {
                // Bu slotta seçili gerçek veri var mı?
                var real = captureds.FirstOrDefault(x => x.IsSelected && x.SlotIndex == i);
                // Only captures with IsSelected set count; if several selected captures share a
                // SlotIndex, FirstOrDefault keeps the earliest in list order, and captures whose
                // SlotIndex falls outside 0..slotCount-1 are never used.
                if (real != null)
                {
                    result.Add(real);
                }
                else
                {
                    // Yer tutucu ekle
                    var path = $"{placeholderBase}{i + 1}.jpg";
                    // Placeholders are numbered from 1, so slot index 0 maps to captured_1.jpg;
                    // they are marked IsPreview so they can be told apart from real captures.
                    result.Add(new CapturedModel { IsSelected = false, IsPreview = true, Path = path });
                }
            }
            // The capacity passed to the list constructor means a negative slotCount throws before
            // the loop starts; zero yields an empty list.
            return result;
        }

        /// <summary>
        /// Builds a two-column strip: three slots, each drawn once in the left half and once in the
        /// right half of a 1200x1800 canvas. Every failure inside, such as a missing file, an
        /// unreadable image or a missing selected pallet, is turned into a response with Success
        /// false and the exception message.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Photoroll(ImageProcessRequest request)
        {
            try
            {
                // Three slots are requested, so capturedSlots[0] to [2] always exist here, some
                // possibly placeholders.
                var capturedSlots = BuildCapturedSlots(request.Captureds, 3);
                var captureds = new List<(Bitmap bitmap, Point point, Size size)>();
                // The filtered bitmaps live only inside this using block; the Clone calls copy
                // their full rectangle in the same pixel format, so the tuples keep usable bitmaps
                // after image1 to image3 are disposed.
                using (Bitmap image1 = FilterImage(capturedSlots[0].Path, request.FilterType))
                using (Bitmap image2 = FilterImage(capturedSlots[1].Path, request.FilterType))
                using (Bitmap image3 = FilterImage(capturedSlots[2].Path, request.FilterType))
                {
                    // Left column at x = 30, rows at y = 30, 580 and 1130, each tile 540x540;
                    // consecutive tiles start 550 pixels apart, leaving a 10-pixel gap, and the
                    // last tile ends at y = 1670, above the footer.
                    captureds.Add((image1.Clone(new Rectangle(0, 0, image1.Width, image1.Height), image1.PixelFormat), new Point(30, 30), new Size(540, 540)));
                    captureds.Add((image2.Clone(new Rectangle(0, 0, image2.Width, image2.Height), image2.PixelFormat), new Point(30, 580), new Size(540, 540)));
                    captureds.Add((image3.Clone(new Rectangle(0, 0, image3.Width, image3.Height), image3.PixelFormat), new Point(30, 1130), new Size(540, 540)));
                    // The right column repeats the same three images at x = 630, exactly 600
                    // pixels to the right, so each half of the canvas carries a complete copy of
                    // the strip.
                    captureds.Add((image1.Clone(new Rectangle(0, 0, image1.Width, image1.Height), image1.PixelFormat), new Point(630, 30), new Size(540, 540)));
                    captureds.Add((image2.Clone(new Rectangle(0, 0, image2.Width, image2.Height), image2.PixelFormat), new Point(630, 580), new Size(540, 540)));
                    captureds.Add((image3.Clone(new Rectangle(0, 0, image3.Width, image3.Height), image3.PixelFormat), new Point(630, 1130), new Size(540, 540)));
                }
                var logos = new List<(Bitmap bitmap, Point point, Size size)>();
                // Logos are loaded from MainViewModel.Instance.Logo as a file path, once per half,
                // into 90x90 boxes at the bottom-left of each strip (y = 1690).
                if (!request.IsPreview)
                    logos = new List<(Bitmap bitmap, Point point, Size size)> { (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90)), (new Bitmap(MainViewModel.Instance.Logo), new Point(630, 1690), new Size(90, 90)) };

                var qrs = new List<(Bitmap bitmap, Point point, Size size)>();
                // The QR codes encode request.ImageId and are generated at 110x110, matching their
                // drawn boxes, placed at the bottom-right corner of each half.
                if (!request.IsPreview)
                    qrs = new List<(Bitmap bitmap, Point point, Size size)> { (GenerateQRCode(request.ImageId, 110, 110), new Point(460, 1680), new Size(110, 110)), (GenerateQRCode(request.ImageId, 110, 110), new Point(1060, 1680), new Size(110, 110)) };

                // The font is loaded from the Ubuntu-Regular.ttf file in the Resources/Fonts
                // folder beside the assembly; Families[0] is the one family that file adds. It is
                // loaded even in preview, when no text is drawn.
                var pfc = new System.Drawing.Text.PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                var font = new Font(pfc.Families[0], 28);
                var texts = new List<(string text, PointF location, Font font, Brush brush)>();
                // The selected palette supplies both the background and the text color. A palette
                // must be selected here, since pallet.Background and pallet.Foreground are read
                // without a null check; with none selected the catch block returns the failure
                // response.
                var pallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                // Each text entry stores the point its center should land on: (300, 1730) and
                // (900, 1730) are the horizontal middles of the two 600-pixel halves. An empty
                // Foreground falls back to black; otherwise the HTML color string is turned into a
                // solid brush.
                if (!request.IsPreview)
                    texts = new List<(string text, PointF location, Font font, Brush brush)> {
                        (request.Text, new PointF(300, 1730), font, string.IsNullOrEmpty(pallet.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                        (request.Text, new PointF(900, 1730), font, string.IsNullOrEmpty(pallet.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                    };

                var stickers = new List<(Bitmap bitmap, Point point, Size size)>();
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                // Only the first three selected stickers are placed, in list order; any further
                // selections are ignored. Each sticker is added twice, once per half, with the
                // right copy 600 pixels further along.
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                    {
                        // The first sticker, 190x190 at (15, 365), overlaps the lower-left corner
                        // of the top tile and sits partly in the left margin.
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(615, 365), new Size(190, 190)));
                    }
                    if (i == 1)
                    {
                        // The second sticker at x = 395 runs to x = 585, straddling the right edge
                        // of the middle tile, which ends at x = 570.
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(995, 915), new Size(190, 190)));
                    }
                    if (i == 2)
                    {
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(615, 1465), new Size(190, 190)));
                    }
                }

                // The first theme with IsSelected set supplies the full-canvas print; having no
                // selected theme is allowed and just skips that layer.
                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                // The canvas is disposed when this block ends, which is why the response carries a
                // clone rather than finalImage itself.
                using (Bitmap finalImage = new Bitmap(1200, 1800))
                {
                    using (Graphics graphics = Graphics.FromImage(finalImage))
                    {
                        // Arkaplan rengi varsa uygula
                        if (!string.IsNullOrEmpty(pallet.Background))
                        {
                            // Clearing with the palette color fills the whole canvas first, so
                            // every later layer is drawn on top of it; without a Background the
                            // canvas keeps its initial transparent pixels.
                            var rgb = ColorTranslator.FromHtml(pallet.Background);
                            graphics.Clear(rgb);
                        }

                        // The theme print is stretched to exactly 1200x1800 whatever its own size,
                        // so prints of another aspect ratio are distorted rather than cropped.
                        if (!string.IsNullOrEmpty(theme?.Print))
                        {
                            using (Bitmap print = new Bitmap(theme.Print))
                                graphics.DrawImage(print, 0, 0, 1200, 1800);
                        }

                        // Layer order is fixed: photos, then logos, QR codes, stickers and finally
                        // text, so stickers can cover photos and text sits above everything. Each
                        // photo is copied into a temporary bitmap before drawing and framed with a
                        // 2-pixel black border.
                        foreach (var i in captureds)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                                using (var p = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(p, new Rectangle(i.point, i.size));
                            }
                            // The stored clone is disposed as soon as it has been drawn, so each
                            // tuple bitmap is used exactly once and must not be read again after
                            // this loop.
                            i.bitmap.Dispose();
                        }
                        foreach (var i in logos)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in qrs)
                        {
                            using (Bitmap qr = new Bitmap(i.bitmap))
                                graphics.DrawImage(qr, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in stickers)
                        {
                            using (Bitmap sticker = new Bitmap(i.bitmap))
                                graphics.DrawImage(sticker, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }

                        foreach (var i in texts)
                        {
                            var size = graphics.MeasureString(i.text, i.font);
                            // Subtracting half of the measured size centers the text on its
                            // location. For a measured size of 200x40 at location (300, 1730),
                            // drawing starts at (200, 1710).
                            var point = new PointF(i.location.X - (size.Width / 2), i.location.Y - (size.Height / 2));
                            graphics.DrawString(i.text, i.font, i.brush, point);
                        }
                    }

                    // Clearing the lists only drops references; the bitmaps in them were already
                    // disposed in the draw loops above.
                    captureds.Clear();
                    logos.Clear();
                    qrs.Clear();
                    stickers.Clear();
                    capturedSlots.Clear();

                    // The image is cloned because finalImage is disposed when the using block
                    // ends. A separate 130x130 QR for the same ImageId is generated only outside
                    // preview, and the caller owns both bitmaps.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)finalImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.ImageId, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try, including file, font and color-parse
                // errors, ends up here; Image stays null and QR is left unset.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Builds two postcard halves stacked vertically and split by a dashed line, with photos,
        /// logos, stickers and text rotated a quarter turn clockwise so the card reads sideways.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Polacard(ImageProcessRequest request)
        {
            try
            {
                // Two slots are requested, so only capturedSlots[0] and [1] are read.
                var capturedSlots = BuildCapturedSlots(request.Captureds, 2);
                var captureds = new List<(Bitmap bitmap, Point point, Size size)>();
                using (Bitmap image1 = FilterImage(capturedSlots[0].Path, request.FilterType))
                using (Bitmap image2 = FilterImage(capturedSlots[1].Path, request.FilterType))
                {
                    // The stored size 800x1000 is the portrait shape of the capture; the draw loop
                    // swaps it to 1000x800 after rotating the photo, so the box at (150, 50) spans
                    // x 150 to 1150 and y 50 to 850. The second box starts at y = 950 and ends at
                    // 1750.
                    captureds.Add((image1.Clone(new Rectangle(0, 0, image1.Width, image1.Height), image1.PixelFormat), new Point(150, 50), new Size(800, 1000)));
                    captureds.Add((image2.Clone(new Rectangle(0, 0, image2.Width, image2.Height), image2.PixelFormat), new Point(150, 950), new Size(800, 1000)));
                }

                var logos = new List<(Bitmap bitmap, Point point, Size size)>();
                // Logos sit at the left margin at the top of each half (y = 35 and y = 955), 920
                // pixels apart, matching the 900-pixel offset between halves plus 20.
                if (!request.IsPreview)
                    logos = new List<(Bitmap bitmap, Point point, Size size)> { (new Bitmap(MainViewModel.Instance.Logo), new Point(25, 35), new Size(90, 90)), (new Bitmap(MainViewModel.Instance.Logo), new Point(25, 955), new Size(90, 90)) };

                var qrs = new List<(Bitmap bitmap, Point point, Size size)>();
                // These QR codes are generated at 130x130 but drawn into 110x110 boxes, so
                // DrawImage scales them down; they stay unrotated.
                if (!request.IsPreview)
                    qrs = new List<(Bitmap bitmap, Point point, Size size)> { (GenerateQRCode(request.ImageId, 130, 130), new Point(25, 740), new Size(110, 110)), (GenerateQRCode(request.ImageId, 130, 130), new Point(25, 1640), new Size(110, 110)) };

                var pfc = new System.Drawing.Text.PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                // A larger 36-point size is used here, compared with 28 in the other layouts.
                var font = new Font(pfc.Families[0], 36);
                var texts = new List<(string text, PointF location, Font font, Brush brush)>();
                var pallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                    texts = new List<(string text, PointF location, Font font, Brush brush)> {
                        (request.Text, new PointF(70, 450), font, string.IsNullOrEmpty(pallet.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                        (request.Text, new PointF(70, 1350), font, string.IsNullOrEmpty(pallet.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                    };

                var stickers = new List<(Bitmap bitmap, Point point, Size size)>();
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                // At most two stickers are placed, one per half: (190, 50) near the top of the
                // first photo and (190, 1550) near the bottom of the second.
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                    {
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(190, 50), new Size(190, 190)));
                    }
                    if (i == 1)
                    {
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(190, 1550), new Size(190, 190)));
                    }
                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                // Same 1200x1800 canvas and the same layering as Photoroll, with the dashed
                // divider drawn last above all other layers.
                using (Bitmap finalImage = new Bitmap(1200, 1800))
                {
                    using (Graphics graphics = Graphics.FromImage(finalImage))
                    {
                        // Arkaplan rengi varsa uygula
                        if (!string.IsNullOrEmpty(pallet.Background))
                        {
                            var rgb = ColorTranslator.FromHtml(pallet.Background);
                            graphics.Clear(rgb);
                        }

                        if (!string.IsNullOrEmpty(theme?.Print))
                        {
                            using (Bitmap print = new Bitmap(theme.Print))
                                graphics.DrawImage(print, 0, 0, 1200, 1800);
                        }

                        foreach (var i in captureds)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                // Rotate90FlipNone turns the temporary copy a quarter turn
                                // clockwise, so an 800x1000 capture becomes 1000x800 and fits the
                                // swapped box without distortion; the stored clone itself is never
                                // rotated.
                                image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                var size = new Size(i.size.Height, i.size.Width);
                                graphics.DrawImage(image, new Rectangle(i.point, size));
                                using (var p = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(p, new Rectangle(i.point, size));
                            }
                            i.bitmap.Dispose();
                        }
                        foreach (var i in logos)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                // Logos are rotated on a temporary copy and drawn into their
                                // square 90x90 box, so no size swap is needed.
                                image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                            }
                            i.bitmap.Dispose();
                        }
                        foreach (var i in qrs)
                        {
                            using (Bitmap qr = new Bitmap(i.bitmap))
                                graphics.DrawImage(qr, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in stickers)
                        {
                            using (Bitmap sticker = new Bitmap(i.bitmap))
                            {
                                // Stickers are rotated the same quarter turn as the photos so they
                                // line up with the sideways card.
                                sticker.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                graphics.DrawImage(sticker, new Rectangle(i.point, i.size));
                            }
                            i.bitmap.Dispose();
                        }

                        foreach (var i in texts)
                        {
                            var size = graphics.MeasureString(i.text, i.font);
                            var point = new PointF(i.location.X - (size.Height / 2), i.location.Y + (size.Width / 2));
                            // Moving the origin to the text location and then rotating by 90
                            // degrees makes that location the rotation center. Drawing at minus
                            // half the measured width and height then centers the string on it,
                            // reading top to bottom. ResetTransform must follow, or every later
                            // draw would inherit the rotation.
                            graphics.TranslateTransform(i.location.X, i.location.Y);
                            graphics.RotateTransform(90);
                            graphics.DrawString(i.text, i.font, i.brush, new PointF(-size.Width / 2, -size.Height / 2));
                            graphics.ResetTransform();
                        }

                        // A 3-pixel dashed pen draws a full-width line at y = 900, half of 1800,
                        // between the two cards.
                        using (Pen dashPen = new Pen(Color.Black, 3))
                        {
                            dashPen.DashStyle = DashStyle.Dash;
                            Point start = new Point(0, 900);
                            Point end = new Point(1200, 900);
                            graphics.DrawLine(dashPen, start, end); // Tam orta çizgi
                        }
                    }

                    captureds.Clear();
                    logos.Clear();
                    qrs.Clear();
                    stickers.Clear();
                    capturedSlots.Clear();

                    // Same result contract as Photoroll: a cloned image, plus a separate 130x130
                    // QR outside preview.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)finalImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.ImageId, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Builds a two-column film strip from three slots, converting photos to grayscale only for
        /// the final print and overlaying a layer image from the theme list; logos, stickers and
        /// text are turned a quarter turn counter-clockwise.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Retrofilm(ImageProcessRequest request)
        {
            try
            {
                var capturedSlots = BuildCapturedSlots(request.Captureds, 3);
                var captureds = new List<(Bitmap bitmap, Point point, Size size)>();
                // Photos are read straight from their files and request.FilterType is not applied
                // in this layout. In preview a plain copy is kept, otherwise MakeGrayScale
                // produces the gray version.
                using (Bitmap image1 = new Bitmap(capturedSlots[0].Path))
                {
                    Bitmap newImage = request.IsPreview ? new Bitmap(image1) : MakeGrayScale(image1);
                    // Left column at x = 95, rows at y = 105, 665 and 1225, each 470x470 and 560
                    // pixels apart.
                    captureds.Add((newImage, new Point(95, 105), new Size(470, 470)));
                }
                using (Bitmap image2 = new Bitmap(capturedSlots[1].Path))
                {
                    Bitmap newImage = request.IsPreview ? new Bitmap(image2) : MakeGrayScale(image2);
                    captureds.Add((newImage, new Point(95, 665), new Size(470, 470)));
                }
                using (Bitmap image3 = new Bitmap(capturedSlots[2].Path))
                {
                    Bitmap newImage = request.IsPreview ? new Bitmap(image3) : MakeGrayScale(image3);
                    captureds.Add((newImage, new Point(95, 1225), new Size(470, 470)));
                }
                // Each file is loaded again for the right column at x = 695, 600 pixels to the
                // right, giving each column its own independent bitmap.
                using (Bitmap image1 = new Bitmap(capturedSlots[0].Path))
                {
                    Bitmap newImage = request.IsPreview ? new Bitmap(image1) : MakeGrayScale(image1);
                    captureds.Add((newImage, new Point(695, 105), new Size(470, 470)));
                }
                using (Bitmap image2 = new Bitmap(capturedSlots[1].Path))
                {
                    Bitmap newImage = request.IsPreview ? new Bitmap(image2) : MakeGrayScale(image2);
                    captureds.Add((newImage, new Point(695, 665), new Size(470, 470)));
                }
                using (Bitmap image3 = new Bitmap(capturedSlots[2].Path))
                {
                    Bitmap newImage = request.IsPreview ? new Bitmap(image3) : MakeGrayScale(image3);
                    captureds.Add((newImage, new Point(695, 1225), new Size(470, 470)));
                }

                var logos = new List<(Bitmap bitmap, Point point, Size size)>();
                // Logos are 75x75 here, near the bottom of each column at y = 1620.
                if (!request.IsPreview)
                    logos = new List<(Bitmap bitmap, Point point, Size size)> { (new Bitmap(MainViewModel.Instance.Logo), new Point(13, 1620), new Size(75, 75)), (new Bitmap(MainViewModel.Instance.Logo), new Point(613, 1620), new Size(75, 75)) };

                var qrs = new List<(Bitmap bitmap, Point point, Size size)>();
                // The QR codes sit in the top-left corner of each half, at (0, 0) and (600, 0).
                if (!request.IsPreview)
                    qrs = new List<(Bitmap bitmap, Point point, Size size)> { (GenerateQRCode(request.ImageId, 110, 110), new Point(0, 0), new Size(110, 110)), (GenerateQRCode(request.ImageId, 110, 110), new Point(600, 0), new Size(110, 110)) };

                var pfc = new System.Drawing.Text.PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                var font = new Font(pfc.Families[0], 28);
                var texts = new List<(string text, PointF location, Font font, Brush brush)>();
                var pallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                // Text centers at (57, 1430) and (648, 1430) fall in the side margin beside the
                // third photo; the rotation below turns the text to read upward.
                if (!request.IsPreview)
                    texts = new List<(string text, PointF location, Font font, Brush brush)> {
                        (request.Text, new PointF(57, 1430), font, string.IsNullOrEmpty(pallet.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                        (request.Text, new PointF(648, 1430), font, string.IsNullOrEmpty(pallet.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                    };

                var stickers = new List<(Bitmap bitmap, Point point, Size size)>();
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                // Up to three stickers, each placed twice at x = 395 and x = 995; they overlap the
                // right edge of each tile, which ends at x = 565 or 1165.
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                    {
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 55), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(995, 55), new Size(190, 190)));
                    }
                    if (i == 1)
                    {
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 610), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(995, 610), new Size(190, 190)));
                    }
                    if (i == 2)
                    {
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 1200), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(995, 1200), new Size(190, 190)));
                    }
                }

                // The layer comes from the first theme that has a non-empty Layer, whether or not
                // it is selected, while the print comes from the selected theme. A theme with a
                // Layer must exist, since layerTheme.Layer is read unconditionally below and a
                // null layerTheme ends in the catch block.
                var layerTheme = request.SelectedMenu.Themes.FirstOrDefault(f => !string.IsNullOrEmpty(f.Layer));
                var selectedTheme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using (Bitmap finalImage = new Bitmap(1200, 1800))
                {
                    using (Graphics graphics = Graphics.FromImage(finalImage))
                    {
                        // Arkaplan rengi varsa uygula
                        if (!string.IsNullOrEmpty(pallet?.Background))
                        {
                            var rgb = ColorTranslator.FromHtml(pallet.Background);
                            graphics.Clear(rgb);
                        }

                        if (!string.IsNullOrEmpty(selectedTheme?.Print))
                        {
                            using (Bitmap print = new Bitmap(selectedTheme?.Print))
                                graphics.DrawImage(print, 0, 0, 1200, 1800);
                        }

                        // The layer is drawn after the print and before the photos, stretched to
                        // the full canvas, so photos appear above it.
                        using (Bitmap print = new Bitmap(layerTheme.Layer))
                        {
                            graphics.DrawImage(print, 0, 0, 1200, 1800);
                        }

                        foreach (var i in captureds)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                // The width and height swap keeps the shape of the 470x470 tiles,
                                // so photos are drawn unrotated in square boxes.
                                var newSize = new Size(i.size.Height, i.size.Width);
                                graphics.DrawImage(image, new Rectangle(i.point, newSize));
                                using (var p = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(p, new Rectangle(i.point, newSize));
                            }
                            i.bitmap.Dispose();
                        }
                        foreach (var i in logos)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                // Rotate270FlipNone is a quarter turn counter-clockwise, the
                                // opposite direction from Polacard.
                                image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                            }
                            i.bitmap.Dispose();
                        }
                        foreach (var i in qrs)
                        {
                            using (Bitmap qr = new Bitmap(i.bitmap))
                                graphics.DrawImage(qr, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in stickers)
                        {
                            using (Bitmap sticker = new Bitmap(i.bitmap))
                            {
                                sticker.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                graphics.DrawImage(sticker, new Rectangle(i.point, i.size));
                            }
                            i.bitmap.Dispose();
                        }

                        foreach (var i in texts)
                        {
                            var size = graphics.MeasureString(i.text, i.font);
                            var point = new PointF(i.location.X - (size.Height / 2), i.location.Y + (size.Width / 2));
                            graphics.TranslateTransform(i.location.X, i.location.Y);
                            // A 270-degree rotation around the text center makes the string read
                            // bottom to top; ResetTransform clears it before the next entry.
                            graphics.RotateTransform(270);
                            graphics.DrawString(i.text, i.font, i.brush, new PointF(-size.Width / 2, -size.Height / 2));
                            graphics.ResetTransform();
                        }
                    }

                    captureds.Clear();
                    logos.Clear();
                    qrs.Clear();
                    stickers.Clear();
                    capturedSlots.Clear();

                    // Same result contract as the other layouts: a cloned image, plus a separate
                    // 130x130 QR outside preview.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)finalImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.ImageId, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Builds a single left-hand strip of three 540x540 photos at the Photoroll left-column
        /// positions; the right half is left to the theme print.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse BurgerKing(ImageProcessRequest request)
        {
            try
            {
                var capturedSlots = BuildCapturedSlots(request.Captureds, 3);
                var captureds = new List<(Bitmap bitmap, Point point, Size size)>();
                // All three images are filtered with request.FilterType before cloning, as in
                // Photoroll.
                using (Bitmap image1 = FilterImage(capturedSlots[0].Path, request.FilterType))
                using (Bitmap image2 = FilterImage(capturedSlots[1].Path, request.FilterType))
                using (Bitmap image3 = FilterImage(capturedSlots[2].Path, request.FilterType))
                {
                    captureds.Add((image1.Clone(new Rectangle(0, 0, image1.Width, image1.Height), image1.PixelFormat), new Point(30, 30), new Size(540, 540)));
                    captureds.Add((image2.Clone(new Rectangle(0, 0, image2.Width, image2.Height), image2.PixelFormat), new Point(30, 580), new Size(540, 540)));
                    captureds.Add((image3.Clone(new Rectangle(0, 0, image3.Width, image3.Height), image3.PixelFormat), new Point(30, 1130), new Size(540, 540)));
                }

                var logos = new List<(Bitmap bitmap, Point point, Size size)>();
                if (!request.IsPreview)
                    logos = new List<(Bitmap bitmap, Point point, Size size)> { (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90)) };

                var qrs = new List<(Bitmap bitmap, Point point, Size size)>();
                if (!request.IsPreview)
                    qrs = new List<(Bitmap bitmap, Point point, Size size)> { (GenerateQRCode(request.ImageId, 110, 110), new Point(460, 1680), new Size(110, 110)) };

                var pfc = new System.Drawing.Text.PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                var font = new Font(pfc.Families[0], 28);
                var texts = new List<(string text, PointF location, Font font, Brush brush)>();
                var pallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                    texts = new List<(string text, PointF location, Font font, Brush brush)> {
                        (request.Text, new PointF(300, 1730), font,string.IsNullOrEmpty(pallet?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground)))
                    };

                var stickers = new List<(Bitmap bitmap, Point point, Size size)>();
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                // Up to three stickers, one each, at the same left-column spots as Photoroll
                // without the mirrored copies.
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
                    if (i == 1)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new Size(190, 190)));
                    if (i == 2)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using (Bitmap finalImage = new Bitmap(1200, 1800))
                {
                    using (Graphics graphics = Graphics.FromImage(finalImage))
                    {
                        // No palette background is applied in this layout; the canvas stays
                        // transparent wherever the theme print does not cover it.
                        if (!string.IsNullOrEmpty(theme?.Print))
                        {
                            using (Bitmap print = new Bitmap(theme.Print))
                                graphics.DrawImage(print, 0, 0, 1200, 1800);
                        }

                        foreach (var i in captureds)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                                using (var p = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(p, new Rectangle(i.point, i.size));
                            }
                            i.bitmap.Dispose();
                        }
                        foreach (var i in logos)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in qrs)
                        {
                            using (Bitmap qr = new Bitmap(i.bitmap))
                                graphics.DrawImage(qr, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in stickers)
                        {
                            using (Bitmap sticker = new Bitmap(i.bitmap))
                                graphics.DrawImage(sticker, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }

                        foreach (var i in texts)
                        {
                            var size = graphics.MeasureString(i.text, i.font);
                            var point = new PointF(i.location.X - (size.Width / 2), i.location.Y - (size.Height / 2));
                            graphics.DrawString(i.text, i.font, i.brush, point);
                        }
                    }

                    captureds.Clear();
                    logos.Clear();
                    qrs.Clear();
                    stickers.Clear();
                    capturedSlots.Clear();

                    // Same result contract as the other layouts: a cloned image, plus a separate
                    // 130x130 QR outside preview.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)finalImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.ImageId, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Builds a 2x2 grid from two slots: each photo is drawn in both columns, the first on the
        /// top row and the second on the bottom row, with 130x130 QR codes.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse CaribouStyle(ImageProcessRequest request)
        {
            try
            {
                // Two slots are read even though GetCapturedSizes lists four sizes for this menu
                // type; only capturedSlots[0] and [1] are drawn.
                var capturedSlots = BuildCapturedSlots(request.Captureds, 2);
                var captureds = new List<(Bitmap bitmap, Point point, Size size)>();
                using (Bitmap image1 = FilterImage(capturedSlots[0].Path, request.FilterType))
                using (Bitmap image2 = FilterImage(capturedSlots[1].Path, request.FilterType))
                {
                    // Tiles are 480x480 at x = 60 and 660 and y = 60 and 1140, leaving a large gap
                    // between the rows (y 540 to 1140) for the theme print.
                    captureds.Add((image1.Clone(new Rectangle(0, 0, image1.Width, image1.Height), image1.PixelFormat), new Point(60, 60), new Size(480, 480)));
                    captureds.Add((image2.Clone(new Rectangle(0, 0, image2.Width, image2.Height), image2.PixelFormat), new Point(60, 1140), new Size(480, 480)));
                    captureds.Add((image1.Clone(new Rectangle(0, 0, image1.Width, image1.Height), image1.PixelFormat), new Point(660, 60), new Size(480, 480)));
                    captureds.Add((image2.Clone(new Rectangle(0, 0, image2.Width, image2.Height), image2.PixelFormat), new Point(660, 1140), new Size(480, 480)));
                }

                var logos = new List<(Bitmap bitmap, Point point, Size size)>();
                // The logos use a 91x91 box, one pixel larger than in the other layouts.
                if (!request.IsPreview)
                    logos = new List<(Bitmap bitmap, Point point, Size size)> { (new Bitmap(MainViewModel.Instance.Logo), new Point(60, 1650), new Size(91, 91)), (new Bitmap(MainViewModel.Instance.Logo), new Point(660, 1650), new Size(91, 91)) };

                var qrs = new List<(Bitmap bitmap, Point point, Size size)>();
                // QR codes are generated and drawn at the same 130x130 size, placed at the right
                // of each footer (x = 445 and 1045, y = 1638).
                if (!request.IsPreview)
                    qrs = new List<(Bitmap bitmap, Point point, Size size)> { (GenerateQRCode(request.ImageId, 130, 130), new Point(445, 1638), new Size(130, 130)), (GenerateQRCode(request.ImageId, 130, 130), new Point(1045, 1638), new Size(130, 130)) };

                var pfc = new System.Drawing.Text.PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                var font = new Font(pfc.Families[0], 28);
                var texts = new List<(string text, PointF location, Font font, Brush brush)>();
                var pallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                    texts = new List<(string text, PointF location, Font font, Brush brush)> {
                        (request.Text, new PointF(300, 1725), font, string.IsNullOrEmpty(pallet?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet?.Foreground))),
                        (request.Text, new PointF(900, 1725), font, string.IsNullOrEmpty(pallet?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet?.Foreground))),
                    };

                var stickers = new List<(Bitmap bitmap, Point point, Size size)>();
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                // Up to two stickers, each mirrored at x = 10 and x = 610, one near the top tile
                // (y = 367) and one near the bottom tile (y = 1435).
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                    {
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(10, 367), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(610, 367), new Size(190, 190)));
                    }
                    if (i == 1)
                    {
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(10, 1435), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(610, 1435), new Size(190, 190)));
                    }
                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using (Bitmap finalImage = new Bitmap(1200, 1800))
                {
                    using (Graphics graphics = Graphics.FromImage(finalImage))
                    {
                        // As in BurgerKing, the palette background is not applied here, only the
                        // theme print.
                        if (!string.IsNullOrEmpty(theme?.Print))
                        {
                            using (Bitmap print = new Bitmap(theme.Print))
                                graphics.DrawImage(print, 0, 0, 1200, 1800);
                        }

                        foreach (var i in captureds)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                                using (var p = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(p, new Rectangle(i.point, i.size));
                            }
                            i.bitmap.Dispose();
                        }
                        foreach (var i in logos)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in qrs)
                        {
                            using (Bitmap qr = new Bitmap(i.bitmap))
                                graphics.DrawImage(qr, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in stickers)
                        {
                            using (Bitmap sticker = new Bitmap(i.bitmap))
                                graphics.DrawImage(sticker, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }

                        foreach (var i in texts)
                        {
                            var size = graphics.MeasureString(i.text, i.font);
                            var point = new PointF(i.location.X - (size.Width / 2), i.location.Y - (size.Height / 2));
                            graphics.DrawString(i.text, i.font, i.brush, point);
                        }
                    }

                    captureds.Clear();
                    logos.Clear();
                    qrs.Clear();
                    stickers.Clear();
                    capturedSlots.Clear();

                    // Same result contract as the other layouts: a cloned image, plus a separate
                    // 130x130 QR outside preview.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)finalImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.ImageId, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Produces the same single left strip as BurgerKing: three filtered 540x540 photos, one
        /// logo, one QR, one text line and up to three stickers at identical positions.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Lego(ImageProcessRequest request)
        {
            try
            {
                // Three slots are requested, so placeholders fill any slot without a selected
                // capture.
                var capturedSlots = BuildCapturedSlots(request.Captureds, 3);
                var captureds = new List<(Bitmap bitmap, Point point, Size size)>();
                using (Bitmap image1 = FilterImage(capturedSlots[0].Path, request.FilterType))
                using (Bitmap image2 = FilterImage(capturedSlots[1].Path, request.FilterType))
                using (Bitmap image3 = FilterImage(capturedSlots[2].Path, request.FilterType))
                {
                    captureds.Add((image1.Clone(new Rectangle(0, 0, image1.Width, image1.Height), image1.PixelFormat), new Point(30, 30), new Size(540, 540)));
                    captureds.Add((image2.Clone(new Rectangle(0, 0, image2.Width, image2.Height), image2.PixelFormat), new Point(30, 580), new Size(540, 540)));
                    captureds.Add((image3.Clone(new Rectangle(0, 0, image3.Width, image3.Height), image3.PixelFormat), new Point(30, 1130), new Size(540, 540)));
                }

                var logos = new List<(Bitmap bitmap, Point point, Size size)>();
                if (!request.IsPreview)
                    logos = new List<(Bitmap bitmap, Point point, Size size)> { (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90)) };

                var qrs = new List<(Bitmap bitmap, Point point, Size size)>();
                if (!request.IsPreview)
                    qrs = new List<(Bitmap bitmap, Point point, Size size)> { (GenerateQRCode(request.ImageId, 110, 110), new Point(460, 1680), new Size(110, 110)) };

                var pfc = new System.Drawing.Text.PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                var font = new Font(pfc.Families[0], 28);
                var texts = new List<(string text, PointF location, Font font, Brush brush)>();
                var pallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                // A missing palette gives black text here, because Foreground is read through a
                // null-conditional.
                if (!request.IsPreview)
                    texts = new List<(string text, PointF location, Font font, Brush brush)> {
                        (request.Text, new PointF(300, 1730), font, string.IsNullOrEmpty(pallet?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                    };

                var stickers = new List<(Bitmap bitmap, Point point, Size size)>();
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
                    if (i == 1)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new Size(190, 190)));
                    if (i == 2)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));

                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using (Bitmap finalImage = new Bitmap(1200, 1800))
                {
                    using (Graphics graphics = Graphics.FromImage(finalImage))
                    {
                        // Only the selected theme print sits under the photos; no palette
                        // background is drawn.
                        if (!string.IsNullOrEmpty(theme?.Print))
                        {
                            using (Bitmap print = new Bitmap(theme.Print))
                                graphics.DrawImage(print, 0, 0, 1200, 1800);
                        }

                        foreach (var i in captureds)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                                using (var p = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(p, new Rectangle(i.point, i.size));
                            }
                            i.bitmap.Dispose();
                        }
                        foreach (var i in logos)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in qrs)
                        {
                            using (Bitmap qr = new Bitmap(i.bitmap))
                                graphics.DrawImage(qr, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in stickers)
                        {
                            using (Bitmap sticker = new Bitmap(i.bitmap))
                                graphics.DrawImage(sticker, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }

                        foreach (var i in texts)
                        {
                            var size = graphics.MeasureString(i.text, i.font);
                            var point = new PointF(i.location.X - (size.Width / 2), i.location.Y - (size.Height / 2));
                            graphics.DrawString(i.text, i.font, i.brush, point);
                        }
                    }

                    captureds.Clear();
                    logos.Clear();
                    qrs.Clear();
                    stickers.Clear();
                    capturedSlots.Clear();

                    // Same result contract as the other layouts: a cloned image, plus a separate
                    // 130x130 QR outside preview.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)finalImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.ImageId, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Produces the same single left strip as BurgerKing and Lego, with identical coordinates,
        /// sizes and draw order.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Filmark(ImageProcessRequest request)
        {
            try
            {
                // Three slots are requested, so placeholders fill any slot without a selected
                // capture.
                var capturedSlots = BuildCapturedSlots(request.Captureds, 3);
                var captureds = new List<(Bitmap bitmap, Point point, Size size)>();
                using (Bitmap image1 = FilterImage(capturedSlots[0].Path, request.FilterType))
                using (Bitmap image2 = FilterImage(capturedSlots[1].Path, request.FilterType))
                using (Bitmap image3 = FilterImage(capturedSlots[2].Path, request.FilterType))
                {
                    captureds.Add((image1.Clone(new Rectangle(0, 0, image1.Width, image1.Height), image1.PixelFormat), new Point(30, 30), new Size(540, 540)));
                    captureds.Add((image2.Clone(new Rectangle(0, 0, image2.Width, image2.Height), image2.PixelFormat), new Point(30, 580), new Size(540, 540)));
                    captureds.Add((image3.Clone(new Rectangle(0, 0, image3.Width, image3.Height), image3.PixelFormat), new Point(30, 1130), new Size(540, 540)));
                }

                var logos = new List<(Bitmap bitmap, Point point, Size size)>();
                if (!request.IsPreview)
                    logos = new List<(Bitmap bitmap, Point point, Size size)> { (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90)) };

                var qrs = new List<(Bitmap bitmap, Point point, Size size)>();
                if (!request.IsPreview)
                    qrs = new List<(Bitmap bitmap, Point point, Size size)> { (GenerateQRCode(request.ImageId, 110, 110), new Point(460, 1680), new Size(110, 110)) };

                var pfc = new System.Drawing.Text.PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                var font = new Font(pfc.Families[0], 28);
                var texts = new List<(string text, PointF location, Font font, Brush brush)>();
                var pallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);

                // In preview the texts list stays empty, so the draw loop below does nothing.
                if (!request.IsPreview)
                    texts = new List<(string text, PointF location, Font font, Brush brush)> {
                        (request.Text, new PointF(300, 1730), font, string.IsNullOrEmpty(pallet?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                    };

                var stickers = new List<(Bitmap bitmap, Point point, Size size)>();
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
                    if (i == 1)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new Size(190, 190)));
                    if (i == 2)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));

                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using (Bitmap finalImage = new Bitmap(1200, 1800))
                {
                    using (Graphics graphics = Graphics.FromImage(finalImage))
                    {
                        // Only the selected theme print sits under the photos; no palette
                        // background is drawn.
                        if (!string.IsNullOrEmpty(theme?.Print))
                        {
                            using (Bitmap print = new Bitmap(theme.Print))
                                graphics.DrawImage(print, 0, 0, 1200, 1800);
                        }

                        foreach (var i in captureds)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                                using (var p = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(p, new Rectangle(i.point, i.size));
                            }
                            i.bitmap.Dispose();
                        }
                        foreach (var i in logos)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in qrs)
                        {
                            using (Bitmap qr = new Bitmap(i.bitmap))
                                graphics.DrawImage(qr, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in stickers)
                        {
                            using (Bitmap sticker = new Bitmap(i.bitmap))
                                graphics.DrawImage(sticker, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }

                        foreach (var i in texts)
                        {
                            var size = graphics.MeasureString(i.text, i.font);
                            var point = new PointF(i.location.X - (size.Width / 2), i.location.Y - (size.Height / 2));
                            graphics.DrawString(i.text, i.font, i.brush, point);
                        }
                    }

                    captureds.Clear();
                    logos.Clear();
                    qrs.Clear();
                    stickers.Clear();
                    capturedSlots.Clear();

                    // Same result contract as the other layouts: a cloned image, plus a separate
                    // 130x130 QR outside preview.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)finalImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.ImageId, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Builds a staggered four-photo layout: two portrait 555x800 photos per column, the right
        /// column shifted 60 pixels lower than the left.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse FourCut(ImageProcessRequest request)
        {
            try
            {
                // Four slots are requested, one per photo, with no duplication across columns.
                var capturedSlots = BuildCapturedSlots(request.Captureds, 4);
                var captureds = new List<(Bitmap bitmap, Point point, Size size)>();
                using (Bitmap image1 = FilterImage(capturedSlots[0].Path, request.FilterType))
                using (Bitmap image2 = FilterImage(capturedSlots[1].Path, request.FilterType))
                using (Bitmap image3 = FilterImage(capturedSlots[2].Path, request.FilterType))
                using (Bitmap image4 = FilterImage(capturedSlots[3].Path, request.FilterType))
                {
                    // Left column at x = 30, y = 30 and 860, 830 pixels apart. The right column
                    // starts at x = 615 with y = 90 and 920, so it ends at y = 1720, 60 pixels
                    // lower than the left column, which ends at 1660.
                    captureds.Add((image1.Clone(new Rectangle(0, 0, image1.Width, image1.Height), image1.PixelFormat), new Point(30, 30), new Size(555, 800)));
                    captureds.Add((image2.Clone(new Rectangle(0, 0, image2.Width, image2.Height), image2.PixelFormat), new Point(30, 860), new Size(555, 800)));
                    captureds.Add((image3.Clone(new Rectangle(0, 0, image3.Width, image3.Height), image3.PixelFormat), new Point(615, 90), new Size(555, 800)));
                    captureds.Add((image4.Clone(new Rectangle(0, 0, image4.Width, image4.Height), image4.PixelFormat), new Point(615, 920), new Size(555, 800)));
                }

                var logos = new List<(Bitmap bitmap, Point point, Size size)>();
                if (!request.IsPreview)
                    logos = new List<(Bitmap bitmap, Point point, Size size)> { (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1680), new Size(90, 90)) };

                var qrs = new List<(Bitmap bitmap, Point point, Size size)>();
                // The single QR sits at (480, 1675), under the left column, next to the logo at
                // (30, 1680).
                if (!request.IsPreview)
                    qrs = new List<(Bitmap bitmap, Point point, Size size)> { (GenerateQRCode(request.ImageId, 110, 110), new Point(480, 1675), new Size(110, 110)) };

                var pfc = new System.Drawing.Text.PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                var font = new Font(pfc.Families[0], 28);
                var texts = new List<(string text, PointF location, Font font, Brush brush)>();
                var pallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                // The text center (310, 1725) is roughly the middle of the left column (30 + 555 /
                // 2 = 307.5). Foreground is read without a null check, so a palette must be
                // selected.
                if (!request.IsPreview)
                    texts = new List<(string text, PointF location, Font font, Brush brush)> {
                        (request.Text, new PointF(310, 1725), font, string.IsNullOrEmpty(pallet.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground)))
                    };

                var stickers = new List<(Bitmap bitmap, Point point, Size size)>();
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                // Up to four stickers, each at its own spot near a photo edge; a fifth or later
                // selection is ignored.
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 620), new Size(190, 190)));
                    if (i == 1)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(615, 680), new Size(190, 190)));
                    if (i == 2)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(415, 1450), new Size(190, 190)));
                    if (i == 3)
                        stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(1000, 1510), new Size(190, 190)));
                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using (Bitmap finalImage = new Bitmap(1200, 1800))
                {
                    using (Graphics graphics = Graphics.FromImage(finalImage))
                    {
                        // Arkaplan rengi varsa uygula
                        if (!string.IsNullOrEmpty(pallet.Background))
                        {
                            // As in Photoroll, a non-empty palette Background fills the canvas
                            // before the theme print is drawn.
                            var rgb = ColorTranslator.FromHtml(pallet.Background);
                            graphics.Clear(rgb);
                        }

                        if (!string.IsNullOrEmpty(theme?.Print))
                        {
                            using (Bitmap print = new Bitmap(theme.Print))
                                graphics.DrawImage(print, 0, 0, 1200, 1800);
                        }

                        foreach (var i in captureds)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                            {
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                                using (var p = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(p, new Rectangle(i.point, i.size));
                            }
                            i.bitmap.Dispose();
                        }
                        foreach (var i in logos)
                        {
                            using (Bitmap image = new Bitmap(i.bitmap))
                                graphics.DrawImage(image, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in qrs)
                        {
                            using (Bitmap qr = new Bitmap(i.bitmap))
                                graphics.DrawImage(qr, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }
                        foreach (var i in stickers)
                        {
                            using (Bitmap sticker = new Bitmap(i.bitmap))
                                graphics.DrawImage(sticker, new Rectangle(i.point, i.size));
                            i.bitmap.Dispose();
                        }

                        foreach (var i in texts)
                        {
                            var size = graphics.MeasureString(i.text, i.font);
                            var point = new PointF(i.location.X - (size.Width / 2), i.location.Y - (size.Height / 2));
                            graphics.DrawString(i.text, i.font, i.brush, point);
                        }
                    }

                    captureds.Clear();
                    logos.Clear();
                    qrs.Clear();
                    stickers.Clear();
                    capturedSlots.Clear();

                    // Same result contract as the other layouts: a cloned image, plus a separate
                    // 130x130 QR outside preview.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)finalImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.ImageId, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Sends the last capture, the logo and four layout numbers chosen by decupeCode to a
        /// service on the local machine, and returns the image that service sends back. An unknown
        /// code, a response whose Status is false, or any exception all yield Success false; only
        /// the exception case includes a reason in Message.
        /// </summary>
        [LogAspect]
        public static async Task<ImageProcessResponse> PassPhoto(ImageProcessRequest request, string decupeCode, string countryCode, string deviceName)
        {
            try
            {
                // Each code maps to four integers that are forwarded unchanged, as strings, in
                // Param1 to Param4; lookups match case-sensitively with the default string
                // comparer.
                Dictionary<string, int[]> serverParamMap = new Dictionary<string, int[]>
                {
                    { "BIO", new int[] { 590, 708, 386, 70 } },
                    { "VES", new int[] { 532, 708, 342, 70 } },
                    { "NIST", new int[] { 590, 590, 386, 70 } },
                    { "SCH28", new int[] { 414, 532, 386, 70 } },
                    { "SCH", new int[] { 414, 532, 406, 56 } },
                    { "CA", new int[] { 590, 826, 390, 118 } },
                    { "IR", new int[] { 590, 590, 386, 70 } },
                    { "SCH4", new int[] { 414, 532, 386, 70 } }
                };

                // Both an unknown decupeCode and an entry of the wrong length skip the request and
                // reach the generic failure return below.
                if (serverParamMap.TryGetValue(decupeCode, out var parameters) && parameters.Length == 4)
                {
                    // The identifier is the file name of the current print image without its
                    // extension; it is appended after a slash to the image base address to form
                    // QRPath.
                    var imageId = Path.GetFileNameWithoutExtension(MainViewModel.Instance.OrginalPrintImagePath);
                    var velvalinUrl = @"https://api.jalrafen.com/velvalin/images";
                    var velvalinUrlImage = velvalinUrl + "/" + imageId;

                    var serverRequest = new ServerRequestModel
                    {
                        Base64Captured = ConvertToBase64(request.Captureds.Last().Path),
                        DecupeCode = decupeCode,
                        Param1 = parameters[0].ToString(),
                        Param2 = parameters[1].ToString(),
                        Param3 = parameters[2].ToString(),
                        Param4 = parameters[3].ToString(),
                        Description = $"{countryCode} - {decupeCode} | {DateTime.Now:dd.MM.yyyy} | {deviceName}",
                        Base64Logo = ConvertToBase64(MainViewModel.Instance.Logo),
                        QRPath = velvalinUrlImage
                    };

                    // The request body is the whole ServerRequestModel serialized by Json.NET with
                    // default settings, so property names go out exactly as declared.
                    var req = JsonConvert.SerializeObject(serverRequest);
                    using (var httpClient = new HttpClient())
                    {
                        var requestContent = new StringContent(req, System.Text.Encoding.UTF8, "application/json");
                        var url = "http://127.0.0.1:7000/velvalin_biometric";
                        // The POST is awaited and the body is read as a stream regardless of the
                        // HTTP status code; only the Status field of the parsed body decides
                        // success.
                        var postResponse = await httpClient.PostAsync(url, requestContent);
                        var responseStream = await postResponse.Content.ReadAsStreamAsync();
                        using (var sr = new StreamReader(responseStream))
                        using (var reader = new JsonTextReader(sr))
                        {
                            var jsonSerializer = new JsonSerializer();
                            // Json.NET reads the stream directly into ServerResponseModel; an
                            // empty body deserializes to null, and reading Status on it throws
                            // into the catch block.
                            var response = jsonSerializer.Deserialize<ServerResponseModel>(reader);
                            if (response.Status)
                            {
                                // Only the clone leaves here, so the response does not depend on
                                // the decoded and wrapper bitmaps disposed at the end of this
                                // statement.
                                using (Bitmap decoded = Base64ToImage(response.Base64Captured))
                                using (Bitmap passphotoImg = new Bitmap(decoded))
                                    return new ImageProcessResponse
                                    {
                                        Success = true,
                                        Image = (Bitmap)passphotoImg.Clone(),
                                        QR = null,
                                        Message = "Image processed successfully"
                                    };
                            }
                        }
                    }
                }

                // Reached for an unknown code or a false Status; Message carries no detail in
                // either case.
                return new ImageProcessResponse { Success = false, Image = null, Message = "An error occurred" };
            }
            catch (Exception ex)
            {
                // Unlike the layout methods, this message is built by concatenation, but it has
                // the same form: a fixed prefix followed by ex.Message.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Builds a 200x200 rounded QR image for a chat link that carries the phone number and a
        /// URL-encoded message, returned as a WPF BitmapImage for direct binding. Each intermediate
        /// bitmap is disposed by its using block once the next step has copied it.
        /// </summary>
        [LogAspect]
        public static BitmapImage GenerateWhatsAppQR(string phone, string message)
        {
            // URL-encoding turns spaces into plus signs and escapes reserved characters, so the
            // message survives as a single query value.
            var encodedMessage = HttpUtility.UrlEncode(message);
            // A plus sign is put before the number, so phone is expected as digits with the
            // country code and without a leading plus.
            var whatsappUrl = $"https://wa.me/+{phone}?text={encodedMessage}";
            // Error correction level Q lets roughly a quarter of the code be damaged and still
            // decode, which leaves room for the rounded corners that clip the edges. Each module
            // is 20 pixels; the last argument keeps the quiet-zone border.
            using (var qrGenerator = new QRCodeGenerator())
            using (var qrCodeData = qrGenerator.CreateQrCode(whatsappUrl, QRCodeGenerator.ECCLevel.Q))
            using (var qrCode = new QRCode(qrCodeData))
            using (var bitmap = qrCode.GetGraphic(20, Color.Black, ColorTranslator.FromHtml("#FFF9D9"), true))
            {
                // The 100-pixel radius is applied to the large 20-pixel-per-module bitmap before
                // the downscale to 200x200, so the corners shrink in proportion with the code.
                using (var image = MakeCornersRounded(bitmap, 100))
                using (var resized = ResizeImage(image, 200, 200))
                    return ConvertBitmapToBitmapImage(resized);
            }
        }

        /// <summary>
        /// Cuts a width x height window from the middle of bmp. For an 800x600 source and a 540x540
        /// crop, x = 130 and y = 30; integer division drops a leftover odd pixel to the right or
        /// bottom. When the request is larger than the source, the offsets go negative and the
        /// uncovered area stays transparent.
        /// </summary>
        [LogAspect]
        public static Bitmap CropCenter(Bitmap bmp, int width, int height)
        {
            // Crop alanının başlangıç noktasını hesapla (ortadan)
            int x = (bmp.Width - width) / 2;
            int y = (bmp.Height - height) / 2;

            // Yeni bir bitmap oluştur ve crop edilmiş görüntüyü çiz
            using (Bitmap croppedImage = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(croppedImage))
            {
                // Source and destination rectangles are the same size, so pixels are copied
                // without scaling, starting at the computed offsets.
                g.DrawImage(bmp, new Rectangle(0, 0, width, height), x, y, width, height, GraphicsUnit.Pixel);
                return (Bitmap)croppedImage.Clone();
            }
        }

        /// <summary>
        /// Resizes to a given height and keeps the aspect ratio; the width is truncated, not
        /// rounded. A 1920x1080 source scaled to 540 high gives 1920 x (540 / 1080) = 960 wide.
        /// </summary>
        [LogAspect]
        static Bitmap ScaleByHeight(Bitmap bmp, int height)
        {
            // Orjinal görüntünün oranına göre yeni genişliği hesapla
            int width = (int)(bmp.Width * ((float)height / bmp.Height));

            // Yeni boyutlarda bir bitmap oluştur
            using (Bitmap scaledBmp = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(scaledBmp))
            {
                // Görüntüyü yeni boyutlara çiz
                graphics.DrawImage(bmp, new Rectangle(0, 0, width, height));
                return (Bitmap)scaledBmp.Clone();
            }
        }

        /// <summary>
        /// Resizes to a given width and keeps the aspect ratio, truncating the height. A 1920x1080
        /// source scaled to 540 wide gives 1080 x 0.28125 = 303.75, stored as 303; a result of 0
        /// makes the Bitmap constructor throw.
        /// </summary>
        [LogAspect]
        public static Bitmap ScaleByWidth(Bitmap bmp, int width)
        {
            // Orjinal görüntünün oranına göre yeni yüksekliği hesapla
            int height = (int)(bmp.Height * ((float)width / bmp.Width));

            // Yeni boyutlarda bir bitmap oluştur
            using (Bitmap scaledBmp = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(scaledBmp))
            {
                // Görüntüyü yeni boyutlara çiz
                graphics.DrawImage(bmp, new Rectangle(0, 0, width, height));
                return (Bitmap)scaledBmp.Clone();
            }
        }

        /// <summary>
        /// Loads an image file and returns it upright as a portrait: landscape images get a quarter
        /// turn clockwise, while square and portrait images come back unchanged.
        /// </summary>
        [LogAspect]
        static Bitmap SetDimentation(string path)
        {
            using (var img = new Bitmap(path))
            {
                if (img.Width > img.Height)
                    img.RotateFlip(RotateFlipType.Rotate90FlipNone);

                // The clone lets the returned bitmap outlive img, whose disposal releases the file
                // that new Bitmap(path) keeps locked.
                return (Bitmap)img.Clone();
            }
        }

        /// <summary>
        /// Applies a fixed sepia color matrix through GDI+. Each output channel is a weighted sum
        /// of the input red, green and blue, for example new red = 0.393 R + 0.769 G + 0.189 B;
        /// results above 255 are clamped, and alpha passes through unchanged. The input bitmap is
        /// left untouched.
        /// </summary>
        [LogAspect()]
        public static Bitmap MakeSepia(Bitmap original)
        {
            // Create a new bitmap with the same dimensions as the original
            using (Bitmap newImage = new Bitmap(original.Width, original.Height))
            // Create a graphics object from the new bitmap
            using (Graphics graphics = Graphics.FromImage(newImage))
            {
                // Define a color matrix that represents the sepia effect
                System.Drawing.Imaging.ColorMatrix sepiaMatrix = new System.Drawing.Imaging.ColorMatrix(new float[][]
                {
                    new float[] {0.393f, 0.349f, 0.272f, 0, 0},
                    new float[] {0.769f, 0.686f, 0.534f, 0, 0},
                    new float[] {0.189f, 0.168f, 0.131f, 0, 0},
                    new float[] {0, 0, 0, 1, 0},
                    new float[] {0, 0, 0, 0, 1}
                });

                // Create an image attributes object for the graphics object
                using (System.Drawing.Imaging.ImageAttributes imageAttributes = new System.Drawing.Imaging.ImageAttributes())
                {
                    // Set the color matrix for the image attributes
                    imageAttributes.SetColorMatrix(sepiaMatrix);

                    // Draw the original image onto the new bitmap with the sepia effect applied
                    graphics.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height), 0, 0, original.Width, original.Height, GraphicsUnit.Pixel, imageAttributes);
                }
                // Create a clone of the new bitmap and return it
                return (Bitmap)newImage.Clone();
            }
        }

        /// <summary>
        /// Returns a grayscale copy of original using AForge weights for red, green and blue that
        /// sum to 1.0. The AForge filter returns a new 8-bit grayscale image, which is then cloned
        /// so the method can dispose its own intermediate objects.
        /// </summary>
        [LogAspect]
        public static Bitmap MakeGrayScale(Bitmap original)
        {
            // Create a copy of the original bitmap
            using (Bitmap tmp = new Bitmap(original))
            {
                // A gray value is 0.3 R + 0.59 G + 0.11 B; pure red (255, 0, 0) becomes about 76.
                Grayscale filter = new Grayscale(0.3, 0.59, 0.11);
                using (var gr = filter.Apply(tmp))
                    return (Bitmap)gr.Clone();
            }
        }

        /// <summary>
        /// Encodes the bitmap as PNG and returns the base64 text of those bytes; this is always a
        /// PNG, unlike ConvertToBase64, which keeps the source file's format.
        /// </summary>
        [LogAspect]
        static string ConvertBitmapToBase64(Bitmap bitmap)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Görüntüyü MemoryStream'e kaydediyoruz
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);

                // MemoryStream'deki veriyi byte dizisine çeviriyoruz
                byte[] imageBytes = memoryStream.ToArray();

                // Byte dizisini Base64 stringe çeviriyoruz
                string base64String = Convert.ToBase64String(imageBytes);

                return base64String;
            }
        }

        /// <summary>
        /// Encodes a photo link built from id into a QR code, rounds its corners and stretches it
        /// to exactly width x height. The Guid is written in its default hyphenated form, and the
        /// caller owns the returned bitmap.
        /// </summary>
        [LogAspect]
        public static Bitmap GenerateQRCode(Guid id, int width, int height)
        {
            var photoLink = $"https://photo.jalrafen.com/?photo_id={id}";

            // Each module is rendered at 20 pixels with the quiet zone kept, so the bitmap is
            // large before ResizeImage brings it down to the 110 or 130 pixels the layouts use.
            using (var qrGenerator = new QRCodeGenerator())
            using (var qrCodeData = qrGenerator.CreateQrCode(photoLink, QRCodeGenerator.ECCLevel.Q))
            using (var qrCode = new QRCode(qrCodeData))
            using (var bitmap = qrCode.GetGraphic(20, Color.Black, ColorTranslator.FromHtml("#FFFFFF"), true))
            using (var rounded = MakeCornersRounded(bitmap, 100))
                return ResizeImage(rounded, width, height);
        }

        /// <summary>
        /// Returns a copy of bitmap clipped to a rounded rectangle, with the pixels outside the
        /// four corner arcs left transparent. The input is only read; the caller keeps ownership of
        /// it and of the result.
        /// </summary>
        [LogAspect]
        public static Bitmap MakeCornersRounded(Bitmap bitmap, int cornerRadius)
        {
            // Yeni bir Bitmap oluştur, orijinal görüntü ile aynı boyutlarda olacak.
            using (Bitmap roundedBitmap = new Bitmap(bitmap.Width, bitmap.Height))
            using (Graphics graphics = Graphics.FromImage(roundedBitmap))
            {
                // Starting from full transparency makes everything outside the filled path
                // see-through, and anti-aliasing softens the arc edges.
                graphics.Clear(Color.Transparent);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                // Yuvarlak köşeleri tutacak bir yol oluşturuyoruz.
                using (GraphicsPath path = new GraphicsPath())
                {
                    // Each arc's bounding square has a side of twice the radius; with radius 100,
                    // each corner arc spans a 200x200 box. If twice the radius exceeds the image's
                    // width or height, neighboring arcs overlap.
                    var diameter = cornerRadius * 2;
                    path.AddArc(0, 0, diameter, diameter, 180, 90); // Sol üst köşe
                    path.AddArc(bitmap.Width - diameter, 0, diameter, diameter, 270, 90); // Sağ üst köşe
                    path.AddArc(bitmap.Width - diameter, bitmap.Height - diameter, diameter, diameter, 0, 90); // Sağ alt köşe
                    path.AddArc(0, bitmap.Height - diameter, diameter, diameter, 90, 90); // Sol alt köşe
                    path.CloseFigure();

                    // Yolu içindeki alanı dolduruyoruz.
                    using (var brush = new TextureBrush(bitmap))
                    {
                        // The texture brush tiles the source from the origin, so filling the path
                        // paints each pixel from the same position in the source and the image is
                        // clipped rather than moved.
                        graphics.FillPath(brush, path);
                    }
                }
                return (Bitmap)roundedBitmap.Clone();
            }
        }

        /// <summary>
        /// Stretches image to exactly width x height without keeping the aspect ratio, using
        /// high-quality bicubic interpolation, and returns a new bitmap while leaving the input
        /// intact.
        /// </summary>
        [LogAspect]
        static Bitmap ResizeImage(Bitmap image, int width, int height)
        {
            // Yeni boyutlarda bir Bitmap oluşturuyoruz.
            using (Bitmap resizedImage = new Bitmap(width, height))
            {
                // Graphics nesnesi oluşturuyoruz, yeni Bitmap üzerinde çizim yapacağız.
                using (Graphics graphics = Graphics.FromImage(resizedImage))
                {
                    // Görselin kalitesini ayarlayabilirsiniz.
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    // Bicubic interpolation averages neighboring pixels, which matters most here
                    // because QR images are shrunk by a large factor.
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

                    // Orijinal görseli, yeni boyutlara göre yeniden boyutlandırıyoruz.
                    graphics.DrawImage(image, 0, 0, width, height);
                    return (Bitmap)resizedImage.Clone();
                }
            }
        }

        /// <summary>
        /// Converts a GDI+ bitmap into a WPF BitmapImage by round-tripping it through PNG bytes in
        /// memory.
        /// </summary>
        [LogAspect]
        static BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png); // PNG formatında kaydediyoruz
                // The stream must be rewound after Save, or the decoder would start reading at the
                // end and find no data.
                memoryStream.Seek(0, SeekOrigin.Begin);

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad makes EndInit decode the whole image immediately, so the returned
                // BitmapImage stays valid after the using block disposes the memory stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Loads an image file and returns the base64 text of it re-encoded in its own detected
        /// format, for example JPEG stays JPEG. The bytes come from a fresh encode, not a direct
        /// file copy, so they can differ from the file on disk.
        /// </summary>
        [LogAspect]
        public static string ConvertToBase64(string path)
        {
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(path))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // RawFormat is the format GDI+ detected when loading; saving with it avoids
                    // changing the format. The file stays locked by FromFile until the image is
                    // disposed.
                    image.Save(stream, image.RawFormat);
                    byte[] data = stream.ToArray();
                    var base64 = Convert.ToBase64String(data);
                    return base64;
                }
            }
        }

        /// <summary>
        /// Decodes base64 text into a bitmap; malformed input throws a FormatException from
        /// Convert.FromBase64String.
        /// </summary>
        [LogAspect]
        public static Bitmap Base64ToImage(string base64)
        {
            byte[] bytes = Convert.FromBase64String(base64);
            using (MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length))
                return (Bitmap)System.Drawing.Image.FromStream(ms, true).Clone();
        }

        /// <summary>
        /// Loads an image file and returns a new bitmap with the chosen AForge filter chain applied
        /// in place. NORMAL, or any value not listed in the switch, returns an unmodified copy; the
        /// caller owns the result.
        /// </summary>
        [LogAspect]
        public static Bitmap FilterImage(string path, FILTER_TYPES type)
        {
            using (Bitmap tmp = new Bitmap(path))
            {
                // The working copy is taken before any filter, so the filters never touch the
                // bitmap tied to the file, and disposing tmp releases the file lock.
                var newImage = (Bitmap)tmp.Clone();
                // Filters in each case run in sequence on the same bitmap, so their order changes
                // the result.
                switch (type)
                {
                    case FILTER_TYPES.NORMAL:
                        break;
                    case FILTER_TYPES.RETRO:
                        new Sepia().ApplyInPlace(newImage); // Göre hafif sepya
                        // The contrast step comes after the sepia step, so it stretches the
                        // already-toned colors.
                        new ContrastCorrection(15).ApplyInPlace(newImage); // Kontrast artışı
                        break;
                    // The combined look comes from stronger contrast, a slight darkening and a
                    // 10-degree hue rotation, applied in that order.
                    case FILTER_TYPES.CINEMATIC:
                        new ContrastCorrection(25).ApplyInPlace(newImage); // Daha belirgin kontrast
                        new BrightnessCorrection(-10).ApplyInPlace(newImage); // Hafif karartma
                        new HueModifier(10).ApplyInPlace(newImage); // Hafif renk dönüşümü
                        break;
                    // Blur first softens edges, gamma 1.4 then brightens the midtones, and sepia
                    // last gives the final warm tint; moving sepia earlier would let the gamma
                    // step change the tint.
                    case FILTER_TYPES.DREAMY:
                        new Blur().ApplyInPlace(newImage); // Yumuşak bulanıklık
                        new GammaCorrection(1.4).ApplyInPlace(newImage); // Işık artışı
                        new Sepia().ApplyInPlace(newImage); // Sıcak renk filtresi
                        break;
                }
                return newImage;
            }
        }
    }
}

/*
 * Checks the kiosk's image handling, namely the photo filters, the snapshot sizing pipeline, slot
 * building and QR images, along with the language view model. The filter tests write small
 * single-colour PNGs to the temp folder, run one filter and read the centre pixel of the result,
 * so each filter is judged by the colour of one uniform input. The language test works on the
 * shared LanguageViewModel singleton and puts it back to Turkish afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AForge.Imaging.Filters;
using SelfUI.Enums;
using SelfUI.Handlers;
using SelfUI.Models;
using SelfUI.ViewModel;
using Xunit;

namespace SelfUI.Tests
{
    public class KioskImageTests
    {
        /// <summary>
        /// Writes a width-by-height PNG filled with one grey (R = G = B = level) to a GUID-named
        /// temp file and returns its path; the file is not deleted.
        /// </summary>
        private static string GreyImage(int width, int height, int level)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.FromArgb(level, level, level));
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        private static Color Centre(FILTER_TYPES type, string path)
        {
            // Color is a value type, so the pixel stays valid after the filtered bitmap is
            // disposed.
            using (var bmp = ImageHandler.FilterImage(path, type)) return bmp.GetPixel(bmp.Width / 2, bmp.Height / 2);
        }

        [Fact]
        public void FilterImage_GivesEachFilterItsEffect()
        {
            string path = GreyImage(16, 16, 128);

            // ToArgb compares only the colour value, so NORMAL must give back exactly 128 grey.
            Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), Centre(FILTER_TYPES.NORMAL, path).ToArgb());

            var retro = Centre(FILTER_TYPES.RETRO, path);
            // A sepia tone on grey input shows as red above green above blue.
            Assert.True(retro.R > retro.G && retro.G > retro.B, $"sepia-toned: {retro}");

            var cinematic = Centre(FILTER_TYPES.CINEMATIC, path);
            // CINEMATIC keeps a grey input grey but darkens it from 128 to 118.
            Assert.Equal(Color.FromArgb(118, 118, 118).ToArgb(), cinematic.ToArgb());

            var dreamy = Centre(FILTER_TYPES.DREAMY, path);
            Assert.True(dreamy.R > dreamy.G && dreamy.G > dreamy.B, $"sepia-toned: {dreamy}");
            // On the same input DREAMY must give a brighter green than RETRO, while both stay
            // sepia.
            Assert.True(dreamy.G > retro.G, "gamma lifts the mid tones before the sepia");
        }

        [Fact]
        public void FilterImage_CinematicSetsTheHueOfColouredPixels()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bmp = new Bitmap(8, 8))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.FromArgb(40, 90, 200));
                bmp.Save(path, ImageFormat.Png);
            }
            var c = Centre(FILTER_TYPES.CINEMATIC, path);
            // The input hue is about 221° (blue is largest: 240 + 60 × (40 − 90) / (200 − 40) =
            // 221.25), and CINEMATIC must bring it to between 8° and 12°.
            Assert.InRange(Color.FromArgb(c.R, c.G, c.B).GetHue(), 8f, 12f);
        }

        [Fact]
        public void Snapshot_ProcessedLikeOnSnapshotHasTheMenuSize()
        {
            // Only the first capture size of the POLACARD menu is checked.
            var size = ImageHandler.GetCapturedSizes(MENU_TYPES.POLACARD).First();
            using (var frame = new Bitmap(360, 640))
            {
                // Mirrors a 360×640 portrait frame, then scales it to the menu width, crops the
                // centre to the menu height and sharpens it; the result must be exactly the menu
                // size.
                frame.RotateFlip(RotateFlipType.RotateNoneFlipX);
                using (var scaled = ImageHandler.ScaleByWidth(frame, size.width))
                using (var cropped = ImageHandler.CropCenter(scaled, size.width, size.height))
                using (var applied = new Sharpen().Apply(cropped))
                    Assert.Equal(new Size(size.width, size.height), applied.Size);
            }
        }

        [Fact]
        public void BuildCapturedSlots_PutsSelectedPhotosInTheirSlots()
        {
            var a = new CapturedModel { Path = "a.jpg", IsSelected = true, SlotIndex = 0 };
            var b = new CapturedModel { Path = "b.jpg", IsSelected = true, SlotIndex = 2 };
            var unselected = new CapturedModel { Path = "c.jpg", IsSelected = false, SlotIndex = 1 };
            var outOfRange = new CapturedModel { Path = "d.jpg", IsSelected = true, SlotIndex = 5 };

            // The input is out of slot order and holds an unselected photo and a slot index past
            // the count; only a and b may take slots.
            var slots = ImageHandler.BuildCapturedSlots(new List<CapturedModel> { b, unselected, a, outOfRange }, 3);

            Assert.Same(a, slots[0]);
            Assert.Same(b, slots[2]);
            // The empty middle slot gets a placeholder file named one above its index (slot 1,
            // captured_2.jpg), marked as a preview.
            Assert.EndsWith(Path.Combine("Resources", "Images", "General", "captured_2.jpg"), slots[1].Path);
            Assert.True(slots[1].IsPreview);
            Assert.True(File.Exists(slots[1].Path), "the layouts load every slot's file");
            // A slot count of zero gives an empty list, even with a selected photo.
            Assert.Empty(ImageHandler.BuildCapturedSlots(new List<CapturedModel> { a }, 0));
        }

        [Fact]
        public void GenerateQRCode_IsASquareCodeWithRoundedCorners()
        {
            using (var qr = ImageHandler.GenerateQRCode(Guid.NewGuid(), 130, 130))
            {
                Assert.Equal(new Size(130, 130), qr.Size);
                // A fully transparent corner pixel shows the corners are rounded off.
                Assert.Equal(0, qr.GetPixel(0, 0).A);
                // The 90×90 square from 20 to 109 on both axes must hold both dark and light
                // opaque pixels, that is, actual code modules.
                var inner = Enumerable.Range(20, 90).SelectMany(x => Enumerable.Range(20, 90).Select(y => qr.GetPixel(x, y))).ToList();
                Assert.Contains(inner, p => p.A == 255 && p.R < 60);
                Assert.Contains(inner, p => p.A == 255 && p.R > 200);
            }
        }

        [Fact]
        public void LanguageViewModel_SwitchesLanguage()
        {
            var languages = LanguageViewModel.Instance;
            var changed = new List<string>();
            // Records property names so that the indexer's change notification can be checked.
            languages.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            try
            {
                languages.CurrentLanguage = "EN";
                Assert.Equal("Cash", languages.Translate("Cash"));
                languages.CurrentLanguage = "TR";
                Assert.Equal("Nakit", languages["Cash"]);
                // "Item[]" is the name WPF bindings on an indexer listen for, so raising it
                // refreshes every translated text.
                Assert.Contains("Item[]", changed);
                // A key with no translation comes back unchanged.
                Assert.Equal("NoSuchKey", languages.Translate("NoSuchKey"));
                languages.CurrentLanguage = "DE";
                // An unknown language code still gives the Turkish text.
                Assert.Equal("Nakit", languages.Translate("Cash"));
            }
            finally { languages.CurrentLanguage = "TR"; }
        }
    }
}

/*
 * Option records that a menu's screens list, each a SelectableModel so a view can highlight one
 * through IsSelected and show its ImagePath. Of their own properties, only PaperModel.Price raises
 * PropertyChanged; the rest are plain, so bound views miss later changes to them. BarcodeModel
 * stands apart as a plain record.
 */
using SelfUI.Enums;

namespace SelfUI.Models
{
    public class CountryModel : SelectableModel
    {
        public int CountryId { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string DecupeCode { get; set; }
    }

    public class DocumentModel : SelectableModel
    {
        public int DocumentId { get; set; }
        public string Document { get; set; }
    }

    public class LanguageModel : SelectableModel
    {
        public int LanguageId { get; set; }
        public string LanguageCode { get; set; }
    }

    public class PaperModel : SelectableModel
    {
        public int Count { get; set; }
        public string Currency { get; set; }
        public int DefaultPrice { get; set; }

        private int _price;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the new value equals the old one.
        /// </summary>
        public int Price { get { return _price; } set { _price = value; OnPropertyChanged(); } }
    }

    public class PaymentModel : SelectableModel
    {
        public PAYMENT_TYPES Type { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
    }

    public class PalleteModel : SelectableModel
    {
        public int Index { get; set; }
        public string Background { get; set; }
        public string Foreground { get; set; }
    }

    public class ThemeModel : SelectableModel
    {
        public int Index { get; set; }
        public string Preview { get; set; }
        public string Print { get; set; }
        public string Layer { get; set; }
    }

    public class StickerModel : SelectableModel
    {
        public int Index { get; set; }
        public string Sticker { get; set; }
    }

    public class CapturedModel : SelectableModel
    {
        public string Path { get; set; }
        public bool IsPreview { get; set; }
        /// <summary>
        /// Nullable, so a capture can exist without any slot index.
        /// </summary>
        public int? SlotIndex { get; set; }
    }

    public class BarcodeModel
    {
        public int Id { get; set; }
        public string Barcode { get; set; }
        public int Discount { get; set; }
        /// <summary>
        /// An int rather than a bool, so callers test it against a number.
        /// </summary>
        public int IsActive { get; set; }
    }
}

/*
 * One menu the booth offers, with the option lists a customer picks from. It derives from
 * ViewModelBase, not SelectableModel, so it has no IsSelected. Only Name, ShortDesc and ImagePath
 * notify bound views when they are set.
 */
using System.Collections.Generic;
using SelfUI.Base;
using SelfUI.Enums;

namespace SelfUI.Models
{
    public class MenuModel : ViewModelBase
    {
        private string _name;
        public string Name { get { return _name; } set { _name = value; OnPropertyChanged(); } }

        private string _shortDesc;
        public string ShortDesc { get { return _shortDesc; } set { _shortDesc = value; OnPropertyChanged(); } }

        private string _imagePath;
        public string ImagePath { get { return _imagePath; } set { _imagePath = value; OnPropertyChanged(); } }

        public string ProductPath { get; set; }
        public MENU_TYPES Type { get; set; }
        public bool Discount { get; set; }
        public bool Email { get; set; }
        public int OrderIndex { get; set; }
        /// <summary>
        /// Each list starts empty rather than null, so a menu without countries, papers or other
        /// options enumerates nothing instead of throwing.
        /// </summary>
        public List<CountryModel> Countries { get; set; } = new List<CountryModel>();
        public List<DocumentModel> Documents { get; set; } = new List<DocumentModel>();
        public List<PaperModel> Papers { get; set; } = new List<PaperModel>();
        public List<PaymentModel> Payments { get; set; } = new List<PaymentModel>();
        public List<PalleteModel> Pallets { get; set; } = new List<PalleteModel>();
        public List<ThemeModel> Themes { get; set; } = new List<ThemeModel>();
        public List<StickerModel> Stickers { get; set; } = new List<StickerModel>();
    }
}

using SelfUI.Base;

namespace SelfUI.Models
{
    /// <summary>
    /// A choice the views list, highlighted while IsSelected.
    /// </summary>
    public class SelectableModel : ViewModelBase
    {
        private bool _isSelected;
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; OnPropertyChanged(); } }

        private string _imagePath;
        public string ImagePath { get { return _imagePath; } set { _imagePath = value; OnPropertyChanged(); } }
    }
}

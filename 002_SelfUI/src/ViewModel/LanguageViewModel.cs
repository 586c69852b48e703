using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using SelfUI.Base;

namespace SelfUI.ViewModel
{
    /// <summary>
    /// Texts in the kiosk's languages, from Resources/Languages.json beside the program
    /// ({ "TR": { key: text }, "EN": { ... } }). Views bind to [key], which follows CurrentLanguage.
    /// </summary>
    public class LanguageViewModel : ViewModelBase
    {
        private static readonly Lazy<LanguageViewModel> _instance = new Lazy<LanguageViewModel>(() => new LanguageViewModel());
        public static LanguageViewModel Instance => _instance.Value;

        private readonly Dictionary<string, Dictionary<string, string>> _texts;
        private string _currentLanguage = "TR";

        private LanguageViewModel()
        {
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Languages.json");
            var texts = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                : new Dictionary<string, Dictionary<string, string>>();
            _texts = new Dictionary<string, Dictionary<string, string>>(texts, StringComparer.OrdinalIgnoreCase);
        }

        public string CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                _currentLanguage = value;
                OnPropertyChanged();
                OnPropertyChanged("Item[]");
            }
        }

        public string this[string key] => Translate(key);

        /// <summary>The text for key in the current language, else in Turkish, else the key itself.</summary>
        public string Translate(string key)
        {
            if (_texts.TryGetValue(CurrentLanguage ?? "", out var texts) && texts.TryGetValue(key, out var text))
                return text;
            if (_texts.TryGetValue("TR", out texts) && texts.TryGetValue(key, out text))
                return text;
            return key;
        }
    }
}

 /*
  * Looks up localized text by key and switches the whole process to a chosen language. SetCulture
  * records the culture name and raises change events so bound views refresh. GetText reapplies
  * that culture whenever the current UI culture differs from it, for example on a thread started
  * before the switch. Instance starts null and is not assigned in this class.
  */
 #region Namespaces

using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;

using Microsoft.Extensions.Localization;

#endregion Namespaces

namespace FenvaTix.Base.Student.Managers
{
    public class StringTableManager : INotifyPropertyChanged
    {
        public static StringTableManager Instance = null;

        private readonly IStringLocalizer _localizer;
        private string _language = null;
        public string CurrentLanguage
        {
            get
            {
                return _language;
            }
        }

        public bool IsRtl
        {
            get
            {
                return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
            }
        }

        public StringTableManager(IStringLocalizer localizer)
        {
            _localizer = localizer;
        }

        public string GetText(string key)
        {
            // Does nothing until SetCulture has succeeded once; names are compared exactly, so
            // "en-US" against "fr-FR" triggers a reset.
            if (_language != null && CultureInfo.CurrentUICulture.Name != _language)
            {
                SetCulture(_language);
            }

            return _localizer.GetString(key);
        }

        public object this[string key]
        {
            get
            {
                return GetText(key);
            }
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<CultureInfo> CultureChanged;

        #endregion Events

        public void SetCulture(string language)
        {
            try
            {
                var culture = new CultureInfo(language);
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
                // Setting the default thread cultures lets threads created later start in the same
                // culture.
                CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = culture;

                _language = culture.Name;
                // An empty property name signals that every property changed, so indexer bindings
                // re-read all keys.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
                CultureChanged?.Invoke(this, culture);
            }
            catch (Exception error)
            {
                // An unknown name such as "xx-YY" lands here, leaving _language unchanged and
                // raising no events.
                LogManager.Log($"{nameof(StringTableManager)}.{nameof(SetCulture)} Exception: {error.Message}");
            }
        }
    }
}

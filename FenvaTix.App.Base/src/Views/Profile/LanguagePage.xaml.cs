/*
 * Lets the user pick one of thirteen fixed app languages, apply it locally, report it to the
 * server and reload startup data while a loading popup is shown. The constructor preselects the
 * entry whose two-letter prefix matches the current language and falls back to de-DE. With isLogin
 * true the page shows a title and submit button instead of the navigation bar. Submitting clears
 * the pending language-selection flag in session data, stores that data and makes the main page
 * the navigation root.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Util;
using Microsoft.Maui.Controls;
using Mopups.Pages;
using Mopups.Services;

namespace FenvaTix.App.Base.Views.Profile
{
    public partial class LanguagePage : ContentPage
    {
        public LanguagePage(bool isLogin = false)
        {
            _isLogin = isLogin;
            // initialize selected item
            string code = StringTableManager.Instance.CurrentLanguage?.Substring(0, 2)?.ToLower();
            // The current language is lowercased and matched on its first two letters, so "EN-gb"
            // selects en-US; a null current language matches nothing and leads to the de-DE
            // fallback.
            var item = Languages.FirstOrDefault(x => x.Code.Substring(0, 2) == code);
            if (item != null)
                item.IsSelected = true;
            else
                Languages.First(x => x.Code == "de-DE").IsSelected = true;

            InitializeComponent();
        }

        private readonly bool _isLogin;

        /// <summary>
        /// Set while a submit is running so repeated taps return early instead of storing data and
        /// navigating twice.
        /// </summary>
        private bool _Clicked;

        /// <summary>
        /// In the login flow the page is shown without a navigation bar but with a title and a
        /// submit button; otherwise the reverse.
        /// </summary>
        public bool HasNavigationBar => !_isLogin;

        public bool HasTitleText => _isLogin;

        public bool HasSubmitButton => _isLogin;

        public class Language : INotifyPropertyChanged
        {
            public string Code { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Built from the lowercased two-letter prefix, so "pt-PT" gives "flag_pt".
            /// </summary>
            public string Icon => $"flag_{Code.Substring(0, 2).ToLower()}";

            private bool _IsSelected;
            public bool IsSelected
            {
                get => _IsSelected;
                set
                {
                    _IsSelected = value;
                    // CallerMemberName passes "IsSelected" as the property name, so bound views
                    // update when the selection moves.
                    OnPropertyChanged();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public System.Collections.Generic.List<Language> Languages { get; } = new System.Collections.Generic.List<Language>
        {
            new Language{ Code = "ar-AR", Name = "العربية" },
            new Language{ Code = "de-DE", Name = "Deutsch" },
            new Language{ Code = "en-US", Name = "English" },
            new Language{ Code = "es-ES", Name = "Español" },
            new Language{ Code = "el-GR", Name = "Ελληνική" },
            new Language{ Code = "fr-FR", Name = "Français" },
            new Language{ Code = "hr-HR", Name = "Hrvatski" },
            new Language{ Code = "it-IT", Name = "Italiano" },
            new Language{ Code = "pl-PL", Name = "Polski" },
            new Language{ Code = "pt-PT", Name = "Português" },
            new Language{ Code = "ru-RU", Name = "Русский" },
            new Language{ Code = "ro-RO", Name = "Românesc" },
            new Language{ Code = "tr-TR", Name = "Türkçe" }
        };
        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public Command OnLanguageSelected
        {
            get
            {
                return new Command<LanguagePage.Language>(async (selectedLanguage) =>
                {
                    // Clears every earlier selection so only the tapped entry ends up selected.
                    foreach (var item in Languages.Where(x => x.IsSelected))
                        item.IsSelected = false;
                    selectedLanguage.IsSelected = true;

                    // The culture is applied locally before the server call and is not reverted if
                    // that call or the reload fails.
                    StringTableManager.Instance.SetCulture(selectedLanguage.Code);
                    // show loading popup
                    await MopupService.Instance.PushAsync(new LoadingIndicatorPopup(), true);
                    bool ready = true;
                    try
                    {
                        RequestManager requestManager = new RequestManager();
                        // The server receives only the two-letter prefix, for example "ro" for
                        // "ro-RO".
                        Response response = await requestManager.SetLanguage(new SetLanguageRequest { Language = selectedLanguage.Code.Substring(0, 2) });
                        // Status "101" is not treated as an error: startup data is still reloaded
                        // and a notice is shown afterwards. Any status other than "100" or "101"
                        // throws into the catch below.
                        if (response.Status == "101")
                            ready = false;
                        else if (response.Status != "100")
                            throw new System.Exception($"SetLanguage.Status: {response.Status}");

                        // reload startup data
                        await RequestHelper.Instance.LoadStartupData();

                    }
                     catch (System.Exception error)
                    {
                        // A failure in the request or the reload is logged, the loading popup is
                        // removed and an error popup shows the exception message; the return skips
                        // the not-ready notice.
                        LogManager.Log($"SetLanguage Exception: {error.Message}");
                        // hide loading popup
                        if (MopupService.Instance.PopupStack.Count > 0)
                            await MopupService.Instance.PopAllAsync();
                        // show notification popup
                        var notificationPopup = new NotificationPopup
                        {
                            Type = NotificationPopup.NotificationPopupType.Error,
                            Message = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), error.Message)
                        };
                        await MopupService.Instance.PushAsync(notificationPopup, true);

                        return;
                    }

                    // hide loading popup
                    if (MopupService.Instance.PopupStack.Count > 0)
                        await MopupService.Instance.PopAllAsync();

                    // show change language notification popup
                    if (!ready)
                    {
                        // Shown only for status "101", after the loading popup is gone, as a
                        // success-type popup carrying the not-ready text.
                        var notificationPopup = new NotificationPopup
                        {
                            Type = NotificationPopup.NotificationPopupType.Success,
                            Message = StringTableManager.Instance.GetText("DC3_Language_NotReady")
                        };
                        await MopupService.Instance.PushAsync(notificationPopup, true);
                    }
                });
            }
        }

        public Command OnSubmitClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (_Clicked)
                        return;
                    _Clicked = true;
                    // Clearing this flag and then storing the session data under LocalData
                    // persists that the language choice has been made.
                    SessionData.Instance.Data.RequireLanguageSelection = null;
                    await DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Instance.Data);
                    // start app
                    await StartApp();
                    // Reset only after navigation finishes, so the guard covers the whole
                    // store-and-start sequence.
                    _Clicked = false;
                });
            }
        }

        private async Task StartApp()
        {
            // The main page is inserted beneath this page and the stack is popped to its root
            // without animation.
            Navigation.InsertPageBefore(DCApplication.Instance.GetMainPage(), this);
            await Navigation.PopToRootAsync(false);
        }
    }
}

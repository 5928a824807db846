/*
 * Runs a login screen. Email and Password feed CanSubmit, and bound commands move focus, open the
 * reset-password or register pages, or submit a login. Subclasses supply the password entry and
 * the loading overlay controls through abstract properties. Submitting sends the credentials
 * through RequestManager, creates the session, loads startup data and rearranges the navigation
 * stack so the main page becomes root. A single _ClickLock flag is shared by the navigating
 * commands so only one of them runs at a time. Back presses close an open popup first and
 * otherwise quit the app.
 */
using System.Threading.Tasks;
using FenvaTix.App.Base.Controls;
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Helpers;
using FenvaTix.App.Base.Managers;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Mopups.Services;
using RequestHelper = FenvaTix.App.Base.Managers.RequestHelper;

namespace FenvaTix.App.Base.Views.Login
{
    public abstract partial class LoginPageBase : ContentPage
    {
        private string _Email;
        private string _Password;
        /// <summary>
        /// Shared by the reset, register and submit commands. It is set before their awaited work
        /// and cleared after it, so repeated taps while one is running are ignored.
        /// </summary>
        private bool _ClickLock = false;

        /// <summary>
        /// Implemented by the concrete page. OnEmailReturn moves focus to passwordEntry, and
        /// ShowLoading and HideLoading toggle loading and loadingIndicator, where the indicator may
        /// be null.
        /// </summary>
        public abstract PasswordEntry passwordEntry { get; }
        public abstract Grid loading { get; }
        public abstract LoadingIndicator loadingIndicator { get; }

        public LoginPageBase()
        {
            
        }

        public string EmailGlyph => AppConfigManager.Instance.LoginEmailGlyph;

        public string EmailPlaceholder => StringTableManager.Instance.GetText(AppConfigManager.Instance.LoginEmailPlaceholder);

        protected override void OnAppearing()
		{
			base.OnAppearing();
            PlatformUtil.SetDefaultScreenOrientation();
        }

        /// <summary>
        /// Fills the localized version template with the installed app's version string.
        /// </summary>
        public string Version => string.Format(StringTableManager.Instance.GetText("DC3_Profile_Version"), AppInfo.VersionString);

        /// <summary>
        /// True only when both fields are non-empty. Whitespace-only text still counts, so a single
        /// space in each field enables submit.
        /// </summary>
        public bool CanSubmit => !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password);

        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                _Email = value;
                // Each setter also raises CanSubmit, so anything bound to it refreshes as the user
                // types.
                OnPropertyChanged(nameof(Email));
                OnPropertyChanged(nameof(CanSubmit));
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
                OnPropertyChanged(nameof(Password));
                OnPropertyChanged(nameof(CanSubmit));
            }
        }

        public Command OnEmailReturn
        {
            get
            {
                // Each get builds a new Command. Its can-execute check reads Email when it is
                // called, so an empty e-mail blocks moving to the password field.
                return new Command(() =>
                {
                    passwordEntry.Focus();
                }, () =>
                {
                    return !string.IsNullOrEmpty(Email);
                });
            }
        }

        public Command OnPasswordReturn
        {
            get
            {
                return new Command(() =>
                {
                    // Reuses the submit path, so the click lock and loading overlay also apply to
                    // keyboard submits.
                    OnSubmitClicked.Execute(this);
                }, () =>
                {
                    return CanSubmit;
                });
            }
        }

        public Command OnResetPasswordClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (!_ClickLock)
                    {
                        _ClickLock = true;
                        // Clears the typed password before leaving, and hands the current Email to
                        // the reset page factory.
                        Password = string.Empty;
                        await Navigation.PushAsync(DCApplication.Instance.GetResetPasswordPage(Email));
                        _ClickLock = false;
                    }
                });
            }
        }

        public Command OnRegisterClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (!_ClickLock)
                    {
                        _ClickLock = true;
                        await Navigation.PushAsync(DCApplication.Instance.GetRegisterPage(false));
                        _ClickLock = false;
                    }
                });
            }
        }        

        /// <summary>
        /// Logs in with the typed e-mail and password, creates the session, loads the startup data
        /// and makes the main page root. A refused login or a failed request shows an error popup
        /// and stays on this page.
        /// </summary>
        public Command OnSubmitClicked => new Command(async () =>
        {
            if (_ClickLock)
                return;

            _ClickLock = true;
            IsLoading = true;

            var errorMsg = string.Empty;
            try
            {
                var response = await new RequestManager().Login(new LoginRequest { Email = Email, Password = Password });

                // Only status "100" is treated as success. A null response or any other status
                // falls through to the invalid-login message.
                if (response?.Status == "100")
                {
                    await SessionData.Instance.CreateNewSession(response.SessionId, Email, Password);
                    await RequestHelper.Instance.LoadStartupData();

                    // Inserting the main page beneath the current root and then popping to root
                    // leaves it alone on the stack: [Login] becomes [Main, Login], then [Main].
                    Navigation.InsertPageBefore(DCApplication.Instance.GetMainPage(), Navigation.NavigationStack.First());
                    await Navigation.PopToRootAsync(false);
                }
                else
                {
                    errorMsg = StringTableManager.Instance.GetText(AppConfigManager.Instance.LoginInvalidErrorKey);
                }
            }
            catch (Exception ex)
            {
                LogManager.Log("Login Exception: " + ex.Message);
                errorMsg = StringTableManager.Instance.GetText("DC3_Login_Error");
            }

            // The overlay is hidden on every path before an error popup is pushed. The lock is
            // released only after that push completes.
            IsLoading = false;
            if (!string.IsNullOrEmpty(errorMsg))
            {
                await MopupService.Instance.PushAsync(new NotificationPopup(NotificationPopup.NotificationPopupType.Error, errorMsg));
            }
            _ClickLock = false;
        });

        /// <summary>
        /// Navegación de regreso. Valída que no existan mensajes Mopup emergentes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // With a popup open, the top one is closed and returning true consumes the press, so
            // the page stays.
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                MainThread.BeginInvokeOnMainThread(async () => { await MopupService.Instance.PopAsyncSecure(true); });
                return true;
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The short delay lets the back press be handled before the app quits on the
                    // main thread.
                    await Task.Delay(300);
                    Application.Current.Quit();
                });
            }

            // Without popups, the quit is only scheduled, and the base result is still returned
            // for this press.
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Write-only switch: true shows the overlay and then starts the indicator, while false
        /// stops the indicator and then hides the overlay.
        /// </summary>
        private bool IsLoading
        {
            set
            {
                if (value)
                {
                    ShowLoading();
                }
                else
                {
                    HideLoading();
                }
            }
        }

        private void ShowLoading()
        {
            loading.IsVisible = true;
            loadingIndicator?.Start();
        }

        private void HideLoading()
        {
            loadingIndicator?.Stop();
            loading.IsVisible = false;
        }
    }
}

#if ANDROID
using Android.Content.Res;
#endif
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Views.Dashboard;
using FenvaTix.App.Base.Views.Demo;
using FenvaTix.App.Base.Views.List;
using FenvaTix.App.Base.Views.Login;
using FenvaTix.App.Base.Views.Profile;
using FenvaTix.App.Base.Views.Start;
using FenvaTix.App.Base.Views.Test;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Session.Demo;
using FenvaTix.Base.Student.Session.Test;
using FenvaTix.Base.Student.Util;
using Mopups.Services;
using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core.Notifications;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static FenvaTix.App.Base.Views.Dashboard.DashboardPage;
using Tab = FenvaTix.App.Base.Views.Dashboard.DashboardPage.Tab;
using Test = FenvaTix.Base.Student.Session.Test.Test;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Handlers;

namespace FenvaTix.App.Base
{
    /// <summary>
    /// Base application shared by the student apps. Subclasses supply the OneSignal id and may
    /// override the page factories to swap in their own screens.
    /// </summary>
    public abstract class DCApplication : Microsoft.Maui.Controls.Application
    {
        /// <summary>
        /// Set while a link or notification is being handled so a second one arriving during that
        /// work is ignored. It is only reset at the end of a successful run, so an exception midway
        /// leaves it set.
        /// </summary>
        private static bool _AppLinkLock = false;

        public abstract string OneSignalId { get; }

        public abstract int iOSAppId { get; }

        /// <summary>
        /// A subclass that returns null for OneSignalId turns off all push handling and skips the
        /// notification consent step.
        /// </summary>
        public bool SupportsPushNotifications => OneSignalId != null;

        public static DCApplication Instance => Current as DCApplication;

        public DCApplication()
        {
#if ANDROID
            // Removes the native Android underline, tint and padding from every Entry and Editor,
            // app-wide, once the app is constructed.
            Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("Entry", (handler, view) => {
                handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
                handler.PlatformView.SetBackgroundColor(Android.Graphics.Color.Transparent);
                handler.PlatformView.SetPadding(0, 0, 0, 0);
            });
            Microsoft.Maui.Handlers.EditorHandler.Mapper.AppendToMapping("Editor", (handler, view) => {
                handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
                handler.PlatformView.SetBackgroundColor(Android.Graphics.Color.Transparent);
                handler.PlatformView.SetPadding(0, 0, 0, 0);
            });
#endif

            // Set inheritable managers and singletons
            DataCache.Instance = new Managers.DataCache();
            // These singletons are assigned before the session is loaded because the session load
            // and the culture lookup below use them.
            RequestHelper.Instance = new Managers.RequestHelper();
            StringTableManager.Instance = new StringTableManager(ServiceHelper.GetService<Microsoft.Extensions.Localization.IStringLocalizer<FenvaTix.Base.Student.Resx.AppResources>>());
            // Blocks the constructor until the cached session is read, so GetMainPage can decide
            // the first screen synchronously.
            SessionData.Instance.LoadFromCache().Wait();

            //Import from Titanium app
            if (string.IsNullOrEmpty(SessionData.Instance.Data?.SessionId))
            {
                // Only runs when there is no session yet, so an existing session is never
                // overwritten by the old app's data.
                ImportTitaniumSession();
            }

            if (!string.IsNullOrEmpty(SessionData.Instance.StartupData?.User?.Language))
            {
                StringTableManager.Instance.SetCulture(SessionData.Instance.StartupData.User.Language);
            }

            if (SupportsPushNotifications)
            {
                // The click handler is attached before Initialize so a notification that launched
                // the app is not missed.
                OneSignal.Notifications.Clicked += NotificationOpened;
                OneSignal.Initialize(OneSignalId);
                OneSignal.Location.IsShared = false;
            }
        }

        #region Get Pages

        public virtual LoginPageBase GetLoginPage() => new LoginPage();

        public virtual ResetPasswordPageBase GetResetPasswordPage(string email) => new ResetPasswordPage(email);

        public virtual ProfilePageBase GetProfilePage() => new ProfilePage();

        public virtual Views.Profile.RegionPageBase GetRegionPage(bool isLogin = true) => new Views.Profile.RegionPage(isLogin);

        public virtual StartPageBase GetStartPage() => new StartPage();

        public virtual Microsoft.Maui.Controls.ContentPage GetDashboardPage(Tab tab = Tab.Test) => new DashboardPage(tab);

        public virtual ListPageBase GetListPage(bool isHomeworkMode = false, Action homeworkUpdated = null) => new ListPage(isHomeworkMode, homeworkUpdated);

        public virtual TestPageBase GetTestPage(TestPageBase.TestPageType type = TestPageBase.TestPageType.All) => new TestPage(type);

        public virtual QuestionPageBase GetQuestionPage(Test test) => new QuestionPage(test);

        public virtual ResultPageBase GetResultPage(Test test) => new ResultPage(test);

        public virtual AwardPageBase GetAwardPage(AwardType type, BasicTasksLicenseClass basicTasksLicenseClass = null) => new AwardPage(type, basicTasksLicenseClass);

        public virtual RegisterPageBase GetRegisterPage(bool isAddOn = false) => new RegisterPage(isAddOn);

        public virtual RegisterAccountPageBase GetRegisterAccountPage(RegisterPageBase.RegisterAccountData registerAccountData) => new RegisterAccountPage(registerAccountData);

        public virtual Views.Demo.RegionPageBase GetDemoRegionPage(DemoAccount demoAccount) => new Views.Demo.RegionPage(demoAccount);

        public virtual RegionDetailPageBase GetDemoRegionDetailPage(DemoAccount demoAccount) => new RegionDetailPage(demoAccount);

        /// <summary>
        /// Returns the first screen from the session state. Each check runs only when the ones
        /// above it pass, so a user without a session always sees login first.
        /// </summary>
        public Microsoft.Maui.Controls.Page GetMainPage()
        {
            // Flow:
            // - Login
            // - Select region
            // - Select language
            // - Ask push notifications permission
            // - Start page

            if (string.IsNullOrEmpty(SessionData.Instance.Data?.SessionId))
            {
                return GetLoginPage();
            }
            else if (SessionData.Instance.Data?.RequireRegionSelection == true)
            {
                return GetRegionPage();
            }
            else if (SessionData.Instance.StartupData?.Settings?.HasForeignLanguages == true && SessionData.Instance.Data?.RequireLanguageSelection == true)
            {
                return new LanguagePage(true);
            }
            else if (SupportsPushNotifications && SessionData.Instance?.Data?.PushNotificationsEnabled == null)
            {
                // When the OS already grants permission, the consent page is skipped and the
                // choice is stored as enabled. Control then falls through to the start page.
                if (OneSignal.Notifications.PermissionNative() == OneSignalSDK.DotNet.Core.Notifications.NotificationPermission.Authorized)
                {
                    SessionData.Instance.Data.PushNotificationsEnabled = true;
                    DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Instance.Data).Wait();
                }
                else
                {
                    return new NotificationsPage();
                }
            }

            return GetStartPage();
        }

        public Microsoft.Maui.Controls.NavigationPage GetNavigationPage(Microsoft.Maui.Controls.Page root)
        {
            return new NavigationPage(root) { FlowDirection = GetFlowDirection(CultureInfo.CurrentUICulture) };
        }

        protected Microsoft.Maui.Controls.NavigationPage GetMainNavigationPage()
        {
            // Each call adds another handler, so this is meant to be called once for the main
            // page.
            StringTableManager.Instance.CultureChanged += (object sender, CultureInfo info) =>
            {
                Instance.MainPage.FlowDirection = GetFlowDirection(info);
            };

            return GetNavigationPage(GetMainPage());
        }

        private FlowDirection GetFlowDirection(CultureInfo cultureInfo)
        {
            return cultureInfo.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        #endregion

        public event EventHandler AppWillSleep;

        public event EventHandler AppWillResume;

        protected override void OnSleep()
        {
            base.OnSleep();
            AppWillSleep?.Invoke(this, new EventArgs());
        }

        protected override void OnResume()
        {
            base.OnResume();
            AppWillResume?.Invoke(this, new EventArgs());
        }

        private void NotificationOpened(object sender, NotificationClickedEventArgs e)
        {
            // Rebuilds navigation as start page plus dashboard on the list tab, after refreshing
            // startup data. A failed refresh is only logged and navigation still proceeds.
            async void HandleListPage()
            {
                _AppLinkLock = true;
                // The short delay lets the app finish resuming before popups and navigation run.
                await Task.Delay(100);

                await MopupService.Instance.PushAsync(new LoadingIndicatorPopup(), true);

                try
                {
                    await RequestHelper.Instance.LoadStartupData();
                }
                catch (Exception ex)
                {
                    LogManager.Log("NotificationOpened LoadStartupData Exception: " + ex.Message);
                }
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAllAsync(true);
                }

                // Modal pages are closed first, because InsertPageBefore and PopToRootAsync act
                // only on the plain navigation stack.
                while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PopModalAsyncSecure(false);
                }

                // Insert new starting page in navigation stack
                Application.Current.MainPage.Navigation.InsertPageBefore(GetStartPage(), Application.Current.MainPage.Navigation.NavigationStack.First());

                // Pop to first page immediately
                await Application.Current.MainPage.Navigation.PopToRootAsync(false);
                await Application.Current.MainPage.Navigation.PushAsync(GetDashboardPage(Tab.List), false);
                _AppLinkLock = false;
            }

            if (_AppLinkLock)
            {
                return;
            }

            // Only a "type" of "list" is acted on. A missing or different type, or no additional
            // data, does nothing.
            switch (e.Notification?.AdditionalData?.FirstOrDefault(x => x.Key == "type").Value?.ToString())
            {
                case "list":
                    // Ignored when nobody is signed in, so the login flow is not bypassed.
                    if (!string.IsNullOrEmpty(SessionData.Instance.Data?.SessionId))
                    {
                        // The lock is set here as well as inside HandleListPage, because
                        // BeginInvokeOnMainThread runs later and a second click could slip in
                        // before that.
                        _AppLinkLock = true;
                        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(HandleListPage);
                    }
                    break;
                default:
                    break;
            }
        }
        private void ImportTitaniumSession()
        {
            if (CreateSessionFromTitanium())
            {
                // Videos are only moved when a session was actually imported.
                ImportVideosFromTitanium();
            }
        }

        protected virtual bool CreateSessionFromTitanium()
        {
            var sessionId = Microsoft.Maui.Storage.Preferences.Get("session_id", string.Empty, "titanium");
            if (!string.IsNullOrEmpty(sessionId))
            {
                SessionData.Instance.CreateNewSession(sessionId);
                // The old preferences are cleared after import so the import runs only once.
                Microsoft.Maui.Storage.Preferences.Clear("titanium");
                return true;
            }
            return false;
        }

        private void ImportVideosFromTitanium()
        {
            try
            {
                var titaniumAppPath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
                // Takes the parent of this app's data directory. For example, "/data/x/files"
                // becomes "/data/x", and the videos are then read from "/data/x/app_appdata".
                titaniumAppPath = titaniumAppPath.Substring(0, titaniumAppPath.LastIndexOf("/"));
                var titaniumVideoPath = titaniumAppPath + "/app_appdata";

                var existingVideos = Directory.GetFiles(titaniumVideoPath, "*.mp4");
                foreach (var vidFile in existingVideos)
                {
                    var newPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, Path.GetFileName(vidFile));
                    // File.Move throws if the target exists, and the catch below then stops the
                    // remaining moves. Only the error message is logged.
                    File.Move(vidFile, newPath);
                }
            }
            catch (Exception e)
            {
                LogManager.Log("Exception while moving videos from titanium app: " + e.Message);
            }
        }

        public static void AppLinkOpened(Uri uri)
        {
            if (_AppLinkLock)
            {
                return;
            }

            // Uses the last path segment as the token, so for "/a/b/abc" the token is "abc". A URI
            // with no path segments does nothing.
            var token = uri?.Segments?.LastOrDefault()?.Trim('/');
            if (!string.IsNullOrEmpty(token))
            {
                // As on the notification path, the lock is set before the work is queued, so a
                // second link arriving before it runs is ignored.
                _AppLinkLock = true;
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(100);

                    // With no session the token is a demo account's: its region page opens over
                    // the login page.
                    if (string.IsNullOrEmpty(SessionData.Instance.Data?.SessionId))
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(Instance.GetDemoRegionPage(new DemoAccount { Token = token }));
                        _AppLinkLock = false;
                        return;
                    }

                    await MopupService.Instance.PushAsync(new LoadingIndicatorPopup(), true);

                    try
                    {
                        await RequestHelper.Instance.LoadStartupData();
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log("NotificationOpened LoadStartupData Exception: " + ex.Message);
                    }

                    if (MopupService.Instance.PopupStack.Count > 0)
                    {
                        await MopupService.Instance.PopAllAsync(true);
                    }


                    while (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                    {
                        await Application.Current.MainPage.Navigation.PopModalAsyncSecure(false);
                    }

                    Application.Current.MainPage.Navigation.InsertPageBefore(Instance.GetStartPage(), Application.Current.MainPage.Navigation.NavigationStack.First());
                    await Application.Current.MainPage.Navigation.PopToRootAsync(false);
                    await Application.Current.MainPage.Navigation.PushAsync(Instance.GetDashboardPage(Tab.List), false);

                    _AppLinkLock = false;
                });
            }
        }

        public object GetResource(string key)
        {
            // Returns null for an unknown key. GetColorResource then throws on the unboxing cast,
            // while the style and string getters return null.
            Resources.TryGetValue(key, out var value);

            return value;
        }

        public Microsoft.Maui.Graphics.Color GetColorResource(string key)
        {
            return (Microsoft.Maui.Graphics.Color)GetResource(key);
        }

        public Microsoft.Maui.Controls.Style GetStyleResource(string key)
        {
            return GetResource(key) as Microsoft.Maui.Controls.Style;
        }

        public string GetStringResource(string key)
        {
            return GetResource(key) as string;
        }
    }

}

/*
 * A start page that loads the student's session data, shows cached or refreshed summaries for
 * tests, lists and basic tasks, and routes taps to other pages. On appearing it reloads from the
 * server if the data is more than an hour old or the page has never appeared; otherwise it only
 * re-raises bindings from the cache. Loading, pull-to-refresh and navigation commands share one
 * click lock. A failed session check logs out to the login page. Layout heights come from the
 * display width and are re-announced whenever the page is resized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenvaTix.App.Base.Controls;
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Helpers;
using FenvaTix.App.Base.Managers;
using FenvaTix.App.Base.Views.BasicTasks;
using FenvaTix.App.Base.Views.Dashboard;
using FenvaTix.App.Base.Views.Test;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;
using Microsoft.Maui.Controls;
using Application = Microsoft.Maui.Controls.Application;
using Colors = Microsoft.Maui.Graphics.Colors;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Session;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Devices;
using Mopups.Services;
using OneSignalSDK.DotNet;

namespace FenvaTix.App.Base.Views.Start
{
    /// <summary>
    /// Subclasses supply the chart view and may extend RefreshFromCache; every bound property reads
    /// SessionData.Instance on demand rather than storing values.
    /// </summary>
    public abstract class StartPageBase : ContentPage
    {
        /// <summary>
        /// Supplied by the subclass; RefreshFromCache calls its Update after raising every property
        /// change.
        /// </summary>
        public abstract TestPieChartView ChartView { get; }

        /// <summary>
        /// True while OnAppearing awaits LoadData, so a second appearance during that wait only
        /// refreshes from cache instead of starting another load.
        /// </summary>
        private bool m_Fetching;
        /// <summary>
        /// Set after the first completed appearance; until then a load is forced regardless of how
        /// fresh LastRefresh is.
        /// </summary>
        private bool m_Appeared;
        /// <summary>
        /// Shared by all navigation commands and RefreshData; while true, taps are ignored so a
        /// page cannot be pushed twice or during a reload.
        /// </summary>
        protected bool _ClickLock;
        private bool m_isRefreshing;

        private const double Ratio = 0.5625;

        public StartPageBase()
        {

        }

        public void Init()
        {

        }

        protected FenvaTix.Base.Student.Session.SessionData SessionData => FenvaTix.Base.Student.Session.SessionData.Instance;

        /// <summary>
        /// Work runs through the dispatcher so the async load, popup and bindings stay on the UI
        /// thread.
        /// </summary>
        protected override void OnAppearing()
        {
            PlatformUtil.SetDefaultScreenOrientation();
            Dispatcher.Dispatch(async () =>
            {
                if (!m_Fetching)
                {
                    // LastRefresh is Unix seconds. For example, data refreshed 90 minutes ago is
                    // older than now minus one hour, so it is reloaded; data refreshed 20 minutes
                    // ago is reused unless this is the first appearance.
                    if (DateTimeOffset.FromUnixTimeSeconds(SessionData.Data.LastRefresh) <
                        DateTime.UtcNow.AddHours(-1) || !m_Appeared)
                    {
                        m_Fetching = true;
                        // The loading popup covers the page for the whole load and is popped again
                        // before the session result is examined.
                        await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());

                        bool isValidSession = await LoadData();

                        await Dispatcher.DispatchAsync(async () =>
                        {
                            await MopupService.Instance.PopAsyncSecure();
                        });

                        m_Fetching = false;

                        // On an invalid session the method returns early, so the culture is not
                        // set and the user id is not registered.
                        if (!isValidSession)
                        {
                            await Logout();
                            return;
                        }

                        // Applies the user's language from the freshly loaded startup data; a null
                        // language keeps the current culture.
                        if (SessionData.StartupData.User.Language != null)
                        {
                            StringTableManager.Instance.SetCulture(SessionData.StartupData.User.Language);
                        }
                    }
                    else
                    {
                        RefreshFromCache();
                    }
                }
                else
                {
                    // A load is already in progress, so the page shows whatever is cached now and
                    // the running load will refresh it again when done.
                    RefreshFromCache();
                }

                // User id registration happens once per page instance, on a background task that
                // is not awaited; the id may be null if startup data is missing.
                if (!m_Appeared)
                {
                    _ = Task.Run(() =>
                    {
                        AppCenter.SetUserId(SessionData.StartupData?.User?.Id);
                        if (DCApplication.Instance.SupportsPushNotifications)
                        {
                            OneSignal.Login(SessionData.StartupData?.User?.Id, null);
                        }
                    });

                    m_Appeared = true;
                }
            });
        }

        /// <summary>
        /// ArrowGlyph depends on the RTL setting, so a flow direction change re-raises it for
        /// bindings.
        /// </summary>
        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(FlowDirection))
            {
                OnPropertyChanged(nameof(ArrowGlyph));
            }
        }

        public string? DrivingSchoolLogo => SessionData.StartupData?.DrivingSchool?.LogoUrl;

        public bool HasTest
        {
            get
            {
                // Missing session tests or test lists count as zero, so HasTest is false.
                return (SessionData.Tests?.Tests?.Count ?? 0) > 0;
            }
        }

        public string ArrowGlyph
        {
            get
            {
                return StringTableManager.Instance.IsRtl ? AppConfigManager.Instance.LinkRowGlyphRtl : AppConfigManager.Instance.LinkRowGlyph;
            }
        }

        public string TestSubTitle
        {
            get
            {
                string subTitle =
                    StringTableManager.Instance.GetText(AppConfigManager.Instance.StartTestSubTitleKey);

                // Tests that are not tech packages are grouped by region id; tests with no region
                // are included and fall under a null key. Two tests both in one region give one
                // group, so that region's name is used; tests in two regions give two groups and
                // the generic regions text is used.
                var regions = SessionData.Tests?.Tests?
                    .Where(x => !(x.Region?.IsTechPackage ?? false))
                    .GroupBy(x => x.Region?.Id);

                string region = null;

                if (regions != null && regions.Count() == 1)
                {
                    region = regions.First()?.First()?.Region?.Name;
                }

                if (string.IsNullOrEmpty(region))
                {
                    region = StringTableManager.Instance.GetText(AppConfigManager.Instance
                        .StartTestSubTitleRegionsKey);
                }

                // The localized subtitle is a format string; the chosen region text is inserted
                // into its first placeholder.
                return string.Format(subTitle, region);
            }
        }

        public string TestImage
        {
            get
            {
                // Uses the thumbnail of the first question of the first test; any missing link in
                // the chain passes null to GetMediaPath.
                return DownloadManager.Instance.GetMediaPath(SessionData.Tests?.Tests?.FirstOrDefault()?.Questions?
                    .FirstOrDefault()?.ThumbnailUrl);
            }
        }

        public double TestProgress
        {
            get
            {
                // Reads the static PercentProgress of the chart view type, not a value from the
                // ChartView instance.
                return TestPieChartView.PercentProgress;
            }
        }

        public string ListSubTitle
        {
            get
            {
                return StringTableManager.Instance.GetText(AppConfigManager.Instance.StartListSubTitleKey);
            }
        }

        public double ListHeight
        {
            get
            {
                // Without a test tile the list tile takes both image heights, filling the space
                // the test tile would use.
                if (!HasTest)
                {
                    return DoubleImageHeight;
                }

                return ImageHeight;
            }
        }

        public string ListImage
        {
            get
            {
                return DownloadManager.Instance.GetMediaPath(SessionData.Lists?.Lists?.FirstOrDefault()?.Groups?.FirstOrDefault()?.Items?.FirstOrDefault()?.Video?.ThumbnailUrl);
            }
        }

        public bool HasBasicTasks
        {
            get
            {
                return SessionData.HasBasicTasks;
            }
        }

        public string BasicTasksImage
        {
            get
            {
                return DownloadManager.Instance.GetMediaPath(SessionData.BasicTasks?.LicenseClasses?.FirstOrDefault()
                    ?.Image);
            }
        }

        public double BasicTasksProgress
        {
            get
            {
                double progress = 0;
                int taskCount = 0;

                // Averages per-task percentages over every task of every license class, so classes
                // with more tasks weigh more. Tasks at 100, 50 and 0 give 50; no classes or no
                // tasks give 0.
                foreach (var licenseClass in SessionData.BasicTasks?.LicenseClasses ??
                                             new List<FenvaTix.Base.Student.Models.ServiceAccess.BasicTasksLicenseClass>())
                {
                    foreach (var task in licenseClass.Tasks)
                    {
                        progress += SessionData.GetBasicTaskProgressPercent(task);
                        taskCount++;
                    }
                }

                if (taskCount > 0)
                {
                    return progress / taskCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// A new Command is built on each read; the shared click lock is released only after
        /// PushAsync finishes.
        /// </summary>
        public Command OnTestClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (!_ClickLock)
                    {
                        _ClickLock = true;
                        Analytics.TrackEvent("StartPage", new Dictionary<string, string> { { "Status", "OnTestClicked" } });
                        await Navigation.PushAsync(DCApplication.Instance.GetTestPage(TestPageBase.TestPageType.All));
                        _ClickLock = false;
                    }
                });
            }
        }

        public Command OnListClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (!_ClickLock)
                    {
                        _ClickLock = true;
                        Analytics.TrackEvent("StartPage", new Dictionary<string, string> { { "Status", "OnListClicked" } });
                        await Navigation.PushAsync(DCApplication.Instance.GetListPage());
                        _ClickLock = false;
                    }
                });
            }
        }

        public Command OnBasicTasksClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (!_ClickLock)
                    {
                        _ClickLock = true;
                        Analytics.TrackEvent("StartPage", new Dictionary<string, string> { { "Status", "OnBasicTasksClicked" } });
                        await Navigation.PushAsync(new BasicTasksPage());
                        _ClickLock = false;
                    }
                });
            }
        }

        public Command OnDashboardClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (!_ClickLock)
                    {
                        _ClickLock = true;
                        Analytics.TrackEvent("StartPage", new Dictionary<string, string> { { "Status", "OnDashboardClicked" } });
                        await Navigation.PushAsync(DCApplication.Instance.GetDashboardPage(DashboardPage.Tab.Test));
                        _ClickLock = false;
                    }
                });
            }
        }

        public Command OnProfileClicked
        {
            get
            {
                return new Command(async () =>
                {
                    if (!_ClickLock)
                    {
                        _ClickLock = true;
                        Analytics.TrackEvent("StartPage", new Dictionary<string, string> { { "Status", "OnProfileClicked" } });
                        await Navigation.PushAsync(DCApplication.Instance.GetProfilePage());
                        _ClickLock = false;
                    }
                });
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // IsAndroidVersionAtLeast is false on non-Android platforms and on Android below 33,
            // so there the app quits 300 ms later while the base back handling still runs.
            if(!OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                _ = Task.Run(async () =>
                {
                    await Task.Delay(300);
                    Application.Current?.Quit();
                });
            }

            return base.OnBackButtonPressed();
        }

        #region Refresh

        public bool IsRefreshing
        {
            get => m_isRefreshing;
            set
            {
                // Only a real change to true starts work. Setting false inside RefreshData therefore
                // does not start another refresh. Each true triggers a full reload with the click
                // lock held.
                if (m_isRefreshing != value)
                {
                    m_isRefreshing = value;
                    OnPropertyChanged();
                    if (value)
                    {
                        // The refresh is started without awaiting it, so the setter returns
                        // immediately.
                        _ = RefreshData().ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// The click lock is held for the whole load so navigation cannot start while session data
        /// is being replaced.
        /// </summary>
        private async Task RefreshData()
        {
            _ClickLock = true;

            Analytics.TrackEvent("StartPage",
                new Dictionary<string, string> { { "Status", "RefreshData" } });

            bool isValidSession = await LoadData();

            _ClickLock = false;
            // Clearing IsRefreshing announces the change so the refresh indicator stops; because
            // the value is false, the setter starts no new refresh.
            IsRefreshing = false;

            if (!isValidSession)
            {
                await Logout();
            }
        }

        #endregion

        #region Load Data

        /// <summary>
        /// Pending test results are sent before startup data is loaded; the cache refresh runs
        /// whether or not the session turned out valid.
        /// </summary>
        private async Task<bool> LoadData()
        {
            await FenvaTix.Base.Student.Managers.RequestHelper.Instance.SendPendingTestResults();
            bool isValidSesion = await FenvaTix.Base.Student.Managers.RequestHelper.Instance.LoadStartupData();
            RefreshFromCache();

            return isValidSesion;
        }

        /// <summary>
        /// Raising each bound property makes bindings re-read SessionData; ChartView.Update runs
        /// last, after the property changes.
        /// </summary>
        protected virtual void RefreshFromCache()
        {
            OnPropertyChanged(nameof(DrivingSchoolLogo));
            OnPropertyChanged(nameof(HasTest));
            OnPropertyChanged(nameof(TestImage));
            OnPropertyChanged(nameof(TestSubTitle));
            OnPropertyChanged(nameof(TestProgress));
            OnPropertyChanged(nameof(ListImage));
            OnPropertyChanged(nameof(ListHeight));
            OnPropertyChanged(nameof(ListSubTitle));
            OnPropertyChanged(nameof(HasBasicTasks));
            OnPropertyChanged(nameof(BasicTasksImage));
            OnPropertyChanged(nameof(BasicTasksProgress));

            ChartView.Update();
        }

        #endregion

        #region Logout

        /// <summary>
        /// The login page is inserted just below this page; when this page is the navigation root,
        /// the login page becomes the new root and the unanimated PopToRootAsync leaves it showing.
        /// </summary>
        private async Task Logout()
        {
            FenvaTix.App.Base.Managers.RequestHelper.Logout();
            SessionData.Abandon();
            Navigation.InsertPageBefore(DCApplication.Instance.GetLoginPage(), this);
            await Navigation.PopToRootAsync(false);
        }

        #endregion

        /// <summary>
        /// Width in device-independent units is scaled by Ratio, floored at 100 and halved. A
        /// 1080-pixel display at density 2.7 is 400 wide; 400 × 0.5625 = 225, so the result is
        /// 112.5. A failed display query gives 0, floored to 100, so 50.
        /// </summary>
        public double ImageHeight
        {
            get
            {
                double width;

                try
                {
                    width = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

                    width *= Ratio;
                }
                catch (Exception)
                {
                    width = 0;
                }

                if (width < 100) width = 100;

                return width/2;
            }
        }

        public double DoubleImageHeight
        {
            get
            {
                return ImageHeight * 2;
            }
        }

        /// <summary>
        /// Heights depend on the display, so each size allocation re-announces both image heights
        /// to their bindings.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            OnPropertyChanged(nameof(ImageHeight));
            OnPropertyChanged(nameof(DoubleImageHeight));
        }
    }
}

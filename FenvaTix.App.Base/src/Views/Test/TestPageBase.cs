/*
 * Groups the session's tests into region tabs and lists the tests of the selected tab. A chosen
 * test then runs as a modal question session. The constructor calls InitRegions, which builds the
 * tabs, selects the first and calls InitTests; InitTests rebuilds Tests from SessionData for the
 * selected tab, and OnRegionSelected reruns it. Tapping a row starts a session whose TestEnded
 * event reaches OnTestEnded. That handler raises the row's pass count and, in the background, may
 * show one award, set a push tag or ask for a store review, then stores SessionData.Instance.Data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Session.Test;
using FenvaTix.Base.Student.Util;
using Microsoft.AppCenter.Analytics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using OneSignalSDK.DotNet;

#pragma warning disable 4014

namespace FenvaTix.App.Base.Views.Test;

public abstract class TestPageBase : ContentPage
{
    public enum TestPageType
    {
        All,
        RegionOnly,
        TechOnly
    }
    
    /// <summary>
    /// Subclasses supply the list control; OnListViewItemSelected clears its selection and maps the
    /// selected index back into Tests.
    /// </summary>
    public abstract ListView ListView { get; }

    protected TestPageType _type;
    
    /// <summary>
    /// Holds the running session from the tap that starts it until OnTestEnded unsubscribes and
    /// clears it.
    /// </summary>
    private FenvaTix.Base.Student.Session.Test.Test TestSession;
    
    public TestPageBase(TestPageType type = TestPageType.All)
    {
        _type = type;
        InitRegions();
    }
    
    private void InitRegions()
    {
        // A null test list becomes empty, which yields no tabs, so InitTests is not called and
        // Tests stays null.
        var tests = SessionData.Instance.Tests?.Tests ?? new List<FenvaTix.Base.Student.Models.ServiceAccess.Test>();
        var emptyRegion = false;
        Regions = new List<Controls.TabsView.Tab>();  
        foreach (var test in tests)
        {
            // One tab per region id: later tests of a region already shown are skipped.
            if (Regions.Any(x => x.Id?.ToString() == test.Region?.Id))
                continue;
            // All tests without a region name share one tab, added last, whose Id stays null;
            // InitTests matches it to every test without a region name.
            if (String.IsNullOrEmpty(test.Region?.Name))
                emptyRegion = true;
            else
            {
                
                // The continue inside the switch skips to the next test. RegionOnly drops
                // tech-package regions, TechOnly keeps only them, and All keeps every region.
                switch (_type)
                {
                    case TestPageType.RegionOnly when test?.Region?.IsTechPackage == true:
                    case TestPageType.TechOnly when test?.Region?.IsTechPackage != true:
                        continue;
                }
                Regions.Add(new Controls.TabsView.Tab
                {
                    Id = test.Region.Id,
                    Title = test.Region.Name,
                });
            }
        }
        // The unnamed tab is added for any _type, because unnamed regions never reach the type
        // filter.
        if(emptyRegion)
            Regions.Add(new Controls.TabsView.Tab
            {
                Title = StringTableManager.Instance.GetText("DC3_Test_UnnamedRegion"),
                
            });
        
        if (Regions.Count > 0)
        {
            Regions.First().Selected = true;
            InitTests();
        }
    }

    public List<Controls.TabsView.Tab> Regions { get; set; }

    /// <summary>
    /// With zero or one tab the bar height is 0; two or more tabs give 77.
    /// </summary>
    public int RegionsBarHeight => Regions.Count <= 1 ? 0 : 77;

    /// <summary>
    /// Each read builds a new Command that reloads the list for whichever tab is now Selected.
    /// </summary>
    public Command OnRegionSelected => new Command(() => { InitTests(); });

    private void InitTests()
    {
        // Assumes a tab is marked Selected, since First throws when none is. The unnamed tab
        // yields null here.
        var selectedTabId = Regions.First(x => x.Selected).Id?.ToString();
        var tests = SessionData.Instance.Tests.Tests ?? new List<FenvaTix.Base.Student.Models.ServiceAccess.Test>();
        Tests = new List<Test>();
        foreach (var test in tests)
        {
            // A test with an empty region name maps to null and so matches only the unnamed tab.
            // For example, Name "" with Id "7" maps to null, while Name "North" with Id "7" maps
            // to "7".
            if ((String.IsNullOrEmpty(test.Region?.Name) ? null : test.Region.Id) != selectedTabId)
                continue;
            
            // Tests with no question left after IgnoreEmptyQuestions get no row, though the row's
            // Questions shows the full unfiltered count.
            if (test.Questions?.IgnoreEmptyQuestions().Count > 0)
            {
                Tests.Add( new Test
                {
                    Id = test.Id,
                    Title = test.Name,
                    Questions = test.Questions.Count,
                    ThumbnailUrl = test.Questions
                        .FirstOrDefault(x => !String.IsNullOrEmpty(x.ThumbnailUrl))?.ThumbnailUrl,
                    PassedCount = test.GetPassedCount(),
                    FailedCount = test.GetFailedCount(),
                    IsAvailable = test.IsAvailable
                });
            }
        }
        // Tests is replaced rather than modified, so bindings need this explicit notification to
        // see the new list.
        OnPropertyChanged("Tests");
    }

    public List<Test> Tests { get; set; }
    
    /// <summary>
    /// Row model whose pass and fail flags are derived from the two counts, so only the counts are
    /// ever set.
    /// </summary>
    public class Test: System.ComponentModel.INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Questions { get; set; }
        public string QuestionsText => String.Format(StringTableManager.Instance.GetText("DC3_Test_Questions"), Questions);
        public string ThumbnailUrl { get; set; }
        public bool IsAvailable { get; set; }
        private int _PassedCount;
        public int PassedCount 
        {
            get => _PassedCount;
            set
            {
                // The setters notify the derived flags rather than the count itself. For example,
                // PassedCount going from 1 to 2 flips PassedTwice to true.
                if (_PassedCount != value)
                {
                    _PassedCount = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(PassedOnce)));
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(PassedTwice)));
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Failed)));
                }
            }
        }
        private int _FailedCount;
        public int FailedCount 
        {
            get => _FailedCount;
            set
            {
                if (_FailedCount != value)
                {
                    _FailedCount = value;
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(PassedOnce)));
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(PassedTwice)));
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Failed)));
                }
            }
        }

        public bool PassedOnce => PassedCount > 0;
        
        public bool PassedTwice => PassedCount > 1;
        
        /// <summary>
        /// A failure shows only while the test has never been passed; one pass hides it.
        /// </summary>
        public bool Failed => PassedCount == 0 && FailedCount > 0;
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Set while a tap is handled, so taps that arrive during the awaited navigation are ignored.
    /// </summary>
    private bool _ClickLock;

    protected async Task OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (_ClickLock  || e.SelectedItem == null)
            return;

        _ClickLock = true;
        // Clearing the selection lets the same row be tapped again; the resulting event has a null
        // item and returns early.
        ListView.SelectedItem = null;
        // Relies on the list showing items in the same order as Tests, because the row index is
        // looked up in Tests.
        var selectedTest = SessionData.Instance.Tests?.Tests?.FirstOrDefault(x => x.Id == Tests[e.SelectedItemIndex].Id);
        if (selectedTest != null && selectedTest.Questions?.IgnoreEmptyQuestions()?.Count > 0)
        {
            Analytics.TrackEvent("TestPage.OnListViewItemSelected");
            // An unavailable test opens registration only for a demo account; otherwise the tap
            // does nothing.
            if (selectedTest.IsAvailable)
            {
                TestSession = new FenvaTix.Base.Student.Session.Test.Test(selectedTest);
                TestSession.TestEnded += OnTestEnded;
                await Navigation.PushModalAsync(DCApplication.Instance.GetNavigationPage(DCApplication.Instance.GetQuestionPage(TestSession)));
            }
            else if(SessionData.Instance.StartupData?.User?.DemoMode == DemoMode.DemoAccount)
            {
                await Navigation.PushModalAsync(DCApplication.Instance.GetRegisterPage(true));
            }
        }
        // Released only after the modal push completes.
        _ClickLock = false;
        
    }

    private void OnTestEnded(object sender, EventArgs e)
    {
        if (TestSession != null)
        {
            Analytics.TrackEvent("TestPage.OnTestEnded", new Dictionary<string, string>
            {
                {"Passed", TestSession.Passed ? "1" : "0"}
            });
            if (TestSession.Passed)
            {
                var testFromTestList = Tests?.FirstOrDefault(x => x.Id == TestSession.Id);
                // The increment fires the derived-flag notifications, so the row updates without
                // rebuilding Tests.
                if (testFromTestList != null)
                    testFromTestList.PassedCount++;
                // Runs off the UI thread and is not awaited. At most one branch applies, in order:
                // first pass ever, all passed twice, all passed once the first time, otherwise a
                // review request.
                Task.Run(async () =>
                {
                    // Once the twice award has been shown, nothing else is done or stored.
                    if (SessionData.Instance.Data.TestsPassedTwiceShown)
                        return;

                    // True only when the pass counts across all tests sum to 1; for counts 1, 0
                    // and 0 this is the first pass ever.
                    var firstPassed = SessionData.Instance.Tests?.Tests?.Sum(x => x.GetPassedCount()) == 1;
                    var allPassed = SessionData.Instance.Tests?.Tests?.All(x => x.GetPassedCount() > 0) == true;
                    var allPassedTwice = SessionData.Instance.Tests?.Tests?.All(x => x.GetPassedCount() > 1) == true;

                    if (firstPassed)
                    {
                        // After a one-second pause the award page is pushed on the main thread,
                        // since navigation must run there.
                        await Task.Delay(1000);
                        MainThread.BeginInvokeOnMainThread(() => ShowFirstTestPassedAward());
                        // Tag failures are logged and swallowed so the stored data below is still
                        // written.
                        try{ OneSignal.User.AddTag("tests_passed", "0"); } catch (Exception ex){FenvaTix.Base.Student.Managers.LogManager.Log($"OneSignal SendTag Exception: {ex.Message}");}
                    }
                    else if (allPassedTwice)
                    {
                        SessionData.Instance.Data.TestsPassedTwiceShown = true;
                        await Task.Delay(1000);
                        MainThread.BeginInvokeOnMainThread(() => ShowAllTestsPassedTwiceAward());
                        try{ OneSignal.User.AddTag("tests_passed", "2"); } catch (Exception ex){FenvaTix.Base.Student.Managers.LogManager.Log($"OneSignal SendTag Exception: {ex.Message}");}
                    }
                    else if (!SessionData.Instance.Data.TestsPassedShown && allPassed)
                    {
                        SessionData.Instance.Data.TestsPassedShown = true;
                        await Task.Delay(1000);
                        MainThread.BeginInvokeOnMainThread(() => ShowAllTestsPassedAward());
                        try{ OneSignal.User.AddTag("tests_passed", "1"); } catch (Exception ex){FenvaTix.Base.Student.Managers.LogManager.Log($"OneSignal SendTag Exception: {ex.Message}");}
                    }
                    else if (SessionData.Instance.Data != null && SessionData.Instance.Data.RequestsForReview < 2)
                    {
                        SessionData.Instance.Data.RequestsForReview++;
                        await Plugin.StoreReview.CrossStoreReview.Current.RequestReview(false);
                    }
                    
                    // Persists the shown flags and review counter set above.
                    await DataCache.Instance.Store(DataCacheKey.LocalData,
                        SessionData.Instance.Data);
                });
            }
            // Unsubscribing and clearing stops a later event reaching this page with a stale
            // session.
            TestSession.TestEnded -= OnTestEnded;
            TestSession = null;
        }
    }

    public double ImageHeight
    {
        get
        {
            // A 16:9 height for the screen width in device-independent units. For example, 1080 px
            // at density 3 gives 360 × 0.5625 = 202.5.
            const double Ratio = 0.5625d;

            double imageHeight;
            try
            {
                imageHeight = (DeviceDisplay.MainDisplayInfo.Width /
                               DeviceDisplay.MainDisplayInfo.Density) * Ratio;
            }
            catch (Exception)
            {
                imageHeight = 0;
            }

            // A failed reading (0) or any result below 100 falls back to 220.
            if (imageHeight < 100)
                imageHeight = 220;
            
            return imageHeight;
        }
    }

    /// <summary>
    /// Each award page is wrapped in a navigation page and pushed modally.
    /// </summary>
    private async void ShowFirstTestPassedAward()
    {
        await Navigation.PushModalAsync(DCApplication.Instance.GetNavigationPage(
            DCApplication.Instance.GetAwardPage(AwardType.FirstTestPassed, null)));
    }
    
    private async void ShowAllTestsPassedTwiceAward()
    {
        await Navigation.PushModalAsync(DCApplication.Instance.GetNavigationPage(
            DCApplication.Instance.GetAwardPage(AwardType.TestsPassedTwice, null)));
    }
    
    private async void ShowAllTestsPassedAward()
    {
        await Navigation.PushModalAsync(DCApplication.Instance.GetNavigationPage(
            DCApplication.Instance.GetAwardPage(AwardType.TestsPassed, null)));
    }
}

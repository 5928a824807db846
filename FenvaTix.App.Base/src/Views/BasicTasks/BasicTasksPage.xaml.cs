/*
 * Builds licence-class tabs and a carousel of task cards, either from the session's basic tasks or
 * from its lessons filtered by one group name, depending on whether a group name reaches the
 * constructor. Tapping a card or its button maps the carousel's current card back to the
 * service-model task, picks a start question and opens a modal question page for a new Test. The
 * play button instead plays the task's detail video. When that Test ends, the card's progress and
 * completion are refreshed. For basic tasks, a once-per-licence-class award page may then be
 * shown, and the shown list is stored locally.
 */
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Session.Test;
using FenvaTix.Base.Student.Util;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.App.Base.Controls;
using FenvaTix.Base.Student.Session.BasicTasks;
using FenvaTix.App.Base.Services;
using FenvaTix.App.Base.Managers;
using Microsoft.AppCenter.Analytics;
using FenvaTix.Base.Student;
using Microsoft.Maui.Dispatching;
using System.Collections.Generic;
using DataCache = FenvaTix.App.Base.Managers.DataCache;

/// <summary>
/// NOTE: this page is used for basic tasks and for lessons.
/// In first case _LessonGroupName is NULL and in second case _LessonGroupName is not NULL
/// </summary>
/// 

namespace FenvaTix.App.Base.Views.BasicTasks;

public partial class BasicTasksPage : ContentPage
{
    #region PRIVATE MEMBERS

    private string? _LessonGroupName; // this member is populated in the constructor if this view is used for lessons.
    /// <summary>
    /// Shared by PlayVideo_Clicked and ShowQuestions so taps arriving while a video or page is
    /// being opened are dropped, not queued.
    /// </summary>
    private bool _ClickLock = false;
    /// <summary>
    /// Holds the Test currently open and its TestEnded subscription; OnTestEnded uses its Id to
    /// find the finished task and then clears it.
    /// </summary>
    private FenvaTix.Base.Student.Session.Test.Test? SessionTest;

    #endregion // PRIVATE MEMBERS

    #region CTOR
    
    /// <summary>
    /// Null or an empty string selects basic tasks, because Islesson tests with IsNullOrEmpty; any
    /// other value selects lessons for that group.
    /// </summary>
    public BasicTasksPage(string? lessonGroupName = null)
	{
        _LessonGroupName = lessonGroupName;
        // Runs before InitializeComponent so LicenseClasses and BasicTasks are already set when
        // the markup loads; with no licence classes BasicTasks stays null.
        InitLicenseClasses();

        InitializeComponent();
	}

    #endregion //CTOR

    #region PAGE EVENTS

    ///<summary>
    /// Overrides back pressed.
    ///</summary>
    protected override bool OnBackButtonPressed()
    {
        // We need this to prevent back action when popup is displayed.
        return Mopups.Services.MopupService.Instance.PopupStack.Count > 0;
    }

    #endregion // PAGE EVENTS

    #region PROPERTIES

    /// <summary>
    /// Shadows the type name and returns the singleton, so every read sees the current session
    /// data.
    /// </summary>
    private SessionData SessionData
    {
        get
        {
            return SessionData.Instance;
        }
    }

    private bool Islesson 
    {
        get
        {
            return !string.IsNullOrEmpty( _LessonGroupName );
        }
    }

    public string PageTitle 
    { 
        get 
        { 
            if( !Islesson ) return StringTableManager.Instance.GetText( "DC3_Start_BasicTasks" );
            else return _LessonGroupName!;
        } 
    }

    /// <summary>
    /// Missing Lessons or BasicTasks data gives an empty list, which yields no tabs, skips
    /// InitTasks and leaves BasicTasks null.
    /// </summary>
    private void InitLicenseClasses()
    {
        List<BasicTasksLicenseClass> licenseClassesData;

        if( Islesson )
        {
            licenseClassesData = SessionData.Lessons?.LicenseClasses ?? new List<BasicTasksLicenseClass>();
        }
        else
        {
            licenseClassesData = SessionData.BasicTasks?.LicenseClasses ?? new List<BasicTasksLicenseClass>();
        }
        

        LicenseClasses = new List<TabsView.Tab>();

        foreach( BasicTasksLicenseClass licenseClass in licenseClassesData )
        {
            // The localized template gets the licence class as its first format argument; the tab
            // Id is later compared to class ids as a string.
            LicenseClasses.Add( new TabsView.Tab()
            {
                Id = licenseClass.Id,
                Title = string.Format( StringTableManager.Instance.GetText("DC3_BasicTasks_Class"), licenseClass.LicenseClass ),
            });
        }

        // InitTasks calls First on the selected tab, which throws when none is selected, so it
        // only runs after a tab exists and is marked.
        if( LicenseClasses.Count > 0 )
        {
            LicenseClasses.First().Selected = true;
            InitTasks();
        }
    }
    public List<TabsView.Tab> LicenseClasses { get; set; }

    public int LicenseClassesBarHeight
    {
        get
        {
            // One or zero classes collapse the tab bar to height 0; two or more give 77.
            if( LicenseClasses.Count <= 1 ) return 0;
            else return 77;
        }
    }

    public Command OnLicenseClassSelected
    {
        get
        {
            // A new Command is created on each read; it rebuilds the cards from whichever tab is
            // marked Selected when it runs.
            return new Command( () =>
            {
                InitTasks();
            } );
        }
    }

    private void InitTasks()
    {
        string selectedLicenseClassId = LicenseClasses.First( x => x.Selected ).Id.ToString();

        // The list is replaced, not cleared, and the change notification at the end makes bound
        // views read the new instance.
        this.BasicTasks = new List<FenvaTix.Base.Student.Session.BasicTasks.BasicTask>();

        List<FenvaTix.Base.Student.Models.ServiceAccess.BasicTask> tasks;

        if( Islesson )
        {
            // Lessons read the selected tab's licence class and filter by group name.
            tasks = SessionData.Lessons?.LicenseClasses?.FirstOrDefault( x => x.Id == selectedLicenseClassId )?.Tasks.Where( x => x.Group == _LessonGroupName ).ToList() ?? new List<FenvaTix.Base.Student.Models.ServiceAccess.BasicTask>();
        }
        else
        {
            // Basic tasks take every task of the selected class without any group filter.
            tasks = SessionData.BasicTasks?.LicenseClasses?.FirstOrDefault( x => x.Id == selectedLicenseClassId )?.Tasks ?? new List<FenvaTix.Base.Student.Models.ServiceAccess.BasicTask>();
        }

        foreach( FenvaTix.Base.Student.Models.ServiceAccess.BasicTask task in tasks )
        {
            // Tasks without a detail video are left out of the cards, but GetCurrentBasicTask
            // still looks tasks up among all of the class's tasks.
            if( !string.IsNullOrEmpty( task.DetailVideoUrl ) )
            {
                this.BasicTasks.Add( new FenvaTix.Base.Student.Session.BasicTasks.BasicTask()
                {
                    Id = task.Id, 
                    Title = task.Name, 
                    Image = task.Image, 
                    Questions = task.Questions.IgnoreEmptyQuestions().Count, 
                    Progress = SessionData.GetBasicTaskProgressPercent( task ), 
                    IsCompleted = task.GetIsPassed() 
                } );
            }
        }

        OnPropertyChanged( nameof(BasicTasks) );
    }

    public List<FenvaTix.Base.Student.Session.BasicTasks.BasicTask> BasicTasks { get; set; }

    #endregion // PROPERTIES


    #region EVENTS

    private async void PlayVideo_Clicked(object sender, EventArgs e)
    {
        if( !_ClickLock )
        {
            _ClickLock = true;
            
            FenvaTix.Base.Student.Models.ServiceAccess.BasicTask? currentBasicTask = GetCurrentBasicTask();

            if( !string.IsNullOrEmpty( currentBasicTask?.DetailVideoUrl ) )
            {
                // The lock stays held for the whole playback await, so a second tap during
                // playback is ignored.
                await new VideoPlayer().PlayVideo( DownloadManager.Instance.GetMediaPath(currentBasicTask.DetailVideoUrl) );
            }

            _ClickLock = false;
        }
    }

    private async void ShowQuestions_Clicked(object sender, EventArgs e)
    {
        await ShowQuestions();
    }


    private async void OnBasicTaskClicked(object sender, EventArgs e)
    {
        await ShowQuestions();
    }

    /// <summary>
    /// Shared by the card tap and the questions button so both follow the same lock and
    /// start-question rules.
    /// </summary>
    private async Task ShowQuestions()
    {
        if( !_ClickLock )
        {
            _ClickLock = true;

            FenvaTix.Base.Student.Models.ServiceAccess.BasicTask? currentBasicTask = GetCurrentBasicTask();

            if( currentBasicTask != null )
            {
                if( currentBasicTask.Questions.IgnoreEmptyQuestions().Count > 0 )
                {
                    // Hack:
                    // We cache pressed basic tasks because we want to show proper continue message if user leave task in progress.
                    // Because we are using object above we cache pressed basic tasks somewhere
                    // We load basic tasks from server if user comes back to this page again.
                    // Then we lost currently active (pressed) basic task and we wound that user continue in already completed basic task.
                    // That's way I populate lost data here.
                    int questionToStart = 0;
                    // A cached TestProgress for this task id wins over the task's own Progress
                    // value.
                    TestProgress? testProgress = SessionData.TestProgresses.FirstOrDefault( x => x.TestId == currentBasicTask.Id );

                    if( testProgress != null )
                    {
                        questionToStart = testProgress.Progress;
                    }
                    else
                    {
                        questionToStart = currentBasicTask.Progress;
                    }

                    // When user try to proceed after pressing Next button at last question we have to display first question.
                    // This may happen if we synchronize test data.
                    if( questionToStart < 0 || questionToStart >= currentBasicTask.Questions.IgnoreEmptyQuestions().Count )
                    {
                        questionToStart = 0;
                    }

                    SessionTest = new FenvaTix.Base.Student.Session.Test.Test( currentBasicTask, questionToStart, Islesson );
                    // Unsubscribed in OnTestEnded once the ended test has been handled.
                    SessionTest.TestEnded += OnTestEnded;

                    await Navigation.PushModalAsync( DCApplication.Instance.GetNavigationPage( DCApplication.Instance.GetQuestionPage( SessionTest ) ) );
                }
            }

            // Released once the modal has been pushed, not when it closes.
            _ClickLock = false;
        }
    }

    /// <summary>
    /// Searches every licence class of the active source by the ended test's Id, so a tab change
    /// while the test was open doesn't matter.
    /// </summary>
    private void OnTestEnded( object? sender, EventArgs e )
    {
        // The ended test's task, not the carousel's current one, is read.
        FenvaTix.Base.Student.Models.ServiceAccess.BasicTask? currentBasicTask = ( Islesson ? SessionData.Lessons : SessionData.BasicTasks )?.LicenseClasses?.SelectMany( x => x.Tasks ).FirstOrDefault( x => x.Id == SessionTest?.Id );

        if( currentBasicTask != null && SessionTest != null )
        {
            // Progress and pass state are recomputed from session data after the test, not taken
            // from the card.
            double currentProgress = SessionData.GetBasicTaskProgressPercent( currentBasicTask );
            LogManager.Log( "OnTestEnded Progress: "+currentProgress.ToString() );

            bool completed = currentBasicTask.GetIsPassed();
            LogManager.Log( "OnTestEnded Completed: "+completed.ToString() );

            FenvaTix.Base.Student.Session.BasicTasks.BasicTask? existingTask = this.BasicTasks?.FirstOrDefault( x => x.Id == SessionTest?.Id );

            if( existingTask != null )
            {
                existingTask.Progress = currentProgress;
                existingTask.IsCompleted = completed;

                // Completion is sent as "1" or "0".
                Analytics.TrackEvent( "BasicTasksPage.OnTestEnded", new Dictionary<string, string> { { "IsCompleted", existingTask.IsCompleted ? "1" : "0" } } );

                // We need this diferent way for lessons, we don't want to show awards for lessons, just for basic tasks
                if( completed && !Islesson )
                {
                    // The award check runs off the UI thread; only the navigation is sent back to
                    // the main thread.
                    Task.Run( async () =>
                    {
                        TabsView.Tab? currentTab = LicenseClasses.FirstOrDefault( x => x.Selected );
                        if( currentTab != null )
                        {
                            // Only basic tasks reach this branch, so the class is looked up in
                            // BasicTasks directly.
                            BasicTasksLicenseClass? licenseClass = SessionData.BasicTasks.LicenseClasses.FirstOrDefault( x => x.Id == currentTab.Id.ToString());

                            // Both the local data object and its shown list are created if missing
                            // before Contains and Add use them.
                            if( FenvaTix.Base.Student.Session.SessionData.Instance.Data == null ) FenvaTix.Base.Student.Session.SessionData.Instance.Data = new FenvaTix.Base.Student.Session.Data();
                            if( FenvaTix.Base.Student.Session.SessionData.Instance.Data.BasicTasksLicenseClassPassedShown == null ) FenvaTix.Base.Student.Session.SessionData.Instance.Data.BasicTasksLicenseClassPassedShown = new List<string>();

                            // The class's short name is the key that records the award as already
                            // shown.
                            if( licenseClass != null && !FenvaTix.Base.Student.Session.SessionData.Instance.Data.BasicTasksLicenseClassPassedShown.Contains( licenseClass.GetShortName() ) )
                            {
                                // Null Tasks counts as not passed via the == true test; an empty
                                // list counts as all passed, as All returns true on no items.
                                if( licenseClass.Tasks?.All( x => x.GetIsPassed() ) == true ) // IF all basic task for license class are passed show popup
                                {
                                    await Task.Delay( 1000 ); // Delay award page just a little to make it seem smooth
                                    Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread( async () => await Navigation.PushModalAsync( DCApplication.Instance.GetNavigationPage( DCApplication.Instance.GetAwardPage( FenvaTix.Base.Student.Util.AwardType.BasicTasksPassed, licenseClass ) ) ) );
                                    
                                    // Recorded and stored under the LocalData cache key so the
                                    // award for this class isn't shown again.
                                    FenvaTix.Base.Student.Session.SessionData.Instance.Data.BasicTasksLicenseClassPassedShown.Add( licenseClass.GetShortName() );
                                    await DataCache.Instance.Store( FenvaTix.Base.Student.Util.DataCacheKey.LocalData, FenvaTix.Base.Student.Session.SessionData.Instance.Data );
                                }
                            }
                        }
                    } );
                }
            }

            // Detaching and clearing stops a later TestEnded from the old test being handled
            // against a newer one.
            SessionTest.TestEnded -= OnTestEnded;
            SessionTest = null;
        }
    }

    /// <summary>
    /// Maps the carousel's current card, a session BasicTask, back to the service-model task by Id
    /// within the selected tab's class; returns null when there is no current item or no matching
    /// class.
    /// </summary>
    private FenvaTix.Base.Student.Models.ServiceAccess.BasicTask? GetCurrentBasicTask()
    {
        if( carouselView != null && carouselView.CurrentItem != null )
        {
            BasicTasksLicenseClass? licenseClass;

            if( Islesson )
            {
                licenseClass = SessionData.Lessons?.LicenseClasses?.FirstOrDefault( x => x.Id == LicenseClasses?.First( x => x.Selected ).Id.ToString() );
            }
            else
            {
                licenseClass = SessionData.BasicTasks?.LicenseClasses?.FirstOrDefault( x => x.Id == LicenseClasses?.First( x => x.Selected ).Id.ToString() );
            }


            if( licenseClass == null ) return null;

            // The cast relies on carousel items being the session BasicTask objects built in
            // InitTasks.
            return licenseClass.Tasks?.FirstOrDefault( x => x.Id == ( (FenvaTix.Base.Student.Session.BasicTasks.BasicTask)carouselView.CurrentItem).Id );
        }

        return null;
    }

    public double CardViewWidth
    {
        get
        {
            double width;

            try
            {
                // Screen size in device-independent units: width minus 90, capped by height minus
                // 300; for example 1080x2340 pixels at density 3 gives min(270, 480) = 270.
                width = Math.Min(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 90, DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density - 300);
            }
            catch( Exception )
            {
                // A failed display query falls through to the 220 fallback below.
                width = 0;
            }

            // Anything under 100, including negative results on short screens, becomes 220.
            if( width < 100 ) width = 220;

            return width;
        }
    }

    /// <summary>
    /// Resolves the current task on each read and counts only non-empty questions; no current task
    /// gives false.
    /// </summary>
    public bool HasQuestions
    {
        get
        {
            FenvaTix.Base.Student.Models.ServiceAccess.BasicTask? currentBasicTask = GetCurrentBasicTask();

            return (currentBasicTask?.Questions?.IgnoreEmptyQuestions()?.Count ?? 0 ) > 0;
        }

    }

    /// <summary>
    /// Raised so bindings re-read HasQuestions, which has no backing field to notify from.
    /// </summary>
    private void OnCurrentItemChanged(object? sender, CurrentItemChangedEventArgs e)
    {
        OnPropertyChanged( nameof( HasQuestions ) );
    }

    #endregion // EVENTS
}

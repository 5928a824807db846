/*
 * Shows the basic tasks of one lesson group on a MAUI page, with one tab for each license class
 * found in the session's lesson data. The constructor builds the tabs and selects the first one,
 * which fills BasicTasks for that tab. Switching tabs rebuilds the list. Tapping a task marks it
 * as selected, and GetCurrentBasicTask maps that selection back to the service task of the
 * selected tab; the video and question buttons both act on that task. Starting the questions
 * creates a Test, and its TestEnded event refreshes the task's progress and completion state.
 */
using Tab = FenvaTix.App.Base.Controls.TabsView.Tab;
using FenvaTix.App.Base.Managers;
using FenvaTix.App.Base.Services;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Session.Test;
using FenvaTix.Base.Student.Util;
using Microsoft.AppCenter.Analytics;
using Microsoft.Maui.Controls;
using Mopups.Pages;
using Mopups.Services;
using BasicTask = FenvaTix.Base.Student.Session.BasicTasks.BasicTask;
using ServiceBasicTask = FenvaTix.Base.Student.Models.ServiceAccess.BasicTask;
namespace FenvaTix.App.Base.Views.BasicTasks;

using Test = FenvaTix.Base.Student.Session.Test.Test;

public partial class LessonDetailPage : ContentPage
{
    /// <summary>
    /// Set while a video or question launch is running, so further clicks are ignored until it
    /// finishes. Both handlers share this one flag, so each also blocks the other.
    /// </summary>
    private bool _ClickLock = false;
    private Test? SessionTest;

    public LessonDetailPage(string? lessonGroupName = null)
    {
        LessonGroupName = lessonGroupName;

        // Runs before InitializeComponent, so LicenseClasses and BasicTasks are already filled
        // when the XAML bindings first read them.
        InitLicenseClasses();

        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the back press while any popup is open; with no popups, normal
        // back navigation happens.
        return MopupService.Instance.PopupStack.Count > 0;
    }

    SessionData SessionData => SessionData.Instance;
    public string? LessonGroupName { get; set; }

    private void InitLicenseClasses()
    {
        var lessonLicenseClasses = SessionData.Lessons?.LicenseClasses;
        // Missing lesson data produces no tabs, so InitTasks never runs and BasicTasks stays null.
        if (lessonLicenseClasses is null)
        {
            lessonLicenseClasses = new List<BasicTasksLicenseClass>();
        }

        LicenseClasses = new List<Tab>();
        foreach (var licenseClass in lessonLicenseClasses)
        {
            LicenseClasses.Add(new Tab()
            {
                Id = licenseClass.Id,
                Title = string.Format(StringTableManager.Instance.GetText("DC3_BasicTasks_Class"),
                    licenseClass.LicenseClass)
            });
        }

        // InitTasks looks up the selected tab with First, which throws when no tab is selected, so
        // it only runs once a tab exists and is marked selected.
        if (LicenseClasses.Count > 0)
        {
            LicenseClasses.First().Selected = true;
            InitTasks();
        }
    }


    public List<Tab> LicenseClasses { get; set; }

    /// <summary>
    /// The tab bar only gets height when there is a choice to make: one license class gives 0 and
    /// hides it, two give 77.
    /// </summary>
    public int LicenseClassesBarHeight => LicenseClasses.Count > 1 ? 77 : 0;

    private void OnLicenseClassSelected(object sender, Tab e)
    {
        InitTasks();
    }

    private bool IsTestPassed(ServiceBasicTask test)
    {
        // A task also counts as passed when the server flag is false but a pending result for the
        // same test has zero wrong answers.
        if (!test.Passed && SessionData.PendingTestResults.Any(x => x.TestId == test.Id && x.WrongAnswersCount == 0))
        {
            return true;
        }

        return test.Passed;
    }

    private void InitTasks()
    {
        // The tab Id is turned into a string to compare it with the license class Id.
        var selectedLicenseClass = LicenseClasses.First(x => x.Selected).Id.ToString();

        BasicTasks = new List<BasicTask>();

        // Only tasks whose Group equals LessonGroupName are kept; with a null group name, only
        // tasks whose Group is null match.
        var tasks = SessionData.Lessons?.LicenseClasses?.FirstOrDefault(x => x.Id == selectedLicenseClass)?.Tasks
            .Where(x => x.Group == LessonGroupName).ToList();
        if (tasks is null)
        {
            tasks = new List<ServiceBasicTask>();
        }

        foreach (var task in tasks)
        {
            BasicTasks.Add(new BasicTask()
            {
                Id = task.Id,
                Title = task.Name,
                Image = task.Image,
                Questions = task.Questions.IgnoreEmptyQuestions().Count,
                Progress = SessionData.GetBasicTaskProgressPercent(task),
                IsCompleted = IsTestPassed(task),
            });
        }

        // The list is replaced rather than changed in place, so bindings must be told about the
        // new instance.
        OnPropertyChanged(nameof(BasicTasks));
    }

    public List<BasicTask> BasicTasks { get; set; }


    private async void PlayVideo_Clicked(object sender, EventArgs e)
    {
        if (!_ClickLock)
        {
            _ClickLock = true;

            var task = GetCurrentBasicTask();
            if (!string.IsNullOrEmpty(task?.DetailVideoUrl))
            {
                var videoPlayer = new VideoPlayer();
                await videoPlayer.PlayVideo(DownloadManager.Instance.GetMediaPath(task.DetailVideoUrl));
            }

            _ClickLock = false;
        }
    }

    private async void ShowQuestions_Clicked(object sender, EventArgs e)
    {
        await ShowQuestions();
    }

    /// <summary>
    /// Clearing the previous selection keeps at most one task selected, and GetCurrentBasicTask
    /// depends on that.
    /// </summary>
    public Command<BasicTask> OnBasicTaskClicked => new Command<BasicTask>((basicTask) =>
    {
        var selectedTask = BasicTasks.FirstOrDefault(x => x.IsSelected);
        if (selectedTask is not null)
            selectedTask.IsSelected = false;

        basicTask.IsSelected = true;
        OnPropertyChanged(nameof(IsBasicTaskSelected));
    });

    private async Task ShowQuestions()
    {
        if (!_ClickLock)
        {
            _ClickLock = true;

            var basicTask = GetCurrentBasicTask();
            if (basicTask is not null)
            {
                int progress = 0;
                // A progress entry saved in the session wins over the task's own Progress value.
                var sessionProgress = SessionData.TestProgresses.FirstOrDefault(x => x.TestId == basicTask.Id);
                if (sessionProgress is not null)
                    progress = sessionProgress.Progress;
                else
                    progress = basicTask.Progress;
                // The resume position must be a valid question index. For example, with 10
                // non-empty questions, a progress of 10 or -1 restarts at 0.
                if (progress < 0 || progress >= basicTask.Questions.IgnoreEmptyQuestions().Count)
                    progress = 0;

                SessionTest = new Test(basicTask, progress, true);
                SessionTest.TestEnded += OnTestEnded;

                await Navigation.PushModalAsync(DCApplication.Instance.GetNavigationPage(DCApplication.Instance.GetQuestionPage(SessionTest)));
            }

            // The lock is released once the modal page has been pushed, not when the test ends.
            _ClickLock = false;
        }
    }

    private void OnTestEnded(object? sender, EventArgs e)
    {
        var task = GetCurrentBasicTask();
        if (task != null && SessionTest != null)
        {
            var progress = SessionData.GetBasicTaskProgressPercent(task);
            LogManager.Log("OnTestEnded Progress: " + progress);
            bool isPassed = IsTestPassed(task);
            LogManager.Log("OnTestEnded Completed: " + isPassed);

            // The page's entry is found by the test's Id, so its progress and completion change in
            // place without rebuilding the list.
            var basicTask = BasicTasks.FirstOrDefault(x => x.Id == SessionTest.Id);
            if (basicTask != null)
            {
                basicTask.Progress = progress;
                basicTask.IsCompleted = isPassed;
                Analytics.TrackEvent(nameof(LessonDetailPage) + "." + nameof(OnTestEnded),
                    new Dictionary<string, string>()
                    {
                        { "IsCompleted", basicTask.IsCompleted ? "1" : "0" }
                    });
            }
        }

        // Detaching the handler and clearing the field lets the next ShowQuestions start with a
        // fresh Test.
        SessionTest.TestEnded -= OnTestEnded;
        SessionTest = null;
    }

    private ServiceBasicTask? GetCurrentBasicTask()
    {
        // Resolves the license class of the selected tab, then the task whose Id matches the
        // selected BasicTask. It returns null when the lessons, the tab or the selection are
        // missing.
        var tasks = SessionData.Lessons?.LicenseClasses?.FirstOrDefault(x => x.Id == LicenseClasses.FirstOrDefault(t => t.Selected)?.Id?.ToString())?.Tasks;
        if (tasks is null)
        {
            return null;
        }

        return tasks.FirstOrDefault(x => x.Id == BasicTasks.FirstOrDefault(e => e.IsSelected)?.Id);
    }

    /// <summary>
    /// Recomputed on every read; the task command raises its change after each selection.
    /// </summary>
    public bool IsBasicTaskSelected => GetCurrentBasicTask() != null;
}

/*
 * Lists lessons by grouping the first license class's tasks by their Group value, with each
 * group's progress the mean of its tasks' progress percentages. The list is built in the
 * constructor and rebuilt on each appearance. If videos are downloaded and the user hasn't opted
 * out, a data-usage popup is shown, and its second button saves the opt-out to the cached local
 * data. Tapping a lesson opens its detail page by title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Session.BasicTasks;
using FenvaTix.Base.Student.Util;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Services;

namespace FenvaTix.App.Base.Views.BasicTasks;

public partial class LessonsPage
{
    /// <summary>
    /// Set while a detail page is being pushed, so further taps are ignored until navigation
    /// completes.
    /// </summary>
    bool _Clicked = false;
    
    private SessionData SessionData => SessionData.Instance;

    public LessonsPage()
    {
        // Fills Lessons before the page's components are created.
        InitLessons();
        InitializeComponent();

        if (SessionData.Data.VideosDownloaded && !SessionData.Data.HideLessonsDataUsagePopup)
        {
            // Started without awaiting, so construction doesn't wait for the popup.
            Task.Run(ShowDataUsagePopup);
        }
    }

    async Task ShowDataUsagePopup()
    {
        MessageBox messageBox = new MessageBox
        {
            Title = StringTableManager.Instance.GetText("DC3_Lessons_DataUsage_Title"),
            Message = StringTableManager.Instance.GetText("DC3_Lessons_DataUsage_Message"),
            Buttons =
            [
                new MessageBox.Button
                {
                    Title = StringTableManager.Instance.GetText("DC3_Common_OK"),
                    IsPrimary = true
                },
                new MessageBox.Button
                {
                    Title = StringTableManager.Instance.GetText("DC3_Common_DontShowAgain"),
                    Action = () =>
                    {
                        SessionData.Data.HideLessonsDataUsagePopup = true;
                        // Persists the whole local data so the opt-out holds in later sessions.
                        DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Data);
                    }
                }
            ]
        };
        
        await MopupService.Instance.PushAsync(messageBox);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Rebuilds the list so progress changed on a detail page shows when returning; the
        // property raises no change notice of its own, so it is raised here.
        InitLessons();
        OnPropertyChanged(nameof(Lessons));
    }

    public List<Lesson> Lessons { get; private set; }

    void InitLessons()
    {        
        Lessons = new List<Lesson>();

        // Grouping yields only non-empty groups, so count below is never zero.
        foreach (var taskGroup in SessionData.Instance.Lessons.LicenseClasses.FirstOrDefault().Tasks.GroupBy(x => x.Group))
        {
            double progress = 0; 
            int count = taskGroup.Count();
            foreach (var basicTask in taskGroup)
            {
                progress += SessionData.Instance.GetBasicTaskProgressPercent(basicTask);
            }
            
            // Mean over the group, e.g. three tasks at 100, 50 and 0 give 150 / 3 = 50.
            double calcProgress = progress / count;

            Lessons.Add(new Lesson
            {
                Title = taskGroup.Key,
                SubTitle = string.Format(StringTableManager.Instance.GetText("DC3_Lessons_Chapters"), count),
                Progress = calcProgress
            });
        }
    }

    public Command<Lesson> LessonTapped
    {
        get
        {
            // A new command is built on each read, but all share the _Clicked flag.
            return new Command<Lesson>(
                async lesson =>
                {
                    if (!_Clicked)
                    {
                        _Clicked = true;
                        await Navigation.PushAsync(new LessonDetailPage(lesson.Title));
                        _Clicked = false;
                    }
                }
            );
        }
    }
}

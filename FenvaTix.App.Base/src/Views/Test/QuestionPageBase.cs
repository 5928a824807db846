/*
 * Shows one question of a Test at a time as a MAUI page, with bindable properties for the counter,
 * progress bar, checkpoint marks, result colours and texts, and commands for answering, moving on,
 * reporting, playing video and closing. All state lives in the Test object, and most properties
 * are computed on each read, so after Test moves to another question or switches to evaluation,
 * Init raises change notifications that make the bindings read them again. The async commands
 * share one _Clicked flag, so taps are dropped while one of them is running. Basic tasks are
 * evaluated right after each question, while other tests go to a result page after their last
 * question.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenvaTix.App.Base.Controls;
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Controls.Popups.Report;
using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Managers;
using FenvaTix.App.Base.Resources;
using FenvaTix.App.Base.Services;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Session.Test;
using FenvaTix.Base.Student.Util;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Mopups.Services;

namespace FenvaTix.App.Base.Views.Test;

using Test = FenvaTix.Base.Student.Session.Test.Test;
using DataCache = FenvaTix.App.Base.Managers.DataCache;

public abstract class QuestionPageBase : ContentPage
{
    
    /// <summary>
    /// Only the constructor sets this.
    /// </summary>
    public Test Test { get; private set; }
    
    public bool IsResultMode => Test.IsResultMode;
    public bool IsQuestionMode => !Test.IsResultMode;

    private SessionData SessionData => SessionData.Instance;

    public abstract ScrollView scrollView { get; }

    /// <summary>
    /// Re-entrancy guard shared by the video, next, report and close commands, so a tap on one is
    /// ignored while another is still awaiting; AnswerChecked and the instruction command do not
    /// check it.
    /// </summary>
    private bool _Clicked;

    /// <summary>
    /// Subclasses can override the text placed between the current number and the total.
    /// </summary>
    protected virtual string CurrentQuestionSeparator => "/";

    public QuestionPageBase(Test test)
    {
        Test = test;
    }

    /// <summary>
    /// Call this after changing Test's current question or mode.
    /// </summary>
    protected void Init()
    {
        OnPropertyChanged(nameof(HasVideo));
        OnPropertyChanged(nameof(IsAnswered));
        OnPropertyChanged(nameof(CurrentQuestionText));
        OnPropertyChanged(nameof(NextButtonTitle));
        OnPropertyChanged(nameof(ResultColor));
        OnPropertyChanged(nameof(ResultText));
        OnPropertyChanged(nameof(ResultTextColor));
        OnPropertyChanged(nameof(IsResultTextSolutionHintVisible));
        OnPropertyChanged(nameof(Progress));
        OnPropertyChanged(nameof(ResultMargin));
        OnPropertyChanged(nameof(IsResultMode));
        OnPropertyChanged(nameof(ThumbnailUrl));
        RefreshScrollViewSize();
    }

    private void RefreshScrollViewSize()
    {
    }

    /// <summary>
    /// For index 2 of 10 questions this gives a plain "3" followed by "/10" in the bold font.
    /// </summary>
    public FormattedString CurrentQuestionText =>
        new FormattedString
        {
            Spans =
            {
                new Span
                {
                    // CurrentQuestionIndex is zero-based, so one is added for display.
                    Text = $"{Test.CurrentQuestionIndex + 1}"
                },
                new Span
                {
                    Text = $"{CurrentQuestionSeparator}{Test.Questions.Count}",
                    FontFamily = DCApplication.Instance.GetStringResource("AppBoldFontFamily")
                }
            }
        };

    /// <summary>
    /// Lessons never offer a video, even if the question has one.
    /// </summary>
    public bool HasVideo => !Test.IsLesson && Test.CurrentQuestion.HasVideo;

    public string ThumbnailUrl =>
        DownloadManager.Instance.GetMediaPath(Test.CurrentQuestion.ThumbnailUrl);

    public bool IsAnswered => Test.CurrentQuestion.IsAnswered;

    /// <summary>
    /// Toggles the tapped answer in question mode only, so answers stay frozen while results are
    /// shown; IsAnswered is announced again because it may depend on the checked state.
    /// </summary>
    public Command AnswerChecked => new Command<Answer>(answer =>
    {
        if (IsResultMode) return;

        answer.Checked = !answer.Checked;
        OnPropertyChanged(nameof(IsAnswered));
    });

    /// <summary>
    /// Outside result mode the result background is transparent.
    /// </summary>
    public Color ResultColor
    {
        get
        {
            if(IsResultMode)
            {
                if(Test.CurrentQuestion.IsCorrect)
                    return DCApplication.Instance.GetColorResource("ResultSuccessColor");

                return DCApplication.Instance.GetColorResource("ResultWrongColor");
            }
            return Colors.Transparent;
        }
    }

    public string ResultText
    {
        get
        {
            if (!Test.CurrentQuestion.IsCorrect)
                return StringTableManager.Instance.GetText("DC3_Question_Result_Wrong");

            return StringTableManager.Instance.GetText("DC3_Question_Result_Correct");
        }
    }

    public Color ResultTextColor => DCApplication.Instance.GetColorResource(Test.CurrentQuestion.IsCorrect ? "ResultSuccessTextColor" : "ResultWrongTextColor");

    public bool IsResultTextSolutionHintVisible => IsResultMode && !Test.CurrentQuestion.IsCorrect;

    /// <summary>
    /// The result title shows only in result mode of a test that is not a basic task, and the
    /// progress bar shows whenever that title does not.
    /// </summary>
    public bool IsResultModeTitleVisible => !Test.IsBasicTask && IsResultMode;

    public bool IsProgressVisible => !IsResultModeTitleVisible;

    public float Progress => (float)Test.Progress;

    /// <summary>
    /// Each checkpoint is placed at the end of its question as a fraction of the bar; with 4
    /// questions and checkpoints at indexes 1 and 3 this gives 0.5 and 1.0. With no questions the
    /// list stays empty.
    /// </summary>
    public List<float> CheckPoints
    {
        get
        {
            var checkPoints = new List<float>();
            for(int index = 0; index < Test.Questions.Count; index++)
                if (Test.Questions[index].IsCheckPoint)
                    checkPoints.Add((index+1) / (float)Test.Questions.Count);
            return checkPoints;
        }
    }

    public string NextButtonTitle
    {
        get
        {
            string key;
            // Basic tasks alternate between Evaluate and Next, other tests use Done on the last
            // question and Next elsewhere.
            if(Test.IsBasicTask)
            {
                if (IsResultMode)
                    key = "DC3_Common_Next";
                else
                    key = "DC3_Question_Evaluate";
            }
            else if(Test.IsLastQuestion)
            {
                if (IsResultMode)
                    key = "DC3_Question_Result_Done";
                else
                    key = "DC3_Common_Done";
            }
            else
            {
                key = "DC3_Common_Next";
            }
            return StringTableManager.Instance.GetText(key);
        }
    }

    public Thickness ResultMargin
    {
        get
        {
            if (IsResultMode)
                return new Thickness(0, 20, 0, 0);

            return Thickness.Zero;
        }
    }

    /// <summary>
    /// Sizes media to 9/16 of the screen width in device-independent units; a 1080 pixel display at
    /// density 3 gives 360 × 0.5625 = 202.5.
    /// </summary>
    public double ImageHeight
    {
        get
        {
            var height = 0.0;
            try
            {
                height = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * Ratio;
            }
            catch (Exception)
            {
                height = 0.0;
            }

            // A failed lookup or a result below 100 falls back to 220.
            if (height < 100)
                height = 220;
            
            return height;
        }
    }


    private const double Ratio = 0.5625;

    #region Events

    /// <summary>
    /// Width can change, for example on rotation, so the bindings must read ImageHeight again.
    /// </summary>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        OnPropertyChanged(nameof(ImageHeight));
        RefreshScrollViewSize();
    }

    public Command OnPlayVideoTapped => new(async () =>
    {
        if (_Clicked) return;
        _Clicked = true;
        await new VideoPlayer().PlayVideo(DownloadManager.Instance.GetMediaPath(Test.CurrentQuestion.VideoUrl));
        _Clicked = false;
    });
    
    public Command OnNextClicked => new (async () =>
    {
        if (_Clicked) return;
        _Clicked = true;

        // Basic tasks evaluate every question before moving on.
        if (Test.IsBasicTask)
        {
            if (IsResultMode)
            {
                // These values are read before any navigation or advancing changes the current
                // question.
                bool lastQuestion = Test.IsLastQuestion;
                bool correct = Test.CurrentQuestion.IsCorrect;
                bool checkPoint = !Test.IsLesson && Test.CurrentQuestion.IsCheckPoint;

                // Stays on this page only when the answer was correct, more questions remain and
                // the question is no checkpoint (lessons ignore checkpoints); otherwise the result
                // page follows.
                if (!lastQuestion && correct && !checkPoint)
                {
                    Test.NextQuestion();
                    Init();
                }
                else
                {
                    // The result page is inserted beneath this page, then the stack is popped to
                    // its root.
                    Navigation.InsertPageBefore(DCApplication.Instance.GetResultPage(Test), this);
                    await Navigation.PopToRootAsync(false);
                }
            }
            else
            {
                // Switches Test into result mode; Init then redraws this same page with the
                // verdict.
                Test.StartEvaluation();
                Init();

                // Saving runs on the thread pool without being awaited, so the button is released
                // at once.
                _ = Task.Run(Test.SaveProgress);

                // Passed is read after evaluation, and the result is saved only when it is true.
                if (Test.Passed)
                    _ = Task.Run(async () => await Test.SaveResult());
            }
            _Clicked = false;
            return;
        }

        // In tests that are not basic tasks, finishing the questions opens the result page, while
        // leaving the result view of the last question ends the test and closes the modal.
        if (Test.IsLastQuestion)
        {
            if (IsResultMode)
            {
                Test.TestDidEnd();
                await Navigation.PopModalAsyncSecure();
            }
            else
            {
                Navigation.InsertPageBefore(DCApplication.Instance.GetResultPage(Test), this);
                await Navigation.PopToRootAsync(false);
            }
            _Clicked = false;
            return;
        }

        // Any question before the last one simply advances, in either mode.
        Test.NextQuestion();
        Init();
        _Clicked = false;
    });

    public bool ShowReport => !Test.IsBasicTask;
    
    public Command OnReportTapped => new(async () =>
    {
        if (_Clicked) return;
        _Clicked = true;
        
        // The report refers to the current question by its id.
        await MopupService.Instance.PushAsync(new ReportSheet(new Report
            { ItemId = Test.CurrentQuestion.Id, ItemType = "question" }));
        
        _Clicked = false;
    });
    
    /// <summary>
    /// Shown once per stored local data, only for basic tasks that are not lessons and have at
    /// least one checkpoint.
    /// </summary>
    public bool ShowBasicTaskCheckPointInstructions =>
        Test.IsBasicTask
        && !Test.IsLesson
        && !SessionData.Data.BasicTaskCheckPointInstructionsShown
        && Test.Questions.Any(x => x.IsCheckPoint);
    
    public Command OnBasicTaskInstructionUnderstoodClicked => new(() =>
    {
        SessionData.Data.BasicTaskCheckPointInstructionsShown = true;
        // Storing the flag in the cache keeps the instructions hidden on later tests.
        DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Data);
        OnPropertyChanged(nameof(ShowBasicTaskCheckPointInstructions));
    });

    public Command OnCloseClicked => new(async () =>
    {
        if (_Clicked) return;
        _Clicked = true;

        // Results and basic tasks close at once; a running test asks for confirmation first.
        if (IsResultMode || Test.IsBasicTask)
        {
            Test.TestDidEnd();
            await Navigation.PopModalAsyncSecure();
        }
        else
        {
            await ShowCloseDialog();
        }
        _Clicked = false;
    });

    private async Task ShowCloseDialog()
    {
        // The primary Cancel button is the one that ends the test and closes it; Continue has no
        // action and only dismisses the box.
        var messageBox = new MessageBox
        {
            Title = StringTableManager.Instance.GetText("DC3_Question_Close"),
            Message = StringTableManager.Instance.GetText("DC3_Question_Close_Message"),
            Buttons = new List<MessageBox.Button>
            {
                new()
                {
                    Title = StringTableManager.Instance.GetText("DC3_Common_Cancel"),
                    IsPrimary = true,
                    Action = async () =>
                    {
                        Test.TestDidEnd();
                        await Navigation.PopModalAsyncSecure();
                    }
                },
                new()
                {
                    Title = StringTableManager.Instance.GetText("DC3_Common_Continue"),
                }
            }
        };
        await MopupService.Instance.PushAsync(messageBox);
    }

    /// <summary>
    /// Returning true consumes the back press. With a popup open the press is swallowed; results
    /// and basic tasks end the test and let the platform go back; a running test keeps the page and
    /// opens the close dialog.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (MopupService.Instance.PopupStack.Count > 0)
            return true;

        if (IsResultMode || Test.IsBasicTask)
        {
            Test.TestDidEnd();
            return false;
        }
                
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // Slight delay until the back button release event has finished
            await Task.Delay(20);
            await ShowCloseDialog();
        });

        return true;
    }

    #endregion
}

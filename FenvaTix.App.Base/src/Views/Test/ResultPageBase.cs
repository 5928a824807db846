/*
 * Builds the screen shown when a test ends. Its bound properties choose the title, message, Lottie
 * animation, animation size and button label from three things: whether the test passed, whether
 * it is a basic task, and whether its current question was answered correctly. Text is fetched by
 * key from StringTableManager. Two commands then either end the test and close the modal, or
 * continue it by navigating to a question page. Both commands share one click guard.
 */
using System;
using System.Linq;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Session.Test;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Internals;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using System.Threading.Tasks;
using Mopups;
using Mopups.Services;
using Microsoft.Maui;
using FenvaTix.App.Base.Helpers;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Dispatching;
using FenvaTix.App.Base.Extensions;
using SkiaSharp.Extended.UI.Controls;

namespace FenvaTix.App.Base.Views.Test;

public class ResultPageBase : ContentPage
{
    public FenvaTix.Base.Student.Session.Test.Test _Test { get; private set; }
    /// <summary>
    /// Shared by both commands. It is set before the first await and cleared after navigation
    /// finishes, so taps on either button while one is running are ignored.
    /// </summary>
    private bool _Clicked = false;

    public ResultPageBase(FenvaTix.Base.Student.Session.Test.Test test)
	{
        _Test = test;
    }

    protected void SaveResult()
    {
        if (!_Test.IsBasicTask)
        {
            // Runs on the thread pool and is not awaited, so the page does not wait for the save.
            // Basic tasks are never saved here.
            Task.Run(_Test.SaveResult);
        }
    }

    protected override bool OnBackButtonPressed()
    {
        _Test.TestDidEnd();
        // Returning false lets the default back navigation continue after the test has been told
        // it ended.
        return false;
    }

    public string Result
    {
        get
        {
            // A basic task has three outcomes: the whole task is passed, the current question is
            // correct (a step passed), or the current question is wrong. Other tests only have
            // passed or failed.
            if(_Test.IsBasicTask)
            {
                if(_Test.Passed)
                {
                    return StringTableManager.Instance.GetText("DC3_Result_Completed_BasicTask");
                }

                if (_Test.CurrentQuestion.IsCorrect)
                {
                    return StringTableManager.Instance.GetText("DC3_Result_Passed");
                }

                return StringTableManager.Instance.GetText("DC3_Result_Failed_BasicTask");
            }
            else
            {
                if(!_Test.Passed)
                {
                    return StringTableManager.Instance.GetText("DC3_Result_Failed");
                }

                return StringTableManager.Instance.GetText("DC3_Result_Passed");
            }
        }
    }

    public FormattedString Message
    {
        get
        {
            string text;

            if (_Test.Passed)
            {
                if (_Test.IsBasicTask)
                {
                    text = StringTableManager.Instance.GetText("DC3_Result_Completed_Message_BasicTask");
                }
                else
                {
                    // The placeholder receives the total number of questions, not the number
                    // answered correctly.
                    text = string.Format(StringTableManager.Instance.GetText("DC3_Result_Passed_Message"), _Test.Questions.Count);
                }
            }
            else
            {
                if (_Test.IsBasicTask)
                {
                    if(_Test.CurrentQuestion.IsCorrect)
                    {
                        text = StringTableManager.Instance.GetText("DC3_Result_Passed_Message_BasicTask_CheckPoint");
                    }
                    else if(_Test.HasReachedCheckPoint)
                    {
                        text = StringTableManager.Instance.GetText("DC3_Result_Failed_Message_BasicTask_CheckPoint");
                    }
                    else
                    {
                        text = StringTableManager.Instance.GetText("DC3_Result_Failed_Message_BasicTask");
                    }
                }
                else
                {
                    // Counts wrong answers over all questions. For example, 3 wrong gives the
                    // plural text formatted with 3, while exactly 1 uses its own key with no
                    // formatting.
                    var failed = _Test.Questions.Count(x => !x.IsCorrect);

                    if (failed == 1)
                    {
                        text = StringTableManager.Instance.GetText("DC3_Result_Failed_Message_1");
                    }
                    else
                    {
                        text = string.Format(StringTableManager.Instance.GetText("DC3_Result_Failed_Message"), failed);
                    }
                }

            }

            // Every branch assigns text, so the conversion always receives a value.
            return TextUtil.GetFormattedStringFromText(text);
        }
    }

    public SKLottieImageSource Image
    {
        get
        {
            var image = new SKFileLottieImageSource();

            if (_Test.Passed)
            {
                image.File = "passed.json";
            }
            else if(_Test.IsBasicTask && _Test.CurrentQuestion.IsCheckPoint && _Test.CurrentQuestion.IsCorrect)
            {
                image.File = "checkpoint.json";
            }
            else
            {
                image.File = "failed.json";
            }

            return image;
        }
    }

    public int ImageSize
    {
        get
        {
            // The passed animation is drawn at 500, and both the checkpoint and failed animations
            // at 250.
            return _Test.Passed ? 500 : 250;
        }
    }

    public string ResultButtonTitle
    {
        get
        {
            string key;

            if(_Test.IsBasicTask)
            {
                if (_Test.Passed)
                {
                    key = "DC3_Common_Done";
                }
                else if (_Test.CurrentQuestion.IsCorrect)
                {
                    key = "DC3_Result_BasicTask_Continue";
                }
                else
                {
                    key = "DC3_Result_BasicTask_Repeat";
                }
            }
            else
            {
                key = "DC3_Result_Show";
            }

            return StringTableManager.Instance.GetText(key);
        }
    }

    public Command OnCloseClicked
    {
        get
        {
            // Each read of the property builds a new Command, but all of them share the same click
            // guard.
            return new Command(async () =>
            {
                if (!_Clicked)
                {
                    _Clicked = true;
                    _Test.TestDidEnd();
                    await Navigation.PopModalAsyncSecure(true);
                    _Clicked = false;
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
                if (!_Clicked)
                {
                    _Clicked = true;

                    if (_Test.IsBasicTask)
                    {
                        if(_Test.Passed)
                        {
                            _Test.TestDidEnd();
                            await Navigation.PopModalAsyncSecure(true);
                        }
                        else
                        {
                            // An unfinished basic task moves to the next question. A new question
                            // page is placed beneath this one before the stack pops to the root
                            // without animation.
                            _Test.NextQuestion();
                            Navigation.InsertPageBefore(DCApplication.Instance.GetQuestionPage(_Test), this);
                            await Navigation.PopToRootAsync(false);
                        }
                    }
                    else
                    {
                        // Other tests start evaluation and push a question page on top of this
                        // result page.
                        _Test.StartEvaluation();
                        await Navigation.PushAsync(DCApplication.Instance.GetQuestionPage(_Test));
                    }

                    _Clicked = false;
                }
            });
        }
    }
}

/*
 * Collects a name and submits it as the demo account's school, showing a loading popup while the
 * request runs. On failure it shows an error notification and leaves the sheet open for another
 * try. On success it pops the popup stack again and then calls the completion handler. The back
 * button is swallowed, so submitting is the only way out shown here.
 */
using System;
using FenvaTix.App.Base.Extensions;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using Mopups.Services;

namespace FenvaTix.App.Base.Controls.Popups;

public partial class DemoSchoolSheet : Mopups.Pages.PopupPage
{
    /// <summary>
    /// Raised again by OnNameChanged on every edit; whitespace-only text counts as empty.
    /// </summary>
    public bool CanSubmit => !string.IsNullOrWhiteSpace(name?.Text);

    private Action CompletionHandler;
    /// <summary>
    /// Set while a submit is in progress, so repeated taps during the awaits are ignored; both exit
    /// paths clear it.
    /// </summary>
    private bool _Lock = false;

    public DemoSchoolSheet(Action completionHandler)
    {
        this.CompletionHandler = completionHandler;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        name.Focus();
    }

    void OnNameChanged(Object sender, EventArgs e)
    {
        this.OnPropertyChanged(nameof(CanSubmit));
    }

    async void OnSubmitClicked(object sender, EventArgs e)
    {
        if (_Lock)
        {
            return;
        }

        _Lock = true;

        

        await MopupService.Instance.PushAsync(new LoadingIndicatorPopup(), true);

        string error = null;

        try
        {
            await (new RequestManager()).SetDemoAccountSchool(new SetDemoAccountSchoolRequest() { Name = name.Text });
        }
        catch (Exception ex)
        {
            error = string.Format(StringTableManager.Instance.GetText("DC3_Common_Error"), ex.Message);
        }

        // Removes the loading indicator first, so any error notification appears over this sheet.
        await MopupService.Instance.PopAsync(true);

        if (!string.IsNullOrEmpty(error))
        {
            await MopupService.Instance.PushAsync(new NotificationPopup() { Type = NotificationPopup.NotificationPopupType.Error, Message = error }, true);
            _Lock = false;
            return;
        }

        await MopupService.Instance.PopAsyncSecure(true);
        CompletionHandler();
        CompletionHandler = null;
        _Lock = false;
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true consumes the hardware back press.
        return true;
    }
    
}

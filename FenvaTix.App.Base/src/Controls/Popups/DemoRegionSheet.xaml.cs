/*
 * Popup sheet that takes a zip code for a demo account, queries its regions, and on success closes
 * itself and runs the completion callback. Each text change re-raises CanSubmit so bindings
 * recheck whether the zip box holds non-whitespace text. Submitting wraps the query in a loading
 * popup, then either shows the returned error and stays open, or closes.
 */
using FenvaTix.App.Base.Extensions;
using FenvaTix.Base.Student.Session.Demo;
using Mopups.Pages;
using Mopups.Services;

namespace FenvaTix.App.Base.Controls.Popups;

public partial class DemoRegionSheet : PopupPage
{
    private Action? CompletionHandler;
    private DemoAccount DemoAccount;
    /// <summary>
    /// Set while a submit is running so repeated taps don't start another query; cleared on both
    /// the error and success paths.
    /// </summary>
    private bool _Lock;

    public DemoRegionSheet(DemoAccount demoAccount, Action completionHandler)
    {
        DemoAccount = demoAccount;
        CompletionHandler = completionHandler;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        zip.Focus();
    }

    private async void OnCloseClicked(object? sender, EventArgs e)
    {
        await MopupService.Instance.PopAsyncSecure(true);
    }

    private void OnZipChanged(object? sender, TextChangedEventArgs e)
    {
        OnPropertyChanged(nameof(CanSubmit));
    }

    public bool CanSubmit
    {
        get => !string.IsNullOrWhiteSpace(zip?.Text);
    }

    private async void OnSubmitClicked(object? sender, EventArgs e)
    {
        if(_Lock) return;
        
        _Lock = true;
        await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());
        // A non-empty result is the error message; null or empty means success.
        string? error = await DemoAccount.QueryRegions(zip.Text);
        await MopupService.Instance.PopAsync();

        if (!String.IsNullOrEmpty(error))
        {
            await MopupService.Instance.PushAsync(new NotificationPopup()
            {
                Type = NotificationPopup.NotificationPopupType.Error,
                Message = error
            });
            _Lock = false;
            return;
        }
        
        await MopupService.Instance.PopAsyncSecure(true);
        CompletionHandler!.Invoke();
        // Dropped after running so the sheet no longer holds the callback.
        CompletionHandler = null;
        _Lock = false;
    }

    protected override bool OnBackButtonPressed()
    {
        MopupService.Instance.PopAsyncSecure(true);
        return false;
    }
}

/*
 * Runs a popup that walks the user through reporting an item: pick a report type, write a message,
 * send it, then see a success step. Four boolean flags decide which step is visible. Each handler
 * changes the flags and then raises change notifications for exactly the flags it changed. The
 * Report passed in is filled in along the way with the chosen type and the message, and these are
 * then copied into the outgoing request.
 */
using FenvaTix.App.Base.Extensions;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session.Test;
using Mopups.Pages;
using Mopups.Services;

namespace FenvaTix.App.Base.Controls.Popups.Report;

public partial class ReportSheet : PopupPage
{
    /// <summary>
    /// ItemId and ItemType come from the caller; the handlers below set ReportType and Message.
    /// </summary>
    private readonly FenvaTix.Base.Student.Session.Test.Report _Report;

    public ReportSheet(FenvaTix.Base.Student.Session.Test.Report report)
    {
        _Report = report;
        InitializeComponent();
    }

    #region Properties

    /// <summary>
    /// Type selection is the first step, so only this flag starts out true.
    /// </summary>
    public bool   ShowReportSelection { get; set; } = true;
    public bool   ShowInput           { get; set; }
    public bool   ShowLoading         { get; set; }
    public bool   ShowSuccess         { get; set; }
    /// <summary>
    /// The item id goes into the placeholder of the localized question text.
    /// </summary>
    public string IdText => string.Format(StringTableManager.Instance.GetText("DC3_Report_Question"), _Report.ItemId);

    #endregion

    #region Protected Methods

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Stops the loading animation if the sheet closes while a request is still running.
        loadingView.Stop();
    }

    #region OnBackButtonPressed

    protected override bool OnBackButtonPressed()
    {
        // The pop is dispatched so that this override can return its result right away.
        if (ShowReportSelection || ShowSuccess) Dispatcher.Dispatch( async () => await MopupService.Instance.PopAsyncSecure());
        if (ShowInput) InputView_Back(this, new EventArgs());

        // The back press is always consumed; while loading, no branch matches, so back does
        // nothing.
        return true;
    }

    #endregion

    #endregion

    #region Event Handlers

    private async void Close_Clicked(object sender, EventArgs e)
    {
        await MopupService.Instance.PopAsyncSecure();
    }

    #region ReportSelected

    /// <summary>
    /// Saves the picked type on the report and switches from selection to input, using the type's
    /// title as the input heading.
    /// </summary>
    private void ReportSelected(object sender, ReportTypeView.ReportType reportType)
    {
        _Report.ReportType = reportType.Type;

        inputView.Title = reportType.Title;

        ShowReportSelection = false;
        ShowInput           = true;

        OnPropertyChanged(nameof(ShowReportSelection));
        OnPropertyChanged(nameof(ShowInput));

        inputView.FocusEditor();
    }

    #endregion

    #region InputView_Back

    private void InputView_Back(object sender, EventArgs e)
    {
        // Returns to selection; the type chosen earlier stays on the report until another one is
        // picked.
        inputView.UnfocusEditor();

        ShowReportSelection = true;
        ShowInput           = false;

        OnPropertyChanged(nameof(ShowReportSelection));
        OnPropertyChanged(nameof(ShowInput));
    }

    #endregion

    #region InputView_Success

    private async void InputView_Success(object sender, string message)
    {
        inputView.UnfocusEditor();

        // The loading step is shown before the request is awaited, so it stays visible for as long
        // as the call takes.
        ShowInput   = false;
        ShowLoading = true;

        loadingView.Start();

        OnPropertyChanged(nameof(ShowInput));
        OnPropertyChanged(nameof(ShowLoading));

        _Report.Message = message;

        try
        {
            Response response =
                await new RequestManager().CreateReport(new CreateReportRequest
                                                        {
                                                            ReportItemType = _Report.ItemType,
                                                            ReportType     = _Report.ReportType,
                                                            Id             = _Report.ItemId,
                                                            Note           = _Report.Message
                                                        });

            // Only status "0" counts as success; any other status becomes an exception so that it
            // takes the same error path as a failed call.
            if (response.Status != "0") throw new Exception($"InvalidResultStatus: {response?.Status}");
        }
        catch (Exception exception)
        {
            // Goes back to the input step so the user can retry, and shows the exception message
            // as the error text.
            ShowInput   = true;
            ShowLoading = false;

            loadingView.Stop();

            OnPropertyChanged(nameof(ShowInput));
            OnPropertyChanged(nameof(ShowLoading));

            await MopupService.Instance.PushAsync(new NotificationPopup
                                                  {
                                                      Type    = NotificationPopup.NotificationPopupType.Error,
                                                      Message = exception.Message
                                                  });
            return;
        }

        // Reached only when the request succeeded.
        ShowLoading = false;
        ShowSuccess = true;

        loadingView.Stop();

        OnPropertyChanged(nameof(ShowLoading));
        OnPropertyChanged(nameof(ShowSuccess));
    }

    #endregion

    #endregion
}

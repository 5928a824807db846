/*
 * Hosts a list view for one group's list: the constructor titles the page with the group name and
 * initializes the embedded items view, page appear and disappear events are passed on to that
 * view, and homework updates are raised to subscribers.
 */
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models;
using FenvaTix.Base.Student.Models.ServiceAccess;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Mopups.Services;
using Group = FenvaTix.Base.Student.Models.ServiceAccess.Group;

namespace FenvaTix.App.Base.Views.List;

public partial class ItemsPage : ContentPage
{
    public Action HomeworkUpdated;

    public ItemsPage(FenvaTix.Base.Student.Models.ServiceAccess.List list, Group group, bool isHomeworkMode)
    {
        Title = group.Name;

        InitializeComponent();

        // itemsView is created by InitializeComponent, so Init must come after it.
        itemsView.Init(list, group, isHomeworkMode);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        itemsView.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        itemsView.OnDisappearing();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true cancels back navigation while any popup is open.
        return MopupService.Instance.PopupStack.Count > 0;
    }

    private void OnHomeworkUpdated(object sender, EventArgs e)
    {
        HomeworkUpdated?.Invoke();
    }
}

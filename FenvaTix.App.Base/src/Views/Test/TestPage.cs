/*
 * Gives its base page a page type and the list view, and passes list selection changes to the base
 * handler.
 */
using FenvaTix.App.Base.Controls;

namespace FenvaTix.App.Base.Views.Test;

public partial class TestPage : TestPageBase
{
    public TestPage(TestPageType type = TestPageType.All) : base(type)
    {
        InitializeComponent();
    }

    public override ListView ListView { get => listView; }

    /// <summary>
    /// Event handlers must return void, so nothing awaits or observes the base call's task.
    /// </summary>
    async void ListView_ItemSelected(System.Object sender, Microsoft.Maui.Controls.SelectedItemChangedEventArgs e)
    {
        await OnListViewItemSelected(sender, e);
    }
}

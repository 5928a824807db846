/*
 * Hands the XAML-declared item and list views to the base list page and passes their selection and
 * homework-update events on to it.
 */
namespace FenvaTix.App.Base.Views.List;

public partial class ListPage : ListPageBase
{
	// Constructor
	public ListPage (bool isHomeworkMode = false, Action homeworkUpdated = null) : base (isHomeworkMode, homeworkUpdated)
	{
		// This must run before Init so that the itemsView and listView fields are set.
		InitializeComponent ();

		// Initializes the page
		Init ();
	}

	// ItemsView
	public override ItemsView ItemsView
	{
		get
		{
			return itemsView;
		}
	}

	// ListView
	public override ListView ListView
	{
		get
		{
			return listView;
		}
	}

	// Private methods

	private async void ListView_ItemSelected (object sender, SelectedItemChangedEventArgs e)
	{
		// The async void wrapper lets an event handler await the base handler.
		await OnListViewItemSelected (sender, e);
	}

	private void ItemsView_HomeworkUpdated (object sender, System.EventArgs e)
	{
		OnHomeworkUpdated ();
	}
}

/*
 * Builds the dashboard list tab's values straight from SessionData on every read, with nothing
 * cached. The view therefore updates only when PropertyChanged is raised, as the list page's
 * callback does for HomeworkTitle.
 */
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Session;

namespace FenvaTix.App.Base.Views.Dashboard;

/// <summary>
/// The dashboard's list tab: the open homework, and one block per group of rated items telling
/// whether all of them are mastered (rated green).
/// </summary>
public partial class ListView : ContentView
{
	public class Block
	{
		public string Name { get; set; }
		public string Text { get; set; }
	}

	private bool _ClickLock = false;

	public ListView()
	{
		InitializeComponent();
	}

	private IEnumerable<Item> Items => SessionData.Instance.Lists?.Lists?.SelectMany(x => x.Groups).SelectMany(x => x.Items) ?? [];

	public string HomeworkTitle => $"{StringTableManager.Instance.GetText("DC3_Dashboard_List_Homework")} ({Items.Count(x => x.Homework == Homework.Open)})";

	public List<Block> Blocks => SessionData.Instance.Lists?.Lists?.SelectMany(x => x.Groups)
		.Where(x => x.Items.Any(y => y.Rating != Rating.None))
		.Select(x =>
		{
			// Only rated items count. A group rated None, Green, Green gives 0 and the perfect
			// text; groups with no rated item were already filtered out.
			var notPerfect = x.Items.Count(y => y.Rating != Rating.None && y.Rating != Rating.Green);
			return new Block
			{
				Name = x.Name,
				Text = notPerfect == 0
					? StringTableManager.Instance.GetText("DC3_Dashboard_List_Perfect")
					: string.Format(StringTableManager.Instance.GetText("DC3_Dashboard_List_NotPerfect"), notPerfect)
			};
		}).ToList() ?? [];

	public Command OnHomeworkClicked => new Command(async () =>
	{
		if (_ClickLock)
			return;

		_ClickLock = true;
		await Navigation.PushAsync(DCApplication.Instance.GetListPage(true, () => OnPropertyChanged(nameof(HomeworkTitle))));
		// Released once PushAsync completes, so another tap can push again while the list page is
		// still open.
		_ClickLock = false;
	});
}

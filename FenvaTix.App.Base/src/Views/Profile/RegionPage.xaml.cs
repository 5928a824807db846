/*
 * Connects this page's markup to RegionPageBase: it hands over the regions layout, forwards unload
 * and toggle events to base handlers, and reruns Init on every appearance.
 */
namespace FenvaTix.App.Base.Views.Profile;

public partial class RegionPage : RegionPageBase
{
	public RegionPage(bool isLogin = true) : base(isLogin)
	{
		InitializeComponent();
	}

	public override VerticalStackLayout RegionsList => regionsList;

	protected override void OnAppearing()
	{
		base.OnAppearing();
		Init();
	}

	private void OnPageUnloaded(object sender, EventArgs e) => OnPageUnloadedHandler();

	private void OnRegionToggled(object sender, ToggledEventArgs e) => OnRegionToggledHandler();
}

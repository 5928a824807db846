/*
 * Start page that hands its XAML-declared chart to the base page.
 */
namespace FenvaTix.App.Base.Views.Start;

using FenvaTix.App.Base.Controls;

public partial class StartPage : StartPageBase
{
	public StartPage()
	{
		InitializeComponent();
		// Runs after InitializeComponent, which creates chartView.
		Init();
	}

	public override TestPieChartView ChartView => chartView;
}

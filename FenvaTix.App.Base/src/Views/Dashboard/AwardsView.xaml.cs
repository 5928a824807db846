/*
 * Code-behind for the awards dashboard view, which only builds its XAML-defined content.
 */
using Microsoft.Maui.Controls;

namespace FenvaTix.App.Base.Views.Dashboard;

public partial class AwardsView : AwardsViewBase
{
    public AwardsView()
    {
		InitializeComponent();
    }
}

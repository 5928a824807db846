/*
 * XAML page that passes its demo account to the base page, then builds its markup-declared
 * controls.
 */
using FenvaTix.App.Base.Extensions;
using FenvaTix.Base.Student.Session.Demo;

namespace FenvaTix.App.Base.Views.Demo;

public partial class RegionDetailPage : RegionDetailPageBase
{
    public RegionDetailPage(DemoAccount demoAccount) : base(demoAccount)
    {
        InitializeComponent();
    }
}

/*
 * Page that passes its demo account to the base page and forwards unload events to it.
 */
using FenvaTix.Base.Student.Session.Demo;

namespace FenvaTix.App.Base.Views.Demo;

public partial class RegionPage : RegionPageBase
{
    public RegionPage(DemoAccount demoAccount) : base(demoAccount)
    {
        InitializeComponent();
    }

    /// <summary>
    /// Adapts the event signature to the base page's parameterless unload handler.
    /// </summary>
    private void OnPageUnloaded(object sender, EventArgs e) => OnPageUnloadedHandler();
}

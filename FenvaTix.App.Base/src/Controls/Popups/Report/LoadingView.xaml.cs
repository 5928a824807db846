/*
 * Forwards Start and Stop to the view's loading indicator.
 */
namespace FenvaTix.App.Base.Controls.Popups.Report;

public partial class LoadingView : ContentView
{
    public LoadingView()
    {
        // Builds the XAML elements, including loadingIndicator, which Start and Stop use.
        InitializeComponent();
    }

    public void Start()
    {
        loadingIndicator.Start();
    }

    public void Stop()
    {
        loadingIndicator.Stop();
    }
}

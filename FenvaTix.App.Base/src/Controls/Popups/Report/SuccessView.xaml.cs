/*
 * A MAUI content view whose visual tree is defined in XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FenvaTix.App.Base.Controls.Popups.Report
{
    public partial class SuccessView : ContentView
    {
        public SuccessView()
        {
            // Loads the XAML markup; named elements exist only after this call.
            InitializeComponent();
        }
    }
}

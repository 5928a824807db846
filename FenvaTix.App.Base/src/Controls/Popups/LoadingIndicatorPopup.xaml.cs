/*
 * Popup page whose loading indicator runs from construction until the page disappears.
 */
using Mopups.Animations;
using Mopups.Pages;

namespace FenvaTix.App.Base.Controls.Popups
{
    public partial class LoadingIndicatorPopup : PopupPage
    {
        public LoadingIndicatorPopup()
        {
            InitializeComponent();
            loadingIndicator.Start();
        }

        protected override void OnDisappearing()
        {
            loadingIndicator.Stop(); 
        }

        /// <summary>
        /// Returning true consumes the back press, so the back button does not close this popup.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;
    }
}

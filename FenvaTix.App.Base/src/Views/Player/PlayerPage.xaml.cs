#if ANDROID
using Android.Content.PM;
#endif

using CommunityToolkit.Maui.Views;

using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Helpers;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Platform;

using System;

namespace FenvaTix.App.Base.Views.Player
{
    public partial class PlayerPage : ContentPage
    {
        public string Url { get; private set; }
        private Action _OnComplete;
        /// <summary>
        /// onComplete runs only when playback reaches the end, not when the page is closed early.
        /// </summary>
        public PlayerPage(string url, Action onComplete = null)
        {
            Url=url;
            _OnComplete = onComplete;
            InitializeComponent();

            // Lets the sensor rotate the screen while the video plays; OnDisappearing restores the
            // default orientation.
#if ANDROID
            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Sensor;
#endif

            var app = (DCApplication)Application.Current;
            // The handler is removed again in Page_Unloaded; without that the application keeps
            // this page alive after it closes.
            app.AppWillSleep += AppWillSleep;
        }

        private void AppWillSleep(object sender, EventArgs e)
        {
            mediaElement.Pause();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Source is assigned on every appearance, so returning to the page starts the video
            // again.
            mediaElement.ShouldAutoPlay = true;
            mediaElement.Source = MediaSource.FromUri(Url);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            mediaElement.Stop();
            
            PlatformUtil.SetDefaultScreenOrientation();
        
        }
        
        private void Page_Unloaded(object sender, EventArgs e)
        {
            var app = (DCApplication)Application.Current;
            app.AppWillSleep -= AppWillSleep;
            mediaElement.Stop();
            // Disconnecting releases the platform player, which otherwise stays alive after the
            // page unloads.
            mediaElement.Handler?.DisconnectHandler();
        }

        private async void mediaElement_MediaEnded(object sender, EventArgs e)
        {
            // The callback runs before stopping and closing, so it still sees this page as the top
            // modal.
            _OnComplete?.Invoke();
            mediaElement.Stop();
            await Navigation.PopModalAsyncSecure(true);
        }
    }
}

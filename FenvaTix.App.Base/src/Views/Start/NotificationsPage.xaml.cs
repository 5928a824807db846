/*
 * Asks the user about push notifications: either button logs an analytics event, saves the choice
 * into the session data and its local cache, then replaces this page with the app's main page.
 * Accepting stores OneSignal's permission result; "later" stores false.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Util;
using OneSignalSDK.DotNet;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenvaTix.App.Base.Views.Start
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        /// <summary>
        /// Ignores repeat taps on either button while the async work runs; it is cleared only after
        /// navigation finishes.
        /// </summary>
        private bool _Clicked;

        public NotificationsPage()
        {
            InitializeComponent();
        }

        private async Task SavePushNotificationStatus(bool status)
        {
            SessionData.Instance.Data.PushNotificationsEnabled = status;
            // Stores the whole session data object under the local-data key.
            await DataCache.Instance.Store(DataCacheKey.LocalData, SessionData.Instance.Data);
        }

        private async void OnAcceptClicked(object sender, EventArgs e)
        {
            if (!_Clicked)
            {
                _Clicked = true;
                Analytics.TrackEvent("NotificationsPage", new Dictionary<string, string>()
                {
                    { "Status", "OnAcceptClicked" }
                });
                // A denied request saves false, just like "later".
                bool hasPermission = await OneSignal.Notifications.RequestPermissionAsync(true);
                await SavePushNotificationStatus(hasPermission);
                await StartApp();
                _Clicked = false;
            }
        }

        private async void OnLaterClicked(object sender, EventArgs e)
        {
            if (!_Clicked)
            {
                _Clicked = true;
                Analytics.TrackEvent("NotificationsPage", new Dictionary<string, string>()
                {
                    { "Status", "OnLaterClicked" }
                });
                await SavePushNotificationStatus(false);
                await StartApp();
                _Clicked = false;
            }
        }

        private async Task StartApp()
        {
            // With this page as root, the inserted main page becomes root once this page is
            // popped, without animation.
            Navigation.InsertPageBefore(DCApplication.Instance.GetMainPage(), this);
            await Navigation.PopToRootAsync(false);
        }
    }
}

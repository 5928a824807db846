#if ANDROID
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System;
using System.Runtime;

namespace FenvaTix.App.Base
{
    public class MainActivity : Microsoft.Maui.MauiAppCompatActivity
    {
        /// <summary>
        /// Handles a link that cold-started the app. The link is passed on only after base.OnCreate
        /// has set up the MAUI app.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!string.IsNullOrEmpty(Intent?.DataString))
            {
                // The Uri constructor throws on a relative or malformed DataString.
                DCApplication.AppLinkOpened(new Uri(Intent.DataString));
            }
        }

        /// <summary>
        /// Handles a link delivered to the activity that is already running.
        /// </summary>
        protected override void OnNewIntent(Intent intent) // in app link was opened
        {
            base.OnNewIntent(intent);

            if (!string.IsNullOrEmpty(intent?.DataString))
            {
                DCApplication.AppLinkOpened(new Uri(intent.DataString));
            }
        }
    }
}
#endif

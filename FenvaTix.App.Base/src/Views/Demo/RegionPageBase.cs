/*
 * Page logic for choosing a demo region, either from the device location or by manual entry,
 * before opening the region detail page. Both commands share the _Lock flag, so only one flow runs
 * at a time. The location flow falls back to the manual sheet when no location is found. Back
 * presses and page unloading deal with any open popups and any location request still pending.
 */
using System;
using System.Linq;
using System.Threading;
using FenvaTix.App.Base.Controls.Popups;
using FenvaTix.App.Base.Extensions;
using FenvaTix.Base.Student;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Session.Demo;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Mopups.Services;

namespace FenvaTix.App.Base.Views.Demo
{
    public class RegionPageBase : ContentPage
    {
        private readonly DemoAccount DemoAccount;

        /// <summary>
        /// Set while a command is running, so that repeated taps are ignored until the flag is
        /// cleared.
        /// </summary>
        private bool _Lock;
        /// <summary>
        /// Kept so that OnPageUnloadedHandler can cancel a pending location request.
        /// </summary>
        private CancellationTokenSource _cts;

        public RegionPageBase(DemoAccount demoAccount)
        {
            DemoAccount = demoAccount;
        }

        /// <summary>
        /// Expression-bodied, so each read creates a new Command; all of them share the same _Lock.
        /// </summary>
        public Command OnLocateMeClicked => new Command(async () =>
        {
            if (_Lock)
                return;

            _Lock = true;
            await MopupService.Instance.PushAsync(new LoadingIndicatorPopup());

            Location location = null;
            try
            {
                _cts = new CancellationTokenSource();
                // Waits at most 10 seconds; a timeout, cancellation or any other exception leaves
                // location null and is only logged.
                location = await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Default, TimeSpan.FromSeconds(10)), _cts.Token);
            }
            catch (Exception ex)
            {
                LogManager.Log($"OnLocateMeClicked Exception: {ex.Message}");
            }

            if (location != null)
            {
                string error = await DemoAccount.QueryRegions(location.Latitude, location.Longitude);

                await MopupService.Instance.PopAsync();
                if (!string.IsNullOrEmpty(error))
                {
                    await MopupService.Instance.PushAsync(new NotificationPopup
                    {
                        Type = NotificationPopup.NotificationPopupType.Error,
                        Message = error
                    });

                    // Released so that the user can try again after dismissing the error.
                    _Lock = false;
                    return;
                }

                await MopupService.Instance.PopAsyncSecure();

                await Navigation.PushAsync(DCApplication.Instance.GetDemoRegionDetailPage(DemoAccount));
                _Lock = false;
                return;
            }

            await MopupService.Instance.PopAsyncSecure();
            // Cleared before the fallback, because OnInputClicked does nothing while _Lock is set.
            _Lock = false;

            OnInputClicked.Execute(null);
        });

        public Command OnInputClicked => new Command(async () =>
        {
            if (!_Lock)
            {
                _Lock = true;
                await MopupService.Instance.PushAsync(new DemoRegionSheet(DemoAccount, async () =>
                {
                    await Navigation.PushAsync(DCApplication.Instance.GetDemoRegionDetailPage(DemoAccount));
                }));
                // Cleared once the sheet has been pushed, not when it closes; navigation happens
                // later in the sheet's callback.
                _Lock = false;
            }
        });

        protected void OnPageUnloadedHandler()
        {
            try
            {
                // Cancels only a source that exists and has not been cancelled yet; any exception
                // from Cancel is ignored.
                if (_cts?.IsCancellationRequested == false)
                    _cts.Cancel();
            }
            catch (Exception)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Any open popup consumes the back press, but only a DemoRegionSheet on top is closed;
            // others, such as the loading indicator, stay open.
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                if (MopupService.Instance.PopupStack.LastOrDefault() is DemoRegionSheet)
                {
                    MopupService.Instance.PopAsyncSecure();
                }
                return true;
            }

            return false;
        }
    }
}

#if ANDROID
using Android.Content.PM;
#endif
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace FenvaTix.App.Base.Helpers
{
    public class PlatformUtil
    {
        public static void SetDefaultScreenOrientation()
        {
#if ANDROID
            // Tablets follow the device sensor and may rotate; phones are locked to portrait.
            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Sensor;
            }
            else
            {
                Platform.CurrentActivity.RequestedOrientation = ScreenOrientation.Portrait;
            }
#endif
        }
    }
}

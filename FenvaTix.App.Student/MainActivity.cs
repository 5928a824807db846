#if ANDROID
using Android.App;
using Android.Content;
using Android.Content.PM;
using FenvaTix.Base.Student.Managers;

namespace FenvaTix.App.Student;

// Android manifest intent-filter reference: https://developer.android.com/training/app-links/verify-site-associations
[Activity(  Theme = "@style/Maui.SplashTheme",
            MainLauncher = true,
            ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density,
            LaunchMode = LaunchMode.SingleInstance,
            ResizeableActivity = false)]

[IntentFilter( new string[] { Android.Content.Intent.ActionView },
    DataScheme = "https",
    DataHost = "www.fenvatix.example",
    DataPathPrefix = "/token/android/",
    AutoVerify = true,
    Categories = new string[] {
        Android.Content.Intent.CategoryBrowsable,
        Android.Content.Intent.CategoryDefault })]
public class MainActivity : Base.MainActivity
{
    protected override void AttachBaseContext(Context context)
    {
        // The base context is attached before any further setup uses it.
        base.AttachBaseContext(context);

        SetHuaweiAgconnectConfig(context);
    }

    private bool SetHuaweiAgconnectConfig(Context context)
    {
        if (context == null)
        {
            return false;
        }

        try
        {
            return true;
        }
        catch (Exception ex)
        {
            LogManager.Log(@$"Exception in AndroidPlatformHelper.SetHuaweiAgconnectConfig: {ex}");
        }

        return false;
    }
}
#endif

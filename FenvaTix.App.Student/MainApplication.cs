#if ANDROID
using Android.App;
using Android.Runtime;

namespace FenvaTix.App.Student;

/// <summary>
/// Android's application class: builds the MAUI app through MauiProgram.
/// </summary>
[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
#endif

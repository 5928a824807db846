/*
 * Student application that gives the shared base its OneSignal and iOS app identifiers, loads its
 * XAML, then shows the base's navigation page.
 */
using FenvaTix.App.Base;

namespace FenvaTix.App.Student;

public partial class App : DCApplication
{
    #region Properties
    public override string OneSignalId => "00000000-0000-0000-0000-000000000000";

    public override int iOSAppId => 0;
    #endregion

    #region Constructor
    public App()
    {
        InitializeComponent();

        MainPage = GetMainNavigationPage();
    }
    #endregion
}

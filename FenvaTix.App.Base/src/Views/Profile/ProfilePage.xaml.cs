
/*
 * Builds the profile page layout and passes switch toggles on to notification handling.
 */
namespace FenvaTix.App.Base.Views.Profile;

public partial class ProfilePage : ProfilePageBase
{
    public ProfilePage()
    {
        InitializeComponent();
    }

    private async void OnNotificationsToggled(
        object sender,
        ToggledEventArgs e)
    {
        // e.Value holds the switch's new on or off state.
        await ToggleNotifications(e.Value);
    }
}

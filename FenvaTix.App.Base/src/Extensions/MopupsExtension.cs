/*
 * Pops the top Mopups popup only when the popup stack is non-empty, and logs rather than rethrows
 * any exception the pop raises.
 */
using FenvaTix.Base.Student.Managers;
using Mopups.Interfaces;

namespace FenvaTix.App.Base.Extensions;
public static class MopupsExtension
{
    public static async Task PopAsyncSecure(this IPopupNavigation navigation, bool animate = true)
    {
        try
        {
            if (navigation.PopupStack.Count > 0)
            {
                await navigation.PopAsync(animate);
            }
        }
        catch (Exception ex)
        {
            LogManager.Log("PopAsyncSecure Exception");
        }
    }
}

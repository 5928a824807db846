/*
 * Extends INavigation to pop the top modal page only when the modal stack holds one, logging and
 * swallowing any exception the pop raises.
 */
using FenvaTix.Base.Student.Managers;
using Microsoft.Maui.Controls.Shapes;

namespace FenvaTix.App.Base.Extensions;
public static class NavigationExtension
{
    public static async Task PopModalAsyncSecure(this INavigation navigation, bool animated = true)
    {
        try
        {
            if (navigation.ModalStack.Count > 0)
            {
                await navigation.PopModalAsync(animated);
            }
        }
        catch (Exception ex)
        {
            LogManager.Log("PopAsyncSecure Exception");
        }
    }
}

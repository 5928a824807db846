// Stand-in for the Mopups package (popup navigation): the popup stack that the app pushes to
// and pops from. MopupService.Instance is its one implementation.
using Mopups.Pages;

namespace Mopups.Interfaces;

public interface IPopupNavigation
{
    /// <summary>The open popups, bottom first; the last one is shown on top.</summary>
    IReadOnlyList<PopupPage> PopupStack { get; }

    Task PushAsync(PopupPage page, bool animate = true);

    Task PopAsync(bool animate = true);

    Task PopAllAsync(bool animate = true);
}

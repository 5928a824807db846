// Stand-in for the Mopups package (popup pages): the page type that popups derive from.
// Nothing is drawn here; the popup stack (Mopups.Services.MopupService) holds the pages and the
// host shows the top one.
using Mopups.Animations;

namespace Mopups.Pages;

public class PopupPage : ContentPage
{
    public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
        BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

    public static readonly BindableProperty AnimationProperty =
        BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

    public bool CloseWhenBackgroundIsClicked
    {
        get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
        set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
    }

    /// <summary>
    /// How the popup would come in and go out. Kept only as a setting: nothing is animated here.
    /// </summary>
    public IPopupAnimation Animation
    {
        get => (IPopupAnimation)GetValue(AnimationProperty);
        set => SetValue(AnimationProperty, value);
    }

    /// <summary>
    /// A popup is not a page of the window's navigation, so by default back does not pop any page;
    /// false tells the caller to close the popup.
    /// </summary>
    protected override bool OnBackButtonPressed() => false;
}

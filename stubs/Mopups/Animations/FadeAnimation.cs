// Stand-in for the Mopups package (popup animations): a popup that fades in and out.
// Nothing is drawn here, so it has no settings.
namespace Mopups.Animations;

public class FadeAnimation : IPopupAnimation
{
}

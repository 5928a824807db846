// Stand-in for the Mopups package (popup animations): the type of PopupPage.Animation.
// Nothing is drawn here, so an animation only carries its settings.
namespace Mopups.Animations;

public interface IPopupAnimation
{
}

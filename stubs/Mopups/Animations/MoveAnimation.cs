// Stand-in for the Mopups package (popup animations): a popup that slides in and out.
// Nothing is drawn here, so it only carries the two edges.
namespace Mopups.Animations;

public enum MoveAnimationOptions
{
    Center,
    Left,
    Right,
    Top,
    Bottom
}

public class MoveAnimation : IPopupAnimation
{
    public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Bottom;

    public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Bottom;
}

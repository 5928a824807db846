// Stand-in for the SkiaSharp.Extended.UI.Maui package (Lottie animations): SKLottieView, a plain
// view that keeps its animation source and settings. Nothing is drawn or played.
namespace SkiaSharp.Extended.UI.Controls;

public class SKLottieView : View
{
    public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(SKLottieImageSource), typeof(SKLottieView), null);

    public static readonly BindableProperty RepeatCountProperty =
        BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(SKLottieView), 0);

    public static readonly BindableProperty PaddingProperty =
        BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(SKLottieView), default(Thickness));

    public SKLottieImageSource Source
    {
        get => (SKLottieImageSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public int RepeatCount
    {
        get => (int)GetValue(RepeatCountProperty);
        set => SetValue(RepeatCountProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }
}

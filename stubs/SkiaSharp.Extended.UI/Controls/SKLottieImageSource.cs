// Stand-in for the SkiaSharp.Extended.UI.Maui package (Lottie animations): the animation sources
// of SKLottieView. A string in XAML (Source="checkpoint.json") becomes a file source.
using System.ComponentModel;
using System.Globalization;

namespace SkiaSharp.Extended.UI.Controls;

[TypeConverter(typeof(SKLottieImageSourceConverter))]
public abstract class SKLottieImageSource
{
}

public class SKFileLottieImageSource : SKLottieImageSource
{
    /// <summary>The animation's file name among the app's packaged files.</summary>
    public string File { get; set; }
}

public class SKLottieImageSourceConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string file)
            return new SKFileLottieImageSource { File = file };

        return base.ConvertFrom(context, culture, value);
    }
}

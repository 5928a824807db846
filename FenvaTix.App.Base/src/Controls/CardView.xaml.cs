/*
 * Defines a XAML-backed card control whose bindable properties drive read-only computed
 * properties: text and arrow colors, border shapes, the arrow glyph, arrow visibility and progress
 * bar column widths. The computed properties have no backing store, so every bindable property
 * they depend on registers a change callback that raises PropertyChanged for them by name, which
 * lets bindings to them refresh. Title, SubTitle, BackgroundImage and IsSelected are stored values
 * with no dependents.
 */
using FenvaTix.App.Base.Managers;
using FenvaTix.Base.Student.Managers;
using Microsoft.Maui.Controls.Shapes;

namespace FenvaTix.App.Base.Controls;

public partial class CardView
{
    public CardView()
    {
        // Loads the XAML half of this partial class.
        InitializeComponent();
    }

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(
        nameof(Title),
        typeof(string),
        typeof(CardView));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public static readonly BindableProperty SubTitleProperty = BindableProperty.Create(
        nameof(SubTitle),
        typeof(string),
        typeof(CardView));

    public string SubTitle
    {
        get => (string)GetValue(SubTitleProperty);
        set => SetValue(SubTitleProperty, value);
    }

    public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create(
        nameof(BackgroundImage),
        typeof(ImageSource),
        typeof(CardView));

    public ImageSource BackgroundImage
    {
        get => (ImageSource)GetValue(BackgroundImageProperty);
        set => SetValue(BackgroundImageProperty, value);
    }

    public static readonly BindableProperty HasGradientProperty = BindableProperty.Create(
        nameof(HasGradient),
        typeof(bool),
        typeof(CardView),
        propertyChanged: OnHasGradientChanged);

    public bool HasGradient
    {
        get => (bool)GetValue(HasGradientProperty);
        set => SetValue(HasGradientProperty, value);
    }

    /// <summary>
    /// TextColor and ArrowColor are both derived from HasGradient, so both are re-announced
    /// whenever it changes.
    /// </summary>
    static void OnHasGradientChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as CardView).OnPropertyChanged(nameof(TextColor));
        (bindable as CardView).OnPropertyChanged(nameof(ArrowColor));
    }

    public Color ArrowColor
    {
        get
        {
            // Looks up an application-wide resource by key: "LightArrowColor" when HasGradient is
            // true, "ArrowColor" otherwise. If the key is missing, TryGetValue leaves color null,
            // and the cast then returns null.
            object color;
            if (HasGradient)
                Application.Current.Resources.TryGetValue("LightArrowColor", out color);
            else
                Application.Current.Resources.TryGetValue("ArrowColor", out color);
            return (Color)color;
        }
    }

    /// <summary>
    /// White text on a gradient card, black otherwise.
    /// </summary>
    public Color TextColor => HasGradient ? Colors.White : Colors.Black;

    /// <summary>
    /// Defaults to true, so cards have rounded borders unless this is set to false.
    /// </summary>
    public static readonly BindableProperty HasCornerRadiusProperty = BindableProperty.Create(
        nameof(HasCornerRadius),
        typeof(bool),
        typeof(CardView),
        propertyChanged: OnHasCornerRadiusChanged,
        defaultValue: true);

    public bool HasCornerRadius
    {
        get => (bool)GetValue(HasCornerRadiusProperty);
        set => SetValue(HasCornerRadiusProperty, value);
    }

    static void OnHasCornerRadiusChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as CardView).OnPropertyChanged(nameof(MainBorderStrokeShape));
        (bindable as CardView).OnPropertyChanged(nameof(SelectedBorderStrokeShape));
    }

    /// <summary>
    /// A new shape is built on every read. With rounding on, the main border gets radius 10; with
    /// it off, both borders become plain rectangles.
    /// </summary>
    public IShape MainBorderStrokeShape => !HasCornerRadius
        ? new Rectangle()
        : new RoundRectangle()
        {
            CornerRadius = 10
        };
    
    /// <summary>
    /// The selected border uses radius 9, one less than the main border's 10.
    /// </summary>
    public IShape SelectedBorderStrokeShape => !HasCornerRadius
        ? new Rectangle()
        : new RoundRectangle()
        {
            CornerRadius = 9
        };

    /// <summary>
    /// Runs for every property change on the control. A FlowDirection change re-announces
    /// ArrowGlyph. The nested call passes "ArrowGlyph", which does not match "FlowDirection", so it
    /// does not recurse again.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == "FlowDirection")
        {
            OnPropertyChanged(nameof(ArrowGlyph));
        }
    }
    
    /// <summary>
    /// The glyph depends on the string table's IsRtl flag, not on this control's FlowDirection. A
    /// FlowDirection change only prompts bindings to read it again.
    /// </summary>
    public string ArrowGlyph => !StringTableManager.Instance.IsRtl 
        ? AppConfigManager.Instance.LinkRowGlyph 
        : AppConfigManager.Instance.LinkRowGlyphRtl;
    
    /// <summary>
    /// Defaults to true, so the arrow shows unless it is turned off or the card is completed.
    /// </summary>
    public static readonly BindableProperty HasArrowProperty = BindableProperty.Create(
        nameof(HasArrow),
        typeof(bool),
        typeof(CardView),
        defaultValue: true,
        propertyChanged: OnHasArrowChanged);

    public bool HasArrow
    {
        get => (bool)GetValue(HasArrowProperty);
        set => SetValue(HasArrowProperty, value);
    }
    
    static void OnHasArrowChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as CardView).OnPropertyChanged(nameof(ShowArrow));
    }
    
    public static readonly BindableProperty IsCompletedProperty = BindableProperty.Create(
        nameof(IsCompleted),
        typeof(bool),
        typeof(CardView),
        propertyChanged: OnIsCompletedChanged);

    public bool IsCompleted
    {
        get => (bool)GetValue(IsCompletedProperty);
        set => SetValue(IsCompletedProperty, value);
    }
    
    /// <summary>
    /// Requires both conditions. For example, HasArrow true with IsCompleted true gives false. The
    /// HasArrow and IsCompleted callbacks both re-announce it.
    /// </summary>
    public bool ShowArrow => HasArrow && !IsCompleted;
    
    static void OnIsCompletedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as CardView).OnPropertyChanged(nameof(ShowArrow));
    }

    public static readonly BindableProperty ProgressProperty = BindableProperty.Create(
        nameof(Progress),
        typeof(double),
        typeof(CardView),
        propertyChanged: OnProgressChanged);

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }
    
    /// <summary>
    /// Both star lengths derive from Progress, so both are re-announced together.
    /// </summary>
    static void OnProgressChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as CardView).OnPropertyChanged(nameof(ProgressGridLength));
        (bindable as CardView).OnPropertyChanged(nameof(ProgressInverseGridLength));
    }

    /// <summary>
    /// The two star-sized lengths always sum to 1. Progress 0.3 gives 0.3* and 0.7*, splitting the
    /// space 30/70 between two grid columns or rows.
    /// </summary>
    public GridLength ProgressGridLength => new(Progress, GridUnitType.Star);
    public GridLength ProgressInverseGridLength => new(1-Progress, GridUnitType.Star);

    public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
        nameof(IsSelected),
        typeof(bool),
        typeof(CardView));

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }
}

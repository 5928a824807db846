/*
 * Displays a task card with a bindable title, image, question label, completion state and
 * progress, and raises Clicked when tapped. ShowArrow is derived from IsCompleted and HasArrow,
 * and two star-sized grid lengths are derived from Progress. These derived values have no backing
 * store, so the change callbacks of their source properties raise PropertyChanged for them by
 * name, which makes bindings re-read them.
 */
using FenvaTix.App.Base.Managers;
using FenvaTix.Base.Student.Managers;

namespace FenvaTix.App.Base.Controls;

public partial class BasicTaskCardView : ContentView
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(BasicTaskCardView));
    public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(BasicTaskCardView));
    public static readonly BindableProperty QuestionsTitleProperty = BindableProperty.Create(nameof(QuestionsTitle), typeof(string), typeof(BasicTaskCardView));
    /// <summary>
    /// Changing IsCompleted can flip ShowArrow, so its callback notifies that derived property.
    /// </summary>
    public static readonly BindableProperty IsCompletedProperty = BindableProperty.Create(nameof(IsCompleted), typeof(bool), typeof(BasicTaskCardView), propertyChanged:OnIsCompletedChanged);
    public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(BasicTaskCardView), propertyChanged:OnProgressChanged);
    public static readonly BindableProperty HasArrowProperty = BindableProperty.Create(nameof(HasArrow), typeof(bool), typeof(BasicTaskCardView), propertyChanged:OnHasArrowChanged);
    
    public event EventHandler? Clicked;

    public BasicTaskCardView()
    {
        InitializeComponent();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Image
    {
        get => (string)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    public string QuestionsTitle
    {
        get => (string)GetValue(QuestionsTitleProperty);
        set => SetValue(QuestionsTitleProperty, value);
    }
    
    static void OnIsCompletedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as BasicTaskCardView)!.OnPropertyChanged(nameof(ShowArrow));
    }

    public bool IsCompleted
    {
        get => (bool)GetValue(IsCompletedProperty);
        set => SetValue(IsCompletedProperty, value);
    }
    
    /// <summary>
    /// Both grid lengths are computed from Progress, so both are announced together.
    /// </summary>
    static void OnProgressChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as BasicTaskCardView)!.OnPropertyChanged(nameof(ProgressGridLength));
        (bindable as BasicTaskCardView)!.OnPropertyChanged(nameof(ProgressInverseGridLength));
    }
    
    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    /// <summary>
    /// Splits the space into filled and unfilled star parts. For example, Progress 0.25 gives 0.25*
    /// and 0.75*, so the filled part takes a quarter of the space while Progress stays between 0
    /// and 1.
    /// </summary>
    public GridLength ProgressGridLength => new GridLength(Progress, GridUnitType.Star);
    public GridLength ProgressInverseGridLength => new GridLength(1 - Progress, GridUnitType.Star);
    /// <summary>
    /// Uses the right-to-left glyph when the string table reports RTL. It is read on each access,
    /// and no change notification is raised for it.
    /// </summary>
    public string ArrowGlyph => StringTableManager.Instance.IsRtl
        ? AppConfigManager.Instance.LinkRowGlyphRtl
        : AppConfigManager.Instance.LinkRowGlyph;

    /// <summary>
    /// The arrow shows only when the card is not completed and HasArrow is set.
    /// </summary>
    public bool ShowArrow => !IsCompleted && HasArrow;
    
    static void OnHasArrowChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as BasicTaskCardView)!.OnPropertyChanged(nameof(ShowArrow));
    }

    public bool HasArrow
    {
        get => (bool)GetValue(HasArrowProperty);
        set => SetValue(HasArrowProperty, value);
    }

    /// <summary>
    /// Forwards the tap to Clicked subscribers with this card as sender; nothing happens when none
    /// are attached.
    /// </summary>
    void OnTapped(object sender, TappedEventArgs e)
    {
        Clicked?.Invoke(this, new EventArgs());
    }
}

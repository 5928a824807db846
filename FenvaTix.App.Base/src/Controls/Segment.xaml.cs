/*
 * A selectable segment for a segmented bar that derives its appearance from two bindable
 * properties. Type sets which corners are rounded, and Selected swaps the text and background
 * colors and the font. The computed look properties have no bindable backing, so the change
 * callbacks raise their notifications by hand. A tap is passed on through Clicked.
 */
using Microsoft.Maui;

namespace FenvaTix.App.Base.Controls;

public partial class Segment : ContentView
{
    /// <summary>
    /// Gives the segment's place in a row: First is the left end, Last the right end, Single stands
    /// alone.
    /// </summary>
    public enum SegmentType { Default, First, Last, Single }

    public Segment()
    {
	    InitializeComponent();        
    }

    public SegmentType Type
    {
        get { return (SegmentType)GetValue(TypeProperty); }
        set { SetValue(TypeProperty, value); }
    }

    public static readonly BindableProperty TypeProperty =
        BindableProperty.Create(
            "Type",
            typeof(SegmentType),
            typeof(Segment),
            null,
            BindingMode.OneWay,
            propertyChanged: OnTypeChanged
        );

    /// <summary>
    /// CornerRadius is computed, so bindings to it refresh only because this callback raises its
    /// notification when Type changes.
    /// </summary>
    private static void OnTypeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as Segment).OnPropertyChanged(nameof(CornerRadius));
    }

    public CornerRadius CornerRadius
    {
        // CornerRadius takes top-left, top-right, bottom-left and bottom-right in that order.
        // First therefore rounds only its left corners (20), Last only its right, Single all four,
        // and a middle segment none.
        get => Type switch
        {
            SegmentType.First => new CornerRadius(20, 0, 20, 0),
            SegmentType.Last => new CornerRadius(0, 20, 0, 20),
            SegmentType.Single => new CornerRadius(20),
            _ => new CornerRadius(0),
        };
    }

    public string Title
    {
        get { return (string)GetValue(TitleProperty); }
        set { SetValue(TitleProperty, value); }
    }

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            "Title",
            typeof(string),
            typeof(Segment),
            null,
            BindingMode.OneWay
        );

    public bool Selected
    {
        get { return (bool)GetValue(SelectedProperty); }
        set { SetValue(SelectedProperty, value); }
    }

    public static readonly BindableProperty SelectedProperty =
        BindableProperty.Create(
            nameof(Selected),
            typeof(bool),
            typeof(Segment),
            null,
            BindingMode.OneWay,
            propertyChanged: OnSelectedChanged
        );

    /// <summary>
    /// TextColor, SegmentColor and FontFamily all depend only on Selected, so each one is notified
    /// here.
    /// </summary>
    private static void OnSelectedChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as Segment).OnPropertyChanged(nameof(TextColor));
        (bindable as Segment).OnPropertyChanged(nameof(SegmentColor));
        (bindable as Segment).OnPropertyChanged(nameof(FontFamily));
    }

    /// <summary>
    /// Text and segment colors are inverses: black on white when unselected, white on black when
    /// selected.
    /// </summary>
    public Color TextColor
    {
        get
        {
            if (!Selected)
            {
                return Colors.Black;
            }
            else
            {
                return Colors.White;
            }
        }
    }

    public Color SegmentColor
    {
        get
        {
            if (!Selected)
            {
                return Colors.White;
            }
            else
            {
                return Colors.Black;
            }
        }
    }

    public string FontFamily
    {
        get
        {
            if (!Selected)
            {
                return "SegoeUI";
            }
            else
            {
                return "SegoeUIBold";
            }
        }
    }

    public event EventHandler Clicked;

    /// <summary>
    /// Only raises Clicked with this segment as sender and never sets Selected, so the listener has
    /// to update the selection itself.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        Clicked?.Invoke(this, new EventArgs());
    }
}

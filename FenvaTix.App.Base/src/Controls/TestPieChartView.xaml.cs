/*
 * A content view that draws a ring chart of test results, using the passed, failed and unseen
 * counts in SessionData.Instance. The counts and the progress figure are static getters that read
 * the session each time they run. Nothing is cached: Pie builds a new PieDrawable on every read.
 * Update raises change notifications for Pie and PercentProgressString so bound views read them
 * again. Changes to bar width or background color also raise Pie, since PieDrawable takes both
 * values when it is constructed.
 */
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Session;
using FenvaTix.Base.Student.Util;
using Microsoft.Maui.Graphics;

namespace FenvaTix.App.Base.Controls;

public partial class TestPieChartView : ContentView
{
    /// <summary>
    /// ChartSize has no change callback, so setting it does not raise Pie.
    /// </summary>
    public static readonly BindableProperty ChartSizeProperty = BindableProperty.Create(nameof(ChartSize), typeof(double), typeof(TestPieChartView), propertyChanged: null, defaultValue: 140.0);
    public static readonly BindableProperty ChartBarWidthProperty = BindableProperty.Create(nameof(ChartBarWidth), typeof(double), typeof(TestPieChartView), propertyChanged: OnChartBarWidthChanged, defaultValue: 24.0);
    public static readonly BindableProperty ChartBackgroundColorProperty = BindableProperty.Create(nameof(ChartBackgroundColor), typeof(Color), typeof(TestPieChartView), propertyChanged: OnChartBackgroundColorChanged, defaultValue: Colors.Transparent);
    public static readonly BindableProperty ChartTextColorProperty = BindableProperty.Create(nameof(ChartTextColor), typeof(Color), typeof(TestPieChartView), defaultValue: Colors.Black);
    /// <summary>
    /// A static field initializer runs once, so this default font family is read from the
    /// application resources a single time for all instances.
    /// </summary>
    public static readonly BindableProperty ChartFontFamilyProperty = BindableProperty.Create(nameof(ChartFontFamily), typeof(string), typeof(TestPieChartView), DCApplication.Instance.GetStringResource("AppFontFamily"));
    public static readonly BindableProperty ChartFontSizeProperty = BindableProperty.Create(nameof(ChartFontSize), typeof(double), typeof(TestPieChartView), defaultValue: 20.0);
    public static readonly BindableProperty LegendTextColorProperty = BindableProperty.Create(nameof(LegendTextColor), typeof(Color), typeof(TestPieChartView), defaultValue: Colors.Black);
    public static readonly BindableProperty LegendFontFamilyProperty = BindableProperty.Create(nameof(LegendFontFamily), typeof(string), typeof(TestPieChartView), DCApplication.Instance.GetStringResource("AppFontFamily"));
    public static readonly BindableProperty LegendFontSizeProperty = BindableProperty.Create(nameof(LegendFontSize), typeof(double), typeof(TestPieChartView), defaultValue: 16.0);
    public static readonly BindableProperty ChartDescriptionProperty = BindableProperty.Create(nameof(ChartDescription), typeof(string), typeof(TestPieChartView), null, propertyChanged: OnChartDescriptionChanged);
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(Command), typeof(TestPieChartView), null);
    /// <summary>
    /// The default title is looked up once, when the type is initialized, so later string table
    /// changes do not alter it.
    /// </summary>
    public static readonly BindableProperty UnseenTitleProperty = BindableProperty.Create(nameof(UnseenTitle), typeof(string), typeof(TestPieChartView), StringTableManager.Instance.GetText("DC3_Dashboard_Test_Unseen"));

    static SessionData SessionData => SessionData.Instance;
    static int PassedCount => SessionData.Instance.Tests?.Tests?.Count(x => x.GetIsPassed()) ?? 0;
    static int FailedCount => SessionData.Instance.Tests?.Tests?.Count(x => x.GetIsFailed()) ?? 0;
    /// <summary>
    /// When Tests or its list is null, this falls back to 1 while the other counts fall back to 0.
    /// TotalCount is then 1, the ring is drawn as fully unseen, and the progress is 0.
    /// </summary>
    static int UnseenCount => SessionData.Instance.Tests?.Tests?.Count(x => x.GetIsUnseen()) ?? 1;
    static int TotalCount => PassedCount + FailedCount + UnseenCount;
    /// <summary>
    /// Example: with 1 passed, 3 failed and 4 unseen, the progress is 1/8 = 0.125.
    /// </summary>
    public static double PercentProgress => TotalCount > 0 ? (double)PassedCount / TotalCount : 0;
    /// <summary>
    /// Continuing the example, 12.5 is passed to Math.Round, whose default midpoint rule rounds to
    /// the even value, 12.
    /// </summary>
    public string PercentProgressString => string.Format(StringTableManager.Instance.GetText("DC3_Dashboard_Test_Progress"), Math.Round(PercentProgress * 100, 0));

    public TestPieChartView()
	{
		InitializeComponent();
    }

    /// <summary>
    /// Each read captures the current counts and color resources in a new drawable, so the ring
    /// changes only when a binding reads this property again.
    /// </summary>
    public PieDrawable Pie => new PieDrawable(new List<PieDrawable.PieItem>
    {
        new PieDrawable.PieItem()
        {
            Value = PassedCount,
            Color = DCApplication.Instance.GetColorResource("SuccessColor")
        },
        new PieDrawable.PieItem()
        {
            Value = FailedCount,
            Color = DCApplication.Instance.GetColorResource("WrongColor")
        },
        new PieDrawable.PieItem()
        {
            Value = UnseenCount,
            Color = DCApplication.Instance.GetColorResource("UnseenColor")
        }
    }, ChartBackgroundColor, (float)ChartBarWidth);

    /// <summary>
    /// Nothing observes SessionData, so callers must invoke this after the test data changes for
    /// the chart and the text to refresh.
    /// </summary>
    public void Update()
    {
        OnPropertyChanged("Pie");
        OnPropertyChanged("PercentProgressString");
    }

    public double ChartSize
    {
        get { return (double)GetValue(ChartSizeProperty); }
        set { SetValue(ChartSizeProperty, value); }
    }

    public double ChartBarWidth
    {
        get { return (double)GetValue(ChartBarWidthProperty); }
        set { SetValue(ChartBarWidthProperty, value); }
    }

    /// <summary>
    /// A new bar width only takes effect in a new drawable, so Pie is raised to make bindings
    /// rebuild it.
    /// </summary>
    private static void OnChartBarWidthChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as TestPieChartView)?.OnPropertyChanged("Pie");
    }

    public Color ChartBackgroundColor
    {
        get { return (Color)GetValue(ChartBackgroundColorProperty); }
        set { SetValue(ChartBackgroundColorProperty, value); }
    }

    private static void OnChartBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as TestPieChartView)?.OnPropertyChanged("Pie");
    }

    public Color ChartTextColor
    {
        get { return (Color)GetValue(ChartTextColorProperty); }
        set { SetValue(ChartTextColorProperty, value); }
    }

    public string ChartFontFamily
    {
        get { return (string)GetValue(ChartFontFamilyProperty); }
        set { SetValue(ChartFontFamilyProperty, value); }
    }

    public double ChartFontSize
    {
        get { return (double)GetValue(ChartFontSizeProperty); }
        set { SetValue(ChartFontSizeProperty, value); }
    }

    public Color LegendTextColor
    {
        get { return (Color)GetValue(LegendTextColorProperty); }
        set { SetValue(LegendTextColorProperty, value); }
    }

    public string LegendFontFamily
    {
        get { return (string)GetValue(LegendFontFamilyProperty); }
        set { SetValue(LegendFontFamilyProperty, value); }
    }

    public double LegendFontSize
    {
        get { return (double)GetValue(LegendFontSizeProperty); }
        set { SetValue(LegendFontSizeProperty, value); }
    }

    public string ChartDescription
    {
        get { return (string)GetValue(ChartDescriptionProperty); }
        set { SetValue(ChartDescriptionProperty, value); }
    }

    /// <summary>
    /// HasChartDescription is computed from ChartDescription, so it needs its own notification
    /// whenever the description changes.
    /// </summary>
    private static void OnChartDescriptionChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        (bindable as TestPieChartView)?.OnPropertyChanged(nameof(HasChartDescription));
    }

    public bool HasChartDescription => !string.IsNullOrEmpty(ChartDescription);

    public Command Command
    {
        get { return (Command)GetValue(CommandProperty); }
        set { SetValue(CommandProperty, value); }
    }

    /// <summary>
    /// The command runs with a null parameter. Nothing happens when no command is set.
    /// </summary>
    private void OnPieTapped(object sender, TappedEventArgs e)
    {
        Command?.Execute(null);
    }

    public string UnseenTitle
    {
        get { return (string)GetValue(UnseenTitleProperty); }
        set { SetValue(UnseenTitleProperty, value); }
    }

    public class PieDrawable : IDrawable
    {
        /// <summary>
        /// These fields are set only in the constructor.
        /// </summary>
        private List<PieItem> _items;
        private Color _backgroundColor;
        private float _strokeSize;

        public PieDrawable(List<PieItem> items, Color backgroundColor, float strokeSize)
        {
            _items = items;
            _backgroundColor = backgroundColor;
            _strokeSize = strokeSize;
        }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            var totalValue = _items.Sum(x => x.Value);
            // An angle of -270 degrees points in the same direction as 90 degrees, and the first
            // slice starts there.
            var startAngle = -270f;

            var strokeSize = _strokeSize;
            canvas.StrokeSize = strokeSize;
            // The stroke is centered on the path, so the arc rectangle is inset by half the stroke
            // on each side to keep the ring inside the bounds. For example, a width of 140 with a
            // stroke of 24 gives a rectangle at (12,12) of size 116 by 116.
            var rect = new RectF(strokeSize / 2, strokeSize / 2, dirtyRect.Width - strokeSize, dirtyRect.Height - strokeSize);

            if (_backgroundColor != Colors.Transparent)
            {
                canvas.FillColor = _backgroundColor;
                // This radius equals the arc's radius, so the fill reaches the centerline of the
                // ring.
                canvas.FillCircle(dirtyRect.Center, (dirtyRect.Width - strokeSize) / 2);
                
            }

            // Items are drawn in reverse order: unseen, then failed, then passed, each continuing
            // from where the previous one ended.
            for (var i = _items.Count - 1; i >= 0; i--)
            {
                PieItem pieItem = _items[i];
                // If totalValue is 0, the float division gives NaN, and the angle > 0 test skips
                // every item.
                var angle = ((float)pieItem.Value / totalValue) * 360;

                if (angle > 0)
                {
                    canvas.StrokeColor = pieItem.Color;

                    // When a single item holds the whole total, a closed circle of the same radius
                    // is drawn instead of a 360-degree arc.
                    if (totalValue == pieItem.Value)
                    {
                        canvas.DrawCircle(dirtyRect.Center, (dirtyRect.Width - strokeSize) / 2);
                    }
                    else
                    {
                        canvas.DrawArc(rect, startAngle, startAngle + angle, clockwise: true, closed: false);
                        
                        // Example: for values 1, 3 and 4 (total 8), unseen spans 180 degrees, from
                        // -270 to -90. Failed spans 135 degrees, from -90 to 45. Passed spans 45
                        // degrees, from 45 to 90.
                        startAngle += angle;
                    }
                }
            }
        }

        public class PieItem
        {
            /// <summary>
            /// The value is an int and is cast to float when its angle is computed.
            /// </summary>
            public int Value { get; set; }
            public Color Color { get; set; }
        }
    }
}

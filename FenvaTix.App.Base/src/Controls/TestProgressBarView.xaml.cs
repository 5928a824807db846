/*
 * Draws a rounded progress bar with dotted checkpoint markers. Value, CheckPoints and Color are
 * bindable properties, and changing any of them raises a change notice for Drawable. Each read of
 * Drawable builds a new ProgressBarDrawable from the current values. The drawable clips to a pill
 * shape, outlines it, fills the progress fraction and then marks each checkpoint, mirroring
 * everything when the string table reports right-to-left.
 */
using Microsoft.Maui.Graphics;


namespace FenvaTix.App.Base.Controls;

public partial class TestProgressBarView : ContentView
{

    public TestProgressBarView()
    {
		InitializeComponent();
	}

    public static readonly BindableProperty ValueProperty =
		BindableProperty.Create(
            nameof(Value),
            typeof(float),
			typeof(TestProgressBarView),
			defaultValue: null,
			BindingMode.OneWay,
			propertyChanged: UpdateDrawable);
		
		public float Value
    {
        get => (float)GetValue(ValueProperty);
		set => SetValue(ValueProperty,value);
    }

	
    public static readonly BindableProperty CheckPointsProperty =
		BindableProperty.Create(
            nameof(CheckPoints),
            typeof(List<float>),
			typeof(TestProgressBarView),
			defaultValue: null,
			BindingMode.OneWay,
			propertyChanged: UpdateDrawable);
   
	public List<float> CheckPoints
   {
	   get => (List<float>)GetValue(CheckPointsProperty);
	   set => SetValue(CheckPointsProperty,value); 
   }


    public static readonly BindableProperty ColorProperty =
		BindableProperty.Create(
            nameof(Color),
            typeof(Color),
			typeof(TestProgressBarView),
			defaultValue: null,
			BindingMode.OneWay,
			propertyChanged: UpdateDrawable);
   
	public Color Color
   {
	   get => (Color)GetValue(ColorProperty);
	   set => SetValue(ColorProperty,value); 
   }

	/// <summary>
	/// Shared change callback for all three properties, so any of them makes listeners fetch a
	/// fresh Drawable.
	/// </summary>
	private static void UpdateDrawable(BindableObject bindable, object oldValue, object newValue)
	{
		if(bindable is TestProgressBarView progressBarView)
			progressBarView.OnPropertyChanged(nameof(Drawable));
	}

	/// <summary>
	/// The list is passed by reference, so editing CheckPoints in place raises no notice; only
	/// assigning a new list does.
	/// </summary>
	public ProgressBarDrawable Drawable => new ProgressBarDrawable(Value,CheckPoints,Color);
	public class ProgressBarDrawable : IDrawable
	{
		float _Progress;
		List<float> _CheckPoints;
		Color _Color;

		public ProgressBarDrawable(float progress, List<float> checkPoints, Color color)
		{
			_Progress = progress;
			_CheckPoints = checkPoints;
			_Color = color;
		}

		public void Draw(ICanvas canvas, RectF dirtyRect)
		{
			if (FenvaTix.Base.Student.Managers.StringTableManager.Instance.IsRtl)
			{
				// A 180-degree turn about the centre makes the fill grow from the right; the shape
				// is symmetric top to bottom.
				canvas.Rotate(180, dirtyRect.Center.X, dirtyRect.Center.Y);
			}
			
			
			canvas.StrokeColor = _Color;
            canvas.StrokeSize = 1;
            canvas.FillColor = _Color;

		    
            
		    // Half the height gives fully round ends.
		    float radius = dirtyRect.Height / 2;

		    PathF path = new PathF();
		    path.AppendRoundedRectangle(dirtyRect, radius,false);
		    // Clipping trims the square corners of the fill rectangle to the pill outline.
		    canvas.ClipPath(path);
		    
            canvas.DrawRoundedRectangle(1,1, dirtyRect.Width-2, dirtyRect.Height-2, radius);
            
            // Draw processed part
            float progressWidth = (dirtyRect.Width-2) * _Progress;
            // Value is a fraction: with width 102 and Value 0.5, the fill is 100 × 0.5 = 50 wide;
            // zero or less draws nothing.
            if(progressWidth>0)
                canvas.FillRectangle(1,1, progressWidth, dirtyRect.Height-2);

            
            // Draw checkpoints
            canvas.StrokeDashPattern = new float[]{1f,1f};
            canvas.StrokeSize = 2;
            if (_CheckPoints == null)
	            return;
            foreach (float point in _CheckPoints)
            {
	            // Checkpoints are fractions of the full width: 0.25 on a 200-wide rectangle gives
	            // x = 50.
	            float x = dirtyRect.Width * point;
	            canvas.DrawLine(x, 1, x, dirtyRect.Height - 2);
            }
		}
	}
}

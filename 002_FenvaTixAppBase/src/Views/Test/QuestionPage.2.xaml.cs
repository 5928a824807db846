using FenvaTix.App.Base.Helpers;
using FenvaTix.App.Base.Resources.Extension;
using FenvaTix.App.Base.Resources.Singleton;
using FenvaTix.Base.Dtos;
using FenvaTix.Base.Responses;
using FenvaTix.Base.Resources.Singleton;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Controls.Shapes;

using ExtensionsClass = FenvaTix.Base.Extensions;

namespace FenvaTix.App.Base.Views.Test;

public partial class QuestionPage : QuestionPageBase
{
	public QuestionPage()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Page-level resources take precedence over application resources of the same key.
	/// </summary>
	private object FindResource(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return value;
		return Application.Current?.Resources[key];
	}

	/// <summary>
	/// Builds one row per answer choice. Each row's binding context is the answer item. Page-wide
	/// state comes through bindings sourced from the "Root" element.
	/// </summary>
	private DataTemplate CreateAnswerTemplate()
	{
		return new DataTemplate(() =>
		{
			var root = FindByName("Root");
			var checkColor = Color.FromArgb("#E5E5E5");
			var solutionColor = Color.FromArgb("#96A0B4");

			// Columns: a 2-unit spacer, the solution marker (30), the tick box (74), then the
			// answer text filling the rest.
			var grid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition(new GridLength(2)),
					new ColumnDefinition(new GridLength(30)),
					new ColumnDefinition(new GridLength(74)),
					new ColumnDefinition(GridLength.Star)
				}
			};

			var solutionImage = new Image
			{
				WidthRequest = 22,
				HeightRequest = 22,
				Source = new FontImageSource
				{
					FontFamily = (string)FindResource("FontAwesomeSolidFontFamily"),
					Glyph = "\uF00C",
					Color = checkColor
				}
			};
			solutionImage.SetBinding(IsVisibleProperty, new Binding("Solution"));

			// Fills the solution box when the bound answer's Solution is true.
			var solutionTrigger = new DataTrigger(typeof(Border))
			{
				Binding = new Binding("Solution"),
				Value = "True"
			};
			solutionTrigger.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = solutionColor });

			var solutionBorder = new Border
			{
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 26,
				HeightRequest = 26,
				BackgroundColor = Colors.Transparent,
				StrokeThickness = 3,
				Stroke = new SolidColorBrush(solutionColor),
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(2) },
				Content = solutionImage
			};
			Grid.SetColumn(solutionBorder, 1);
			// The solution marker appears only in result mode.
			solutionBorder.SetBinding(IsVisibleProperty, new Binding("IsResultMode", source: root));
			solutionBorder.Triggers.Add(solutionTrigger);
			grid.Children.Add(solutionBorder);

			var checkImage = new Image
			{
				WidthRequest = 32,
				HeightRequest = 32,
				Source = new FontImageSource
				{
					FontFamily = (string)FindResource("FontAwesomeSolidFontFamily"),
					Glyph = "\uF00C",
					Color = checkColor
				}
			};
			checkImage.SetBinding(IsVisibleProperty, new Binding("Checked"));

			var checkTap = new TapGestureRecognizer();
			// The command comes from the page and the parameter is the row's answer item. This
			// lets one handler serve every row.
			checkTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AnswerChecked", source: root));
			checkTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

			var checkedTrigger = new DataTrigger(typeof(Border))
			{
				Binding = new Binding("Checked"),
				Value = "True"
			};
			checkedTrigger.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = FindResource("DefaultTextColor") });

			var checkBorder = new Border
			{
				WidthRequest = 38,
				HeightRequest = 38,
				BackgroundColor = Colors.Transparent,
				StrokeThickness = 4,
				Stroke = (Brush)FindResource("DefaultTextColor"),
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(2) },
				Content = checkImage
			};
			checkBorder.GestureRecognizers.Add(checkTap);
			checkBorder.Triggers.Add(checkedTrigger);

			var resultBorder = new Border
			{
				Margin = new Thickness(10, 0, 10, 0),
				Padding = new Thickness(8),
				HorizontalOptions = LayoutOptions.Start,
				StrokeThickness = 0,
				Content = checkBorder
			};
			Grid.SetColumn(resultBorder, 2);
			// The background comes from the page's ResultColor, not from the answer item.
			resultBorder.SetBinding(BackgroundColorProperty, new Binding("ResultColor", source: root));
			grid.Children.Add(resultBorder);

			var titleTap = new TapGestureRecognizer();
			// Tapping the answer text raises the same command as the box, so either one ticks the
			// choice.
			titleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AnswerChecked", source: root));
			titleTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

			var titleLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 8, 20, 8)
			};
			Grid.SetColumn(titleLabel, 3);
			titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
			titleLabel.GestureRecognizers.Add(titleTap);
			grid.Children.Add(titleLabel);

			return grid;
		});
	}
}

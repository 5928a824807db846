/*
 * Builds the whole question screen in code: a title bar with progress and close, the question with
 * an optional video thumbnail, one row per answer, a result panel with next and report actions,
 * and an instruction overlay. Every binding takes the page itself as its source, or, inside answer
 * rows, the page found under the name Root. QuestionPageBase's properties and commands thus drive
 * all state, while each row also binds to its own answer item. FindResource looks in page
 * resources before the application's.
 */
using FenvaTix.App.Base.Controls;
using FenvaTix.App.Base.Extensions;
using Microsoft.Maui.Controls.Shapes;
using Page = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page;

namespace FenvaTix.App.Base.Views.Test;

public partial class QuestionPage : QuestionPageBase
{
	private QuestionPage Root;

	private Microsoft.Maui.Controls.ScrollView ScrollView;

	/// <summary>
	/// Hands the scroll view to the base class. It stays null until InitializeComponent below has
	/// run, which is after the base constructor.
	/// </summary>
	public override Microsoft.Maui.Controls.ScrollView scrollView => ScrollView;

	public QuestionPage(FenvaTix.Base.Student.Session.Test.Test test) : base(test)
	{
		// This is the page's own code-built InitializeComponent, not generated markup loading.
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		var scrollView = new Microsoft.Maui.Controls.ScrollView();

		Root = this;
		ScrollView = scrollView;
		// The answer template finds the page by the name "Root", as a XAML page would register it.
		Microsoft.Maui.Controls.Internals.INameScope nameScope = new Microsoft.Maui.Controls.Internals.NameScope();
		Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);
		nameScope.RegisterName("Root", this);

		Root.SetValue(Page.UseSafeAreaProperty, false);

		var titleView = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(50)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(50))
			}
		};

		var questionTextLabel = new Label
		{
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(0, 0, 0, 2)
		};
		Grid.SetColumn(questionTextLabel, 0);
		questionTextLabel.SetBinding(Label.FormattedTextProperty, new Binding("CurrentQuestionText", source: this));
		titleView.Children.Add(questionTextLabel);

		var resultTitleLabel = new Label
		{
			HorizontalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			VerticalOptions = LayoutOptions.Center,
			FontFamily = FindResource<string>("AppBoldFontFamily"),
			FontSize = 16,
			Margin = new Thickness(0, 0, 60, 0)
		};
		Grid.SetColumnSpan(resultTitleLabel, 3);
		resultTitleLabel.SetBinding(Label.TextProperty, Translate("DC3_Question_Result"));
		resultTitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsResultModeTitleVisible", source: this));
		titleView.Children.Add(resultTitleLabel);

		var progressBar = new TestProgressBarView
		{
			HeightRequest = 16,
			VerticalOptions = LayoutOptions.Center,
			Color = FindResource<Color>("SuccessColor")
		};
		Grid.SetColumn(progressBar, 1);
		progressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsProgressVisible", source: this));
		progressBar.SetBinding(TestProgressBarView.ValueProperty, new Binding("Progress", source: this));
		progressBar.SetBinding(TestProgressBarView.CheckPointsProperty, new Binding("CheckPoints", source: this));
		titleView.Children.Add(progressBar);

		var closeButton = new ImageButton
		{
			WidthRequest = 20,
			HeightRequest = 20,
			HorizontalOptions = LayoutOptions.Center,
			Source = new FontImageSource
			{
				FontFamily = FindResource<string>("FontAwesomeSolidFontFamily"),
				Glyph = "\uF00D",
				Color = FindResource<Color>("DefaultTextColor")
			}
		};
		Grid.SetColumn(closeButton, 2);
		closeButton.SetBinding(ImageButton.CommandProperty, new Binding("OnCloseClicked", source: this));
		titleView.Children.Add(closeButton);

		Microsoft.Maui.Controls.NavigationPage.SetTitleView(this, titleView);

		var content = new Grid { IgnoreSafeArea = true };

		var scrollContent = new StackLayout { Spacing = 0 };

		var questionLayout = new VerticalStackLayout { Margin = new Thickness(15) };

		var testNameLabel = new Label
		{
			FontSize = 12,
			Padding = new Thickness(0),
			Margin = new Thickness(0, 0, 0, 3)
		};
		testNameLabel.SetBinding(Label.TextProperty, new Binding("Test.Name", source: this));
		questionLayout.Children.Add(testNameLabel);

		var questionTitleLabel = new Label
		{
			FontFamily = FindResource<string>("AppBoldFontFamily"),
			FontSize = 17,
			Margin = new Thickness(0, 0, 0, 15)
		};
		questionTitleLabel.SetBinding(Label.TextProperty, new Binding("Test.CurrentQuestion.Title", source: this));
		questionLayout.Children.Add(questionTitleLabel);

		var videoGrid = new Grid();
		videoGrid.SetBinding(VisualElement.HeightRequestProperty, new Binding("ImageHeight", source: this));
		videoGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasVideo", source: this));
		var playVideoTap = new TapGestureRecognizer();
		playVideoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OnPlayVideoTapped", source: this));
		videoGrid.GestureRecognizers.Add(playVideoTap);

		var thumbnail = new Image
		{
			BackgroundColor = Color.FromArgb("#9C9B9B"),
			Aspect = Aspect.AspectFill
		};
		thumbnail.SetBinding(Image.SourceProperty, new Binding("ThumbnailUrl", source: this));
		videoGrid.Children.Add(thumbnail);

		var shade = new Border
		{
			StrokeThickness = 0,
			Background = new LinearGradientBrush
			{
				EndPoint = new Point(0, 1),
				GradientStops =
				{
					new GradientStop(Color.FromArgb("#00000000"), 0.25f),
					new GradientStop(Color.FromArgb("#88000000"), 1f)
				}
			}
		};
		videoGrid.Children.Add(shade);

		var playIcon = new Image
		{
			WidthRequest = 42,
			HeightRequest = 42,
			Source = new FontImageSource
			{
				FontFamily = FindResource<string>("FontAwesomeSolidFontFamily"),
				Glyph = "\uF144",
				Color = Colors.White
			}
		};
		videoGrid.Children.Add(playIcon);

		questionLayout.Children.Add(videoGrid);

		var answersLayout = new VerticalStackLayout
		{
			Spacing = -1,
			Margin = new Thickness(0, 12, 0, 0)
		};
		answersLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Test.CurrentQuestion.Answers", source: this));
		BindableLayout.SetItemTemplate(answersLayout, CreateAnswerTemplate());
		questionLayout.Children.Add(answersLayout);

		scrollContent.Children.Add(questionLayout);

		var resultPanel = new StackLayout
		{
			VerticalOptions = LayoutOptions.FillAndExpand,
			Padding = new Thickness(15),
			Spacing = 0
		};
		resultPanel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ResultColor", source: this));
		resultPanel.SetBinding(View.MarginProperty, new Binding("ResultMargin", source: this));

		var resultTextLabel = new Label
		{
			FontFamily = FindResource<string>("AppBoldFontFamily"),
			Margin = new Thickness(53, 0, 0, 0)
		};
		resultTextLabel.SetBinding(Label.TextProperty, new Binding("ResultText", source: this));
		resultTextLabel.SetBinding(Label.TextColorProperty, new Binding("ResultTextColor", source: this));
		resultTextLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsResultMode", source: this));
		resultPanel.Children.Add(resultTextLabel);

		var solutionHintLabel = new Label { Margin = new Thickness(53, 0, 0, 0) };
		solutionHintLabel.SetBinding(Label.TextProperty, Translate("DC3_Question_Result_Solution"));
		solutionHintLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsResultTextSolutionHintVisible", source: this));
		resultPanel.Children.Add(solutionHintLabel);

		var nextButtonBorder = new Border { Style = FindResource<Style>("ButtonBorder") };
		nextButtonBorder.SetBinding(View.MarginProperty, new Binding("ResultMargin", source: this));
		var nextButton = new Button { Style = FindResource<Style>("PrimaryActionButtonStyle") };
		nextButton.SetBinding(Button.TextProperty, new Binding("NextButtonTitle", source: this));
		nextButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsAnswered", source: this));
		nextButton.SetBinding(Button.CommandProperty, new Binding("OnNextClicked", source: this));
		nextButtonBorder.Content = nextButton;
		resultPanel.Children.Add(nextButtonBorder);

		var reportLabel = new Label
		{
			TextDecorations = TextDecorations.Underline,
			FontSize = 13,
			HorizontalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			Margin = new Thickness(0, 12, 0, 0)
		};
		reportLabel.SetBinding(Label.TextProperty, Translate("DC3_Question_Report"));
		reportLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowReport", source: this));
		var reportTap = new TapGestureRecognizer();
		reportTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OnReportTapped", source: this));
		reportLabel.GestureRecognizers.Add(reportTap);
		resultPanel.Children.Add(reportLabel);

		scrollContent.Children.Add(resultPanel);

		scrollView.Content = scrollContent;
		content.Children.Add(scrollView);

		var instructionsOverlay = new Grid
		{
			BackgroundColor = Color.FromArgb("#BB000000"),
			RowDefinitions =
			{
				new RowDefinition(GridLength.Star),
				new RowDefinition(GridLength.Auto)
			}
		};
		instructionsOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowBasicTaskCheckPointInstructions", source: this));
		instructionsOverlay.GestureRecognizers.Add(new TapGestureRecognizer());

		var instructionsLayout = new VerticalStackLayout
		{
			Margin = new Thickness(20),
			Spacing = 15
		};
		Grid.SetRow(instructionsLayout, 0);

		var arrowImage = new Image
		{
			Source = ImageSource.FromFile("basictasks_arrow"),
			Margin = new Thickness(0, 0, 50, 0)
		};
		instructionsLayout.Children.Add(arrowImage);

		var instructionsLabel = new Label
		{
			MaximumWidthRequest = 260,
			TextColor = Colors.White,
			HorizontalTextAlignment = TextAlignment.Center
		};
		instructionsLabel.SetBinding(Label.TextProperty, Translate("DC3_Question_BasicTask_CheckPoints"));
		instructionsLayout.Children.Add(instructionsLabel);

		instructionsOverlay.Children.Add(instructionsLayout);

		var understoodButtonBorder = new Border
		{
			Margin = new Thickness(15),
			Style = FindResource<Style>("ButtonBorder")
		};
		Grid.SetRow(understoodButtonBorder, 1);
		var understoodButton = new Button { Style = FindResource<Style>("PrimaryActionButtonStyle") };
		understoodButton.SetBinding(Button.TextProperty, Translate("DC3_Common_Understood"));
		understoodButton.SetBinding(Button.CommandProperty, new Binding("OnBasicTaskInstructionUnderstoodClicked", source: this));
		understoodButtonBorder.Content = understoodButton;
		instructionsOverlay.Children.Add(understoodButtonBorder);

		content.Children.Add(instructionsOverlay);

		Content = content;
	}

	/// <summary>
	/// Turns a TranslateExtension key into a binding so labels pick up the localized string.
	/// </summary>
	private static BindingBase Translate(string key)
	{
		return ((IMarkupExtension<BindingBase>)new TranslateExtension { Key = key }).ProvideValue(null);
	}

	/// <summary>
	/// Looks in the page's own resources first, then the application's; returns default (null for
	/// reference types) when neither has the key, and throws if the stored value is not a T.
	/// </summary>
	private T FindResource<T>(string key)
	{
		// The || short-circuits, so the application is asked only on a page miss, and == true
		// turns a missing Application.Current into false.
		if (Resources.TryGetValue(key, out var value) ||
			Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue(key, out value) == true)
		{
			return (T)value;
		}

		return default;
	}

	/// <summary>
	/// Page-level resources take precedence over application resources of the same key.
	/// </summary>
	private object FindResource(string key)
	{
		if (Resources.TryGetValue(key, out var value))
			return value;
		// Unlike the generic overload, the dictionary indexer throws when the application has no
		// such key, and a missing Application.Current gives null.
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
			// Runs each time a row is made, after InitializeComponent registered the name, so root
			// is this page.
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
			// Bindings without a source use the row's binding context, the answer item.
			solutionImage.SetBinding(IsVisibleProperty, new Binding("Solution"));

			// Fills the solution box when the bound answer's Solution is true.
			var solutionTrigger = new DataTrigger(typeof(Border))
			{
				Binding = new Binding("Solution"),
				Value = "True"
			};
			solutionTrigger.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = solutionColor });

			// At 26 units wide and centered, the solution box sits inside its 30-unit column.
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
			// The trigger sets the border's background while Solution is true and reverts it when
			// false.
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
			// "." passes the whole answer item as the parameter.
			checkTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

			var checkedTrigger = new DataTrigger(typeof(Border))
			{
				Binding = new Binding("Checked"),
				Value = "True"
			};
			// The non-generic FindResource is enough here because Setter.Value takes an object.
			checkedTrigger.Setters.Add(new Setter { Property = BackgroundColorProperty, Value = FindResource("DefaultTextColor") });

			var checkBorder = new Border
			{
				WidthRequest = 38,
				HeightRequest = 38,
				BackgroundColor = Colors.Transparent,
				StrokeThickness = 4,
				Stroke = (Color)FindResource("DefaultTextColor"),
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(2) },
				Content = checkImage
			};
			checkBorder.GestureRecognizers.Add(checkTap);
			checkBorder.Triggers.Add(checkedTrigger);

			// The 74-unit column fits exactly: margins 10 + 10, padding 8 + 8 and the 38-unit
			// check box sum to 74.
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
			// The star column gives the answer text whatever width is left after 2 + 30 + 74
			// units.
			Grid.SetColumn(titleLabel, 3);
			titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
			titleLabel.GestureRecognizers.Add(titleTap);
			grid.Children.Add(titleLabel);

			return grid;
		});
	}
}

/*
 * A MAUI content view showing a tappable check box with a title, whose text, text style, checked
 * state and title-tap command are bindable properties; a tap on the box flips the checked state
 * through the property setter.
 */
using System.Windows.Input;

namespace FenvaTix.App.Base.Controls;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CheckBox : ContentView
{
	public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(CheckBox));

	public static readonly BindableProperty TitleTypeProperty = BindableProperty.Create("TitleType", typeof(TextType), typeof(CheckBox));

	/// <summary>
	/// With no default value given, this starts as false, and the default OneWay mode means a view
	/// model sees taps only through a TwoWay binding.
	/// </summary>
	public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(bool), typeof(CheckBox));

	public static readonly BindableProperty TitleTappedCommandProperty = BindableProperty.Create("TitleTappedCommand", typeof(ICommand), typeof(CheckBox));

	public CheckBox()
	{
		InitializeComponent();
	}

	public string Title
	{
		get => (string)GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	public TextType TitleType
	{
		get => (TextType)GetValue(TitleTypeProperty);
		set => SetValue(TitleTypeProperty, value);
	}

	public bool IsChecked
	{
		get => (bool)GetValue(IsCheckedProperty);
		set => SetValue(IsCheckedProperty, value);
	}

	/// <summary>
	/// The toggle always changes the value, so the setter raises a property-change notification on
	/// every tap.
	/// </summary>
	private void OnCheckBoxTapped(object sender, TappedEventArgs e)
	{
		IsChecked = !IsChecked;
	}

	public ICommand TitleTappedCommand
	{
		get => (ICommand)GetValue(TitleTappedCommandProperty);
		set => SetValue(TitleTappedCommandProperty, value);
	}
}

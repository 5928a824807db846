/*
 * Wraps an inner entry in a ContentView and exposes its settings as bindable properties.
 * ShowPassword drives the derived IsPassword, whose change notice is raised from ShowPassword's
 * callback, and Focus is forwarded to the inner entry.
 */
using System.Windows.Input;

namespace FenvaTix.App.Base.Controls;

/// <summary>
/// A password field whose text is hidden unless ShowPassword is set. Password binds two-way by
/// default, so the page receives what is typed.
/// </summary>
public partial class PasswordEntry : ContentView
{
	public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(PasswordEntry));

	public static readonly BindableProperty PasswordProperty = BindableProperty.Create(nameof(Password), typeof(string), typeof(PasswordEntry), defaultBindingMode: BindingMode.TwoWay);

	public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(PasswordEntry));

	public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(PasswordEntry));

	/// <summary>
	/// The default is written 14d because BindableProperty.Create rejects a default whose type
	/// differs from the declared double.
	/// </summary>
	public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(PasswordEntry), 14d);

	/// <summary>
	/// IsPassword has no bindable property of its own, so this callback raises its change notice.
	/// It fires only when ShowPassword actually changes; for example, false to true makes
	/// IsPassword false.
	/// </summary>
	public static readonly BindableProperty ShowPasswordProperty = BindableProperty.Create(nameof(ShowPassword), typeof(bool), typeof(PasswordEntry),
		propertyChanged: (bindable, oldValue, newValue) => ((PasswordEntry)bindable).OnPropertyChanged(nameof(IsPassword)));

	public PasswordEntry()
	{
		InitializeComponent();
	}

	public string Placeholder
	{
		get => (string)GetValue(PlaceholderProperty);
		set => SetValue(PlaceholderProperty, value);
	}

	public string Password
	{
		get => (string)GetValue(PasswordProperty);
		set => SetValue(PasswordProperty, value);
	}

	public ICommand ReturnCommand
	{
		get => (ICommand)GetValue(ReturnCommandProperty);
		set => SetValue(ReturnCommandProperty, value);
	}

	public string FontFamily
	{
		get => (string)GetValue(FontFamilyProperty);
		set => SetValue(FontFamilyProperty, value);
	}

	public double FontSize
	{
		get => (double)GetValue(FontSizeProperty);
		set => SetValue(FontSizeProperty, value);
	}

	public bool ShowPassword
	{
		get => (bool)GetValue(ShowPasswordProperty);
		set => SetValue(ShowPasswordProperty, value);
	}

	public bool IsPassword => !ShowPassword;

	/// <summary>
	/// Hides VisualElement.Focus rather than overriding it, so only calls made through a
	/// PasswordEntry reference reach the inner entry and return its result.
	/// </summary>
	public new bool Focus() => entry.Focus();
}

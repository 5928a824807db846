/*
 * Shows a page whose command opens this app's store listing, built from the running package name,
 * and ignores repeated taps until that launch finishes.
 */
using System.Threading.Tasks;
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using FenvaTix.App.Base.Extensions;
namespace FenvaTix.App.Base.Views.Profile;

public partial class RatePage : ContentPage
{
	/// <summary>
	/// Set while a store launch is awaited, so taps that arrive in the meantime are dropped rather
	/// than queued.
	/// </summary>
	bool _ClickLock;

    public RatePage()
	{
		InitializeComponent();
	}

    public static async Task OpenStore()
    {
		await Launcher.OpenAsync("https://play.google.com/store/apps/details?id=" + AppInfo.PackageName);
    }

    public Command OpenStoreCommand => new Command(async () =>
    {
        if (!_ClickLock)
        {
            _ClickLock = true;
            await OpenStore();
            _ClickLock = false;
        }
    });
}

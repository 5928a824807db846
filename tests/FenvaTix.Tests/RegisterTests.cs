/*
 * Tests registration from a serial and school code, its error popups, and unlocking a demo account
 * with an add-on serial from the profile. Each test checks the screens and the users, serials and
 * sessions the server then holds.
 */
namespace FenvaTix.Tests;

public class RegisterTests
{
	[Fact]
	public async Task RegisterWithASerialCreatesTheAccountAndOpensTheRegionPage()
	{
		await using var device = await Device.Start();

		var output = device.Run("tap Register", "type 2 FVTX-7K3M-Q9P2-B24A-1", "type 8 FSMUSTER1", "tap Next",
			"type 2 Max", "type 3 Muster", "type 4 max@fenvatix.example", "type 5 secret1", "type 6 secret1",
			"tap 8", "tap 10", "tap 9", "tap Register");

		// The terms link is handed to the launcher.
		Assert.Contains("[launcher] https://www.registration-portal.example/terms", output);
		Assert.Contains("== RegionPage ==", Device.LastScreen(output));
		lock (device.Server.State)
		{
			var user = device.Server.State.Users.Single(u => u.Email == "max@fenvatix.example");
			Assert.Equal(("secret1", "Max", "FVTX-7K3M-Q9P2-B24A-1"), (user.Password, user.Firstname, user.Serial));
			// The serial is marked as used by the new account.
			Assert.Equal(user.Id, device.Server.State.Serials.Single(s => s.Code == user.Serial).UsedBy);
		}
	}

	[Fact]
	public async Task EachRefusedSerialOrAccountShowsItsError()
	{
		await using var device = await Device.Start();

		// Each bad input is followed by "back" to close its popup before the next try. The two
		// passwords are made equal before the e-mail errors are checked.
		var output = device.Run("tap Register", "type 2 FVTX-USED-0000-0001-1", "type 8 FSMUSTER1", "tap Next", "back",
			"type 2 FPRX-2H6J-W5X8-D46C-1", "tap Next", "back",
			"type 2 FVTX-0000-0000-0000-9", "tap Next", "back",
			"type 2 FVTX-7K3M-Q9P2-B24A-1", "type 8 FSMUSTER2", "tap Next", "back", "type 8 FSMUSTER1", "tap Next",
			"type 2 A", "type 3 B", "type 4 student@fenvatix.example", "type 5 x", "type 6 y", "tap 8", "tap 10", "tap Register", "back",
			"type 6 x", "tap Register", "back", "type 4 student@", "tap Register");

		// Cuts the output at each popup header, drops the text before the first one and keeps each
		// popup's first line, so the array lists the errors in the order they appeared.
		var popups = output.Split("== popup NotificationPopup ==\n").Skip(1).Select(p => p.Split('\n')[0]).ToArray();
		Assert.Equal(new[]
		{
			"[10] Tap \"This serial number has already been used to create an account. Please enter a different number.\"",
			"[10] Tap \"This app has been modified, please use a valid version from the app store.\"",
			"[10] Tap \"Please enter a valid serial number.\"",
			"[10] Tap \"Please enter a valid school code.\"",
			"[13] Tap \"The passwords do not match.\"",
			"[13] Tap \"An account for this training serial number already exists. Please sign in using a valid email address and password.\"",
			"[13] Tap \"Please enter a valid email address.\"",
		}, popups);
		Assert.Contains("== RegisterAccountPage", Device.LastScreen(output));
	}

	/// <summary>
	/// After the accepted add-on serial the app signs in again with the e-mail and password kept
	/// from the login page and leads through the main page chain of the unlocked account.
	/// </summary>
	[Fact]
	public async Task AnAddOnSerialFromTheProfileUnlocksTheDemoAccountAndSignsInAgain()
	{
		await using var device = await Device.Start();

		// "5" taps element 5 on the region page for the demo account before the online-only
		// choice.
		var output = device.Run(LoginTests.LogInToStart("demo@fenvatix.example", "demo123", "5")
			.Concat(new[] { "tap more", "tap Register", "type 2 FVTX-8L4N-R1S3-C35B-7", "tap Next",
				"tap Use only online mode", "tap English", "tap Next", "tap Later", "tap more" }).ToArray());

		// The accepted serial leads back to the RegionPage, as after a new login.
		Assert.Contains("> tap Next\n== RegionPage ==", output);
		var profile = Device.LastScreen(output);
		Assert.StartsWith("\n> tap more\n== ProfilePage", profile);
		Assert.DoesNotContain("Register", profile);
		lock (device.Server.State)
		{
			var user = device.Server.State.Users.Single(u => u.Email == "demo@fenvatix.example");
			Assert.Equal((0, "FVTX-8L4N-R1S3-C35B-7"), (user.Demo, user.Serial));
			// There are two sessions: one from the first login and one from the sign-in after the
			// serial.
			Assert.Equal(2, device.Server.State.Sessions.Values.Count(id => id == user.Id));
		}
	}
}

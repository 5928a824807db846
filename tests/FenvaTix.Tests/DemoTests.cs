/*
 * Drives the host through the demo link: the link opens a demo session for server user U2, and the
 * region and school picked on screen are saved on that user. An add-on serial later unlocks the
 * user while the link's token signs it in again. Three tests run the host and check the screens
 * and the server state. AZipGoesBeforeCoordinates calls the request manager in-process instead.
 */
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;

namespace FenvaTix.Tests;

/// <summary>
/// Shares the in-process collection with PaystubTests because AZipGoesBeforeCoordinates sets the
/// process-wide service URL and ConfigManager instance. Tests in one xUnit collection do not run in
/// parallel.
/// </summary>
[Collection("app in-process")]
public class DemoTests
{
	const string DemoLink = "link https://www.fenvatix.example/token/android/DEMOTOKEN4711";

	[Fact]
	public async Task ADemoLinkLeadsToADemoSessionInTheChosenCity()
	{
		await using var device = await Device.Start();
		device.Settings["FENVATIX_POSITION"] = "52.52,13.40";

		var output = device.Run(DemoLink, "tap Or search", "tap Berlin-Spandau", "tap Save", "type Mandatory Fahrschule Nord", "tap Done");

		// Split on the prompt, [0] is the start screen and [i] begins with commands[i - 1], so [2]
		// is the screen after "tap Or search".
		var cities = output.Split("\n> ")[2];
		Assert.StartsWith("tap Or search\n== RegionDetailPage", cities);
		Assert.Contains("Berlin-Mitte | You entered the code of the driving test region \"%{region}\". You drive \"338 km\"", cities);
		Assert.True(cities.IndexOf("Berlin-Mitte") < cities.IndexOf("Berlin-Spandau") && cities.IndexOf("Berlin-Spandau") < cities.IndexOf("Hamburg-Harburg"));
		var last = Device.LastScreen(output);
		Assert.Contains("== RegionPage ==", last);
		Assert.Contains("Use only online mode", last);
		var demo = device.Server.State.UserById("U2");
		Assert.Equal(("502", "Fahrschule Nord"), (demo.City, demo.SchoolName));
		Assert.Contains("U2", device.Server.State.Sessions.Values);
	}

	/// <summary>
	/// The demo session opened by the link keeps its token: a refused add-on serial shows its error
	/// and keeps the session, an accepted one signs in again with the token.
	/// </summary>
	[Fact]
	public async Task AnAddOnSerialInADemoLinkSessionSignsInAgainWithTheToken()
	{
		await using var device = await Device.Start();
		device.Settings["FENVATIX_POSITION"] = "52.52,13.40";

		// The first serial is refused and "back" closes its popup. The second is accepted, and the
		// region, language and notifications pages follow again before the profile.
		var output = device.Run(DemoLink, "tap Or search", "tap Berlin-Spandau", "tap Save", "type Mandatory Fahrschule Nord", "tap Done",
			"tap Use only online mode", "tap English", "tap Next", "tap Later", "tap more", "tap Register",
			"type 2 FVTX-0000-0000-0000-9", "tap Next", "back", "type 2 FVTX-8L4N-R1S3-C35B-7", "tap Next",
			"tap Use only online mode", "tap English", "tap Next", "tap Later", "tap more");

		Assert.Contains("Tap \"Please enter a valid serial number.\"", output);
		var profile = Device.LastScreen(output);
		Assert.StartsWith("\n> tap more\n== ProfilePage", profile);
		Assert.DoesNotContain("Register", profile);
		lock (device.Server.State)
		{
			// There are two sessions for U2: the one the link opened and the one from signing in
			// again with the token.
			Assert.Equal(0, device.Server.State.UserById("U2").Demo);
			Assert.Equal(2, device.Server.State.Sessions.Values.Count(id => id == "U2"));
		}
	}

	[Fact]
	public async Task AnUnknownZipAndAFailedLoginShowAnErrorAndStay()
	{
		await using var device = await Device.Start();
		device.Server.State.Site = "OTHER";   // praxislogin now fails; the demo calls do not check the site

		// screens[4] is the screen after the first "tap Submit" (the unknown zip), and screens[9]
		// is the one after "tap Save".
		var output = device.Run(DemoLink, "tap 5", "type 9 99999", "tap Submit", "back",
			"type 9 10115", "tap Submit", "tap Berlin-Mitte", "tap Save");

		var screens = output.Split("\n> ");
		Assert.Contains("== popup NotificationPopup ==", screens[4]);
		Assert.DoesNotContain("RegionDetailPage", screens[4]);
		Assert.StartsWith("tap Save\n== RegionDetailPage", screens[9]);
		Assert.Contains("== popup NotificationPopup ==", screens[9]);
		Assert.Equal("501", device.Server.State.UserById("U2").City);
		Assert.Empty(device.Server.State.Sessions);
	}

	[Fact]
	public async Task AZipGoesBeforeCoordinates()
	{
		await using var device = await Device.Start();
		PaystubTests.UseService(device);
		var request = new GetDemoAccountAvailableRegionsRequest { Token = "DEMOTOKEN4711", Latitude = 52.52, Longitude = 13.40 };

		var byPosition = await new RequestManager().GetDemoAccountAvailableRegions(request);
		// The same request object is sent again with its coordinates still set, so only the zip
		// accounts for the different first region.
		request.ZipCode = "22765";
		var byZip = await new RequestManager().GetDemoAccountAvailableRegions(request);

		Assert.Equal("Berlin-Mitte", byPosition.Regions[0].Name);
		Assert.Equal("Hamburg-Altona", byZip.Regions[0].Name);
	}
}

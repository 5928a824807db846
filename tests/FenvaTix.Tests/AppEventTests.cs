/*
 * Tests start a Device, feed its Run method command strings and check the screen text it returns,
 * along with files on disk and the server's state. SeedOldApp prepares the old app's leftovers
 * before a run: a preferences file holding a session id, video files, and a matching session on
 * the server. Run's output is split on "\n> ", so element 0 holds the start screen and each later
 * element holds one command followed by the screen it led to.
 */
namespace FenvaTix.Tests;

/// <summary>Push clicks, app links and the import from the old (Titanium) app, as the host raises them.</summary>
public class AppEventTests
{
	/// <summary>
	/// Makes the data folder a subfolder of the device's own, with the old app's preferences
	/// holding a session the service knows, and its videos beside the data folder.
	/// </summary>
	static string SeedOldApp(Device device, string sessionId, params string[] videos)
	{
		// The data folder is set through the FENVATIX_DATA setting, and the old videos go in a
		// sibling app_appdata folder, so a test can see both where files start and where they end
		// up.
		var data = device.Settings["FENVATIX_DATA"] = Path.Combine(device.DataDir, "data");
		Directory.CreateDirectory(Path.Combine(data, "shared_prefs"));
		File.WriteAllText(Path.Combine(data, "shared_prefs", "titanium.json"), "{\"session_id\":\"" + sessionId + "\"}");
		var old = Directory.CreateDirectory(Path.Combine(device.DataDir, "app_appdata")).FullName;
		// Each video's content is just its name, which is enough for the existence checks.
		foreach (var video in videos)
			File.WriteAllText(Path.Combine(old, video), video);
		// The server state is shared with the running server, so the new session, mapped to "U1",
		// is added under its lock.
		lock (device.Server.State)
			device.Server.State.Sessions[sessionId] = "U1";
		return data;
	}

	[Fact]
	public async Task AStartWithoutSessionImportsTheOldAppsSessionAndVideosOnce()
	{
		await using var device = await Device.Start();
		var data = SeedOldApp(device, "oldsession1", "a.mp4", "b.mp4");
		var prefs = Path.Combine(data, "shared_prefs", "titanium.json");

		// With no commands, Run returns only the screen shown after start-up.
		var first = device.Run();

		Assert.StartsWith("== RegionPage ==", first);
		Assert.Contains("Use only online mode", first);
		Assert.True(File.Exists(Path.Combine(data, "a.mp4")) && File.Exists(Path.Combine(data, "b.mp4")));
		// The preferences file is gone after the first run, so the import consumed it.
		Assert.False(File.Exists(prefs));

		// The second seeding recreates the preferences file with a new video, and it stays
		// untouched: the file remains and c.mp4 is not copied, so the import runs only once.
		SeedOldApp(device, "oldsession2", "c.mp4");
		device.Run();

		Assert.True(File.Exists(prefs));
		Assert.False(File.Exists(Path.Combine(data, "c.mp4")));
	}

	[Fact]
	public async Task WithASessionAListPushAndALinkOpenTheDashboardsListTab()
	{
		await using var device = await Device.Start();
		SeedOldApp(device, "oldsession1");

		var screens = device.Run("push other", "push list", "back", "link https://www.fenvatix.example/token/android/ABC").Split("\n> ");

		// A push of any kind other than list leaves the app on its normal start screen.
		Assert.StartsWith("push other\n== RegionPage ==", screens[1]);
		Assert.StartsWith("push list\n== DashboardPage", screens[2]);
		Assert.Contains("Tap \"Learning\" (selected)", screens[2]);
		Assert.StartsWith("back\n== StartPage ==", screens[3]);
		Assert.StartsWith("link https://www.fenvatix.example/token/android/ABC\n== DashboardPage", screens[4]);
		Assert.Contains("Tap \"Learning\" (selected)", screens[4]);
	}

	[Fact]
	public async Task WithoutASessionAPushAndALinkWithoutPathDoNothing()
	{
		await using var device = await Device.Start();

		var screens = device.Run("push list", "link https://www.fenvatix.example/").Split("\n> ");

		Assert.StartsWith("push list\n== LoginPage ==", screens[1]);
		Assert.StartsWith("link https://www.fenvatix.example/\n== LoginPage ==", screens[2]);
	}
}

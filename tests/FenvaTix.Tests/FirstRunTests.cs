/*
 * Tests the pages a new login passes before the Start page: region choice with media download or
 * online-only use, then language, then push consent. Each test logs in the seeded student through
 * AfterLogin, runs the host once and cuts single screens out of the output with After. It then
 * checks what the host stored in LocalData.json and which regions the server keeps for U1. Some
 * tests change the server state, or swap in a second server, before the host starts.
 */
using System.Text.Json;
using FenvaTix.Server;

namespace FenvaTix.Tests;

/// <summary>After a new login: regions (download or online), language, push consent, start page.</summary>
public class FirstRunTests
{
	static string[] AfterLogin(params string[] commands) =>
		new[] { "type 5 student@fenvatix.example", "type 6 student123", "tap Login" }.Concat(commands).ToArray();

	/// <summary>The screen printed after the first run of this command.</summary>
	static string After(string output, string command)
	{
		// Only the first occurrence is used. The match "> " + command + "\n" is skipped whole, 2 +
		// length + 1 characters, so for "tap Done" start moves 11 past the index and the result
		// begins with the page header.
		var start = output.IndexOf("> " + command + "\n") + command.Length + 3;
		var end = output.IndexOf("\n> ", start);
		return end < 0 ? output[start..] : output[start..end];
	}

	static JsonElement Stored(Device device, string name) =>
		JsonDocument.Parse(File.ReadAllText(Path.Combine(device.DataDir, "LocalData.json"))).RootElement.GetProperty(name);

	/// <summary>
	/// The list is sorted so the assertions do not depend on the server's order, and it is read
	/// under the state's lock while the server is still running.
	/// </summary>
	static string[] Regions(RunningServer server)
	{
		lock (server.State)
			return server.State.UserById("U1").Regions.Order().ToArray();
	}

	[Fact]
	public async Task DownloadFetchesTheSelectedMediaThenTheChainEndsOnTheStartPage()
	{
		await using var device = await Device.Start();
		// A video without a thumbnail is downloaded as the others are.
		device.Server.State.Cards.Single(c => c.Id == "10").Groups[0].Items[1].Video.Thumb = null;

		// The finished download page is read from the output of "screen", not from the output of
		// "tap Total size".
		var output = device.Run(AfterLogin("tap Total size", "wait 1", "screen", "tap Done", "tap English", "tap Next", "tap Later"));

		var regions = After(output, "tap Login");
		// Hamburg's switch is element [8] and starts off; the later tests tap 8 to add Hamburg.
		Assert.Contains("Label \"Hamburg\"\n[7] Label \"1 MB\"\n[8] Switch (off)", regions);
		Assert.Contains("Button \"Total size: 1 MB\"", regions);
		var done = After(output, "screen");
		Assert.Contains("Label \"Berlin\"\n[4] Label \"Download complete\"", done);
		Assert.Contains("Label \"Technik PKW\"\n[7] Label \"Download complete\"", done);
		Assert.Contains("Label \"Session upload completed\"", done);
		Assert.DoesNotContain("Hamburg", done);
		// Only regions switched on are fetched: Hamburg's video is absent, and the video whose
		// thumbnail was removed above is present without a .jpg.
		Assert.Equal(81920, new FileInfo(Path.Combine(device.DataDir, "berlin-kreisverkehr.mp4")).Length);
		Assert.True(File.Exists(Path.Combine(device.DataDir, "berlin-linksabbiegen.mp4")));
		Assert.False(File.Exists(Path.Combine(device.DataDir, "berlin-linksabbiegen.jpg")));
		Assert.True(File.Exists(Path.Combine(device.DataDir, "task-berg-detail.mp4")));
		Assert.False(File.Exists(Path.Combine(device.DataDir, "hamburg-elbtunnel.mp4")));
		Assert.Equal(new[] { "10", "30" }, Regions(device.Server));
		Assert.StartsWith("== LanguagePage ==", After(output, "tap Done"));
		Assert.StartsWith("== NotificationsPage ==", After(output, "tap Next"));
		Assert.StartsWith("== StartPage ==", After(output, "tap Later"));
		Assert.True(Stored(device, "VideosDownloaded").GetBoolean());
		Assert.False(Stored(device, "PushNotificationsEnabled").GetBoolean());

		// Restarting with no commands opens the Start page, so the chain is not asked again.
		Assert.StartsWith("== StartPage ==", device.Run());
	}

	[Fact]
	public async Task UseOnlineNeedsARegionAndSavesItWithoutDownloads()
	{
		await using var device = await Device.Start();

		// "tap 5" and "tap 11" switch off the regions that start on, which disables both buttons;
		// "tap 8" switches Hamburg on, so only "11" is saved.
		var output = device.Run(AfterLogin("tap 5", "tap 11", "tap 8", "tap Use only"));

		var none = After(output, "tap 11");
		Assert.Contains("Button \"Total size: 1 MB\" (disabled)", none);
		Assert.Contains("Button \"Use only online mode\" (disabled)", none);
		Assert.DoesNotContain("(disabled)", After(output, "tap 8"));
		Assert.StartsWith("== LanguagePage ==", After(output, "tap Use only"));
		Assert.Equal(new[] { "11" }, Regions(device.Server));
		Assert.Empty(Directory.GetFiles(device.DataDir, "*.mp4"));
		Assert.False(Stored(device, "VideosDownloaded").GetBoolean());
	}

	[Fact]
	public async Task DownloadAsksOnCellularDataAndStopsWithoutEnoughSpace()
	{
		await using var device = await Device.Start();
		lock (device.Server.State)
			device.Server.State.Cards.Single(c => c.Id == "11").Groups[0].Items[0].Video.Size = 1L << 50;
		// On cellular data the first "tap Total size" asks before downloading, and "tap Cancel"
		// returns to the region page.
		device.Settings["FENVATIX_NETWORK"] = "cellular";

		var output = device.Run(AfterLogin("tap Total size", "tap Cancel", "tap 8", "tap Total size"));

		Assert.Contains("== popup MessageBox ==", After(output, "tap Total size"));
		Assert.StartsWith("== RegionPage ==", After(output, "tap Cancel"));
		Assert.DoesNotContain("popup", After(output, "tap Cancel"));
		Assert.Contains("Not enough storage", Device.LastScreen(output));
		Assert.Equal(new[] { "10", "30" }, Regions(device.Server));
		Assert.Empty(Directory.GetFiles(device.DataDir, "*.mp4"));
	}

	[Fact]
	public async Task ASaveTheServiceRefusesShowsTheErrorAndClosesTheLoader()
	{
		await using var device = await Device.Start();
		// The server is declared before the call so the log callback can use the server it is
		// passed to.
		RunningServer server = null;
		var listed = false;
		// The service ends the session once the region list has been answered.
		server = await StandInServer.StartAsync(log: new OnLine(line =>
		{
			// Only the first praxissetlocation line clears the sessions; the flag keeps later log
			// lines from doing it again.
			if (line.Contains("praxissetlocation") && !listed)
				lock (server.State) { listed = true; server.State.Sessions.Clear(); }
		}));
		await using var _ = server;
		// Run applies Settings after its own service URL, so the host talks to this server and not
		// to the device's.
		device.Settings["FENVATIX_SERVICE_URL"] = server.ApiAddress;

		var output = device.Run(AfterLogin("tap Total size", "back", "tap Use only", "back"));

		Assert.Contains("popup NotificationPopup ==\n[20] Tap \"Error\"", After(output, "tap Total size"));
		Assert.Contains("popup NotificationPopup ==\n[20] Tap \"Error\"", After(output, "tap Use only"));
		foreach (var screen in new[] { After(output, "back"), Device.LastScreen(output) })
		{
			Assert.Contains("== RegionPage ==", screen);
			Assert.DoesNotContain("popup", screen);
		}
		// The region choice is still required because no save went through.
		Assert.True(Stored(device, "RequireRegionSelection").GetBoolean());
	}

	[Fact]
	public async Task LanguageSetsTheCultureAndTellsWhenItIsNotReady()
	{
		await using var device = await Device.Start();

		var output = device.Run(AfterLogin("tap Use only", "tap Hrvatski", "back", "tap العربية", "tap Next"));

		Assert.Contains("not completed yet", After(output, "tap Hrvatski"));
		var arabic = After(output, "tap العربية");
		Assert.StartsWith("== LanguagePage (right-to-left) ==", arabic);
		Assert.Contains("العربية\" (selected)", arabic);
		Assert.DoesNotContain("popup", arabic);
		lock (device.Server.State)
			Assert.Equal("ar", device.Server.State.UserById("U1").Language);
		Assert.StartsWith("== NotificationsPage (right-to-left) ==", After(output, "tap Next"));
		Assert.Equal(JsonValueKind.Null, Stored(device, "RequireLanguageSelection").ValueKind);
	}

	[Fact]
	public async Task NotificationConsentStoresTheAnswerAndTheProfileSwitchFollowsIt()
	{
		await using var device = await Device.Start();

		// "deny" and "allow" answer the system prompt. The second "tap Switch" turns the switch
		// off again.
		var output = device.Run(AfterLogin("tap Use only", "tap Next", "tap Let", "deny", "tap more", "tap Switch", "allow", "tap Switch"));

		Assert.Contains("[system] Allow notifications?", After(output, "tap Let"));
		Assert.StartsWith("== StartPage ==", After(output, "deny"));
		Assert.Contains("Switch (off)", After(output, "tap more"));
		Assert.Contains("Switch (on)", After(output, "allow"));
		Assert.Contains("Switch (off)", Device.LastScreen(output));
		Assert.False(Stored(device, "PushNotificationsEnabled").GetBoolean());
	}

	/// <summary>
	/// Forwards each WriteLine(string) to the action so a test can watch the server's log lines.
	/// StartPageTests uses it as well.
	/// </summary>
	internal sealed class OnLine(Action<string> action) : StringWriter
	{
		public override void WriteLine(string value) => action(value);
	}
}

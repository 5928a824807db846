/*
 * Tests the learning lists from the Start page on: region tabs, groups, the map, the player and
 * the homework list. It also checks what stays marked when a video is left early, played to its
 * end, or played while the server is down. RunLoggedIn, imported from StartPageTests, logs in and
 * returns s[0] as the Start page and s[i] as the screen after commands[i - 1].
 */
using System.Text.Json.Nodes;
using static FenvaTix.Tests.StartPageTests;

namespace FenvaTix.Tests;

public class ListTests
{
	[Fact]
	public async Task BrowseListsGroupsAndTheMapAndLeaveAVideoEarly()
	{
		await using var device = await Device.Start();
		// Adds Hamburg ("11") to the logged-in user so a second region tab appears.
		device.Server.State.Users[0].Regions.Add("11");

		var s = RunLoggedIn(device, "tap Learning", "tap Map", "tap Pin", "tap Play", "back", "tap Hamburg", "tap Hafen");

		// Berlin has one group: its items inline.
		Assert.Contains("Tap \"Berlin – Prüfungsstrecken\" (selected)\nTap \"Hamburg – Prüfungsstrecken\"", s[1]);
		Assert.Contains("Row \"[berlin-kreisverkehr.jpg] | Kreisverkehr Ernst-Reuter-Platz | [homework_open]\"", s[1]);
		Assert.Contains("Row \"[berlin-linksabbiegen.jpg] | Linksabbiegen Unter den Linden | [homework_done]\"", s[1]);
		Assert.Contains("Row \"[berlin-a100.jpg] | Auffahrt A100\"", s[1]);
		Assert.Contains("Map (2 pins)", s[2]);
		Assert.Contains("Label \"Kreisverkehr Ernst-Reuter-Platz\"\nImage \"homework_open\"\nButton \"Play\"", s[3]);
		Assert.Contains("== PlayerPage ==\nVideo \"/media/berlin-kreisverkehr.mp4\" (playing)", s[4]);
		// Left early: nothing is marked.
		Assert.Contains("Image \"homework_open\"", s[5]);
		// I101 is the item played here; leaving before the end records nothing on the server.
		Assert.DoesNotContain("I101", device.Server.State.Users[0].Seen);
		// Hamburg has two groups: a grid with the first item's thumbnail; a group opens its items.
		Assert.Contains("Row \"[hamburg-jungfernstieg.jpg] | Innenstadt\"\nRow \"[hamburg-koehlbrand.jpg] | Hafen\"", s[6]);
		Assert.Contains("== ItemsPage \"Hafen\" ==\nRow \"[hamburg-koehlbrand.jpg] | Köhlbrandbrücke\"", s[7]);
	}

	[Fact]
	public async Task HomeworkListPlaysAnOpenItemToTheEndThenShowsTheEmptyText()
	{
		await using var device = await Device.Start();

		var s = RunLoggedIn(device, "tap Dashboard", "tap Learning", "tap Hometask", "tap Kreisverkehr", "play", "back", "tap Hometask");

		Assert.Contains("Tap \"Hometask (1)\"\nLabel \"Question blocks\"\nLabel \"Prüfungsstrecke Nord\"\nLabel \"1 questions are not mastered yet.\"", s[2]);
		Assert.Contains("== ListPage \"Hometask\" ==", s[3]);
		Assert.Contains("Kreisverkehr Ernst-Reuter-Platz | [homework_open]", s[3]);
		Assert.DoesNotContain("Linksabbiegen", s[3]);
		Assert.DoesNotContain("A100", s[3]);
		// After "play" runs to the end, the host is back on the list with the row done, and the
		// server lists the item as seen.
		Assert.Contains("Kreisverkehr Ernst-Reuter-Platz | [homework_done]", s[5]);
		Assert.Contains("I101", device.Server.State.Users[0].Seen);
		Assert.Contains("Tap \"Hometask (0)\"", s[6]);
		Assert.Contains("Label \"You currently have no homework assigned for this driving test region.\"", s[7]);
	}

	[Theory]
	[InlineData(2, "== ListPage")]
	[InlineData(1, "== RegisterPage")]
	public async Task ANonPlayableItemOpensTheAddOnPageForADemoUserOnly(int demo, string page)
	{
		await using var device = await Device.Start();
		// Demo 1 opens the RegisterPage for the item, while Demo 2 stays on the ListPage.
		device.Server.State.Users[0].Demo = demo;

		var s = RunLoggedIn(device, "tap Learning", "tap Auffahrt A100");

		Assert.StartsWith("tap Auffahrt A100\n" + page, s[2]);
	}

	[Fact]
	public async Task WithTheServiceStoppedTheCacheStaysUsableAndASeenVideoStaysDoneLocally()
	{
		await using var device = await Device.Start();
		RunLoggedIn(device);
		// Stopping the server after logging in makes the next run depend on the host's cached
		// data.
		await device.Server.DisposeAsync();

		var s = Screens(device.Run("refresh", "tap Learning", "tap Kreisverkehr", "play", "back", "tap Dashboard", "tap Learning"));

		Assert.StartsWith("refresh\n== StartPage ==", s[1]);
		Assert.Contains("Tap \"[q1001.jpg] | Test | Exams\"", s[1]);
		Assert.Contains("Kreisverkehr Ernst-Reuter-Platz | [homework_done]", s[4]);
		Assert.Contains("Tap \"Hometask (0)\"", s[7]);
		var lists = JsonNode.Parse(File.ReadAllText(Path.Combine(device.DataDir, "Lists.json")));
		// 2 is the homework value the cache keeps for the item shown as done.
		Assert.Equal(2, (int)lists["cards"][0]["groups"][0]["items"][0]["homework"]);
	}
}

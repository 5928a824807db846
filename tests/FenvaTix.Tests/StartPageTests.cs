using System.Text.RegularExpressions;
using FenvaTix.Server;

namespace FenvaTix.Tests;

public class StartPageTests
{
	/// <summary>The seeded student from the Login page to the Start page (online only, English, no notifications).</summary>
	public static readonly string[] Login = LoginTests.LogInToStart("student@fenvatix.example", "student123");

	/// <summary>Each command with the screen after it, elements unnumbered: [0] is the screen at start.</summary>
	public static string[] Screens(string output) => Regex.Replace(output, @"(?m)^\[\d+\] ", "").Split("\n> ");

	/// <summary>Runs Login and then the commands: [0] is the Start page, [i] the screen after commands[i - 1].</summary>
	public static string[] RunLoggedIn(Device device, params string[] commands) =>
		Screens(device.Run([.. Login, .. commands]))[Login.Length..];

	/// <summary>A test result not sent yet, finished the given minutes ago, as the app keeps it.</summary>
	static void Pending(Device device, params (string Test, int Wrong, int MinutesAgo)[] results) =>
		File.WriteAllText(Path.Combine(device.DataDir, "PendingTestResults.json"), "[" + string.Join(",", results.Select(r =>
			$"{{\"TestId\":\"{r.Test}\",\"CorrectAnswersCount\":1,\"WrongAnswersCount\":{r.Wrong},\"Timestamp\":{DateTimeOffset.UtcNow.AddMinutes(-r.MinutesAgo).ToUnixTimeSeconds()}}}")) + "]");

	/// <summary>The dashboard's status line under a test's name.</summary>
	static string Status(string screen, string test) => Regex.Match(screen, $"Label \"{test}\"\nLabel \"([^\"]*)\"").Groups[1].Value;

	[Fact]
	public async Task StartPageSendsOldPendingResultsAndItsTilesOpenTheirPages()
	{
		await using var device = await Device.Start();
		Pending(device, ("E1002", 0, 10));

		var s = RunLoggedIn(device, "tap Test", "back", "tap Learning", "back", "tap Basic tasks", "back", "tap Dashboard", "back", "tap more");

		Assert.Contains("Image \"school-s1-logo.jpg\"", s[0]);
		Assert.Contains("Tap \"[q1001.jpg] | Test | Exams\"", s[0]);
		Assert.StartsWith("tap Test\n== TestPage \"Test\" ==", s[1]);
		Assert.StartsWith("tap Learning\n== ListPage \"Learning\" ==", s[3]);
		Assert.StartsWith("tap Basic tasks\n== BasicTasksPage", s[5]);
		Assert.StartsWith("tap Dashboard\n== DashboardPage", s[7]);
		Assert.StartsWith("tap more\n== ProfilePage", s[9]);
		Assert.Equal("1 out of %{total} passed", Status(s[7], "Berlin: Gefahrenlehre"));
		Assert.Contains(device.Server.State.SavedResults, r => r.UserId == "U1" && r.ExamId == "E1002" && r.NumWrong == 0);
		Assert.Equal("[]", File.ReadAllText(Path.Combine(device.DataDir, "PendingTestResults.json")));
	}

	[Fact]
	public async Task DashboardCountsStatisticsAndPendingResultsAndFallsBackToTheTestTab()
	{
		await using var device = await Device.Start();
		var state = device.Server.State;
		state.Users[0].Regions.Add("11");
		foreach (var item in state.AllItems)
			item.Homework = item.Rating = 0;
		Pending(device, ("E1001", 1, 0), ("E1101", 0, 0), ("E3001", 1, 0));

		// With no homework and no ratings there is no list tab: the requested one falls back to Test.
		var s = RunLoggedIn(device, "push list", "tap Basic tasks", "tap Awards");

		Assert.Contains("Tap \"Test\" (selected)", s[1]);
		Assert.DoesNotContain("Learning", s[1]);
		Assert.Equal("1 out of %{total} passed", Status(s[1], "Berlin: Vorfahrt"));
		Assert.Equal("1 out of %{total} passed", Status(s[1], "Hamburg: Vorfahrt"));
		Assert.Equal("Failed", Status(s[1], "Technik PKW: Bremsen"));
		Assert.Equal("unseen", Status(s[1], "Berlin: Gefahrenlehre"));
		Assert.Empty(state.SavedResults);
		Assert.Matches("Label \"Rückwärts einparken\"\nLabel \"1\"\nLabel \"2\"", s[2]);
		Assert.Contains("Image \"award_firsttest_achieved\"", s[3]);
		Assert.Contains("Image \"award_tests\"", s[3]);
	}

	[Fact]
	public async Task APullToRefreshLoadsTheStartupDataOnce()
	{
		await using var device = await Device.Start();
		var loads = 0;
		await using var server = await StandInServer.StartAsync(log: new FirstRunTests.OnLine(line =>
		{
			if (line.Contains("praxisstats"))
				Interlocked.Increment(ref loads);
		}));
		device.Settings["FENVATIX_SERVICE_URL"] = server.ApiAddress;
		RunLoggedIn(device);
		loads = 0;

		var s = Screens(device.Run("refresh"));

		Assert.StartsWith("refresh\n== StartPage ==", s[1]);
		// One load when the Start page appears, one for the refresh.
		Assert.Equal(2, loads);
	}

	[Fact]
	public async Task ProfileShowsTheStudentAndTheLegalTexts()
	{
		await using var device = await Device.Start();

		var s = RunLoggedIn(device, "tap more", "tap Legal", "back", "tap Terms", "back", "tap Privacy");

		Assert.Contains("Label \"Lena Schmidt\"\nLabel \"student@fenvatix.example\"", s[1]);
		Assert.Contains("== TextPage \"Legal\" ==\nLabel \"Legal notice: placeholder", s[2]);
		Assert.Contains("== TextPage \"Terms and Conditions\" ==\nLabel \"Terms of use: placeholder", s[4]);
		Assert.Contains("== TextPage \"Privacy Policy\" ==\nLabel \"Privacy policy: placeholder", s[6]);
	}

	[Fact]
	public async Task RateOpensTheStorePage()
	{
		await using var device = await Device.Start();

		var s = RunLoggedIn(device, "tap more", "tap Leave Rating", "tap Review");

		Assert.StartsWith("tap Review\n[launcher] https://play.google.com/store/apps/details?id=com.fenvatix.student\n", s[3]);
	}
}

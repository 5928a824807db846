/*
 * Tests logging in, password reset, and the two ways back to the LoginPage: logging out from the
 * profile and a session the server has ended. Runs on one Device share its data folder, so a later
 * Run starts where the earlier one left the host.
 */
namespace FenvaTix.Tests;

public class LoginTests
{
	/// <summary>Logs in and passes the region, language and notifications pages to the Start page.</summary>
	public static string[] LogInToStart(string email, string password, params string[] regionSwitches) =>
		new[] { "type 5 " + email, "type 6 " + password, "tap Login" }
			.Concat(regionSwitches.Select(n => "tap " + n))
			.Concat(new[] { "tap Use only online mode", "tap English", "tap Next", "tap Later" }).ToArray();

	[Fact]
	public async Task LogInOpensTheRegionPageAfterARefusalAndTheSessionSurvivesARestart()
	{
		await using var device = await Device.Start();

		var output = device.Run("type 6 student123", "type 5 student@fenvatix.example", "type 6 wrong", "tap Login");
		// [1] is the screen after the first command: with only a password typed, Login is
		// disabled.
		Assert.Contains("Button \"Login\" (disabled)", output.Split("\n> ")[1]);
		var refused = Device.LastScreen(output);
		Assert.StartsWith("\n> tap Login\n== LoginPage ==", refused);
		Assert.Contains("Tap \"Incorrect email address or password. Please try again.\"", refused);

		output = device.Run("type 5 student@fenvatix.example", "type 6 student123", "tap Login");
		Assert.Contains("== RegionPage ==", Device.LastScreen(output));
		// A new process starts on the RegionPage, so the session and the unfinished page chain are
		// kept in the data folder.
		Assert.StartsWith("== RegionPage ==", device.Run("quit"));
	}

	[Fact]
	public async Task ResetPasswordShowsTheErrorForAnUnknownAddressAndTheSentTextForAKnownOne()
	{
		await using var device = await Device.Start();

		var output = device.Run("type 5 nobody@fenvatix.example", "tap Did you forget", "tap Reset", "back", "type 2 student@fenvatix.example", "tap Reset");

		Assert.Contains("Entry \"Email Address\" = \"nobody@fenvatix.example\"", output);
		Assert.Contains("Tap \"An unknown error occured. Please contact support.\"", output);
		Assert.Contains("Label \"Check your email\"", Device.LastScreen(output));
		lock (device.Server.State)
			Assert.Equal(new[] { "student@fenvatix.example" }, device.Server.State.PasswordResets);
	}

	[Fact]
	public async Task LogOutFromTheProfileEndsTheSessionAndLeavesTheLoginPage()
	{
		await using var device = await Device.Start();

		var output = device.Run(LogInToStart("student@fenvatix.example", "student123").Concat(new[] { "tap more", "tap Logout", "tap All your progress" }).ToArray());

		Assert.Contains("Label \"Are you sure you want to logout?\"", output);
		Assert.StartsWith("\n> tap All your progress\n== LoginPage ==", Device.LastScreen(output));
		lock (device.Server.State)
			Assert.Empty(device.Server.State.Sessions);
		// Logging out deletes every file the host kept in the data folder.
		Assert.Empty(Directory.GetFiles(device.DataDir));
		Assert.StartsWith("== LoginPage ==", device.Run("quit"));
	}

	[Fact]
	public async Task AnEndedSessionLogsOutToTheLoginPageWhenTheStartPageLoads()
	{
		await using var device = await Device.Start();

		Assert.Contains("== StartPage ==", Device.LastScreen(device.Run(LogInToStart("student@fenvatix.example", "student123"))));
		lock (device.Server.State)
			device.Server.State.Sessions.Clear();

		// The first restart loads the Start page, finds the session ended and logs out. The second
		// starts straight on the LoginPage.
		Assert.Contains("== LoginPage ==", device.Run("quit"));
		Assert.StartsWith("== LoginPage ==", device.Run("quit"));
	}
}

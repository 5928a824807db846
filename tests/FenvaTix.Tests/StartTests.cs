/*
 * Checks that a newly started device opens on the login page, keeps a typed email with Login
 * disabled, and closes on back.
 */
namespace FenvaTix.Tests;

public class StartTests
{
	[Fact]
	public async Task NewDataFolderStartsOnTheLoginPage()
	{
		await using var device = await Device.Start();

		var output = device.Run("type 5 student@fenvatix.example", "back");

		Assert.StartsWith("== LoginPage ==", output);
		Assert.Contains("Entry \"Email\" = \"student@fenvatix.example\"", output);
		Assert.Contains("Button \"Login\" (disabled)", output);
		Assert.EndsWith("[app closed]\n", output);
	}
}

using System.Diagnostics;
using FenvaTix.Server;

namespace FenvaTix.Tests;

/// <summary>
/// A phone for one test: the service stand-in started on a free loopback port, a new data folder,
/// and the start program (stubs/Host) run as its own process with a script of commands.
/// </summary>
public sealed class Device : IAsyncDisposable
{
	public RunningServer Server { get; private set; }

	public string DataDir { get; } = Directory.CreateTempSubdirectory("fenvatix-").FullName;

	public Dictionary<string, string> Settings { get; } = new();

	public static async Task<Device> Start() => new Device { Server = await StandInServer.StartAsync() };

	/// <summary>
	/// Runs the host on the commands and returns everything it printed: each screen ends with a
	/// prompt line "> " followed by the next command.
	/// </summary>
	public string Run(params string[] commands)
	{
		var start = new ProcessStartInfo("dotnet", HostDll)
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		start.Environment["FENVATIX_DATA"] = DataDir;
		start.Environment["FENVATIX_SERVICE_URL"] = Server.ApiAddress;
		foreach (var setting in Settings)
			start.Environment[setting.Key] = setting.Value;

		using var process = Process.Start(start);
		var error = process.StandardError.ReadToEndAsync();
		var output = process.StandardOutput.ReadToEndAsync();
		process.StandardInput.Write(string.Join("\n", commands) + "\n");
		process.StandardInput.Close();
		if (!process.WaitForExit(TimeSpan.FromMinutes(3)))
		{
			process.Kill(true);
			throw new TimeoutException("the host did not finish: " + output.Result);
		}
		return output.Result + error.Result;
	}

	/// <summary>The last screen printed before the prompt of the last command.</summary>
	public static string LastScreen(string output)
	{
		var end = output.LastIndexOf("\n> ");
		var start = output.LastIndexOf("\n> ", Math.Max(end - 1, 0));
		return start < 0 ? output[..Math.Max(end, 0)] : output[start..end];
	}

	private static string HostDll
	{
		get
		{
			var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
			var dir = output;
			while (!File.Exists(Path.Combine(dir.FullName, "FenvaTix.sln")))
				dir = dir.Parent;
			var configuration = output.Parent.Name;
			return Path.Combine(dir.FullName, "stubs", "Host", "bin", configuration, "net10.0", "FenvaTix.Host.dll");
		}
	}

	public async ValueTask DisposeAsync()
	{
		await Server.DisposeAsync();
		Directory.Delete(DataDir, true);
	}
}

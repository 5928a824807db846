// Stands in for the driving-school service: runs the stand-in alone, e.g.
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--seed other-seed.json]
// It always binds 127.0.0.1 (port 0 = a free one) and stops on Ctrl+C or SIGTERM.
using System.Runtime.InteropServices;
using FenvaTix.Server;

string Option(string name)
{
    for (var i = 0; i < args.Length; i++)
    {
        if (args[i] == name && i + 1 < args.Length) return args[i + 1];
        if (args[i].StartsWith(name + "=")) return args[i][(name.Length + 1)..];
    }
    return null;
}

var url = (Option("--urls") ?? Environment.GetEnvironmentVariable("ASPNETCORE_URLS") ?? "http://127.0.0.1:5080").Split(';')[0];
await using var server = await StandInServer.StartAsync(url, Option("--seed"), Console.Out);
Console.WriteLine($"FenvaTix stand-in service listening on {server.BaseAddress} (app base address {server.ApiAddress}); Ctrl+C stops it.");

var stop = new TaskCompletionSource();
void Stop(PosixSignalContext ctx) { ctx.Cancel = true; stop.TrySetResult(); }
using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
await stop.Task;

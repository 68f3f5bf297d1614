/*
 * Stands in for qualelia's account and share-link service (api.qualelia.example) on this machine:
 * starts ShareServer on 127.0.0.1 and runs until stopped. The port comes from --port N or
 * QUALELIA_SHARE_PORT (8787 when neither is given); the folder the "emailed" sign-in codes are
 * written to from --mail DIR or QUALELIA_SHARE_MAIL (a temporary folder otherwise). Point the app
 * at it with QUALELIA_SHARE_URL=http://127.0.0.1:N.
 */
using Qualelia.Stubs.ShareServer;

string? Option(string name) =>
    Array.IndexOf(args, name) is var at and >= 0 && at + 1 < args.Length ? args[at + 1] : null;

var port = int.Parse(Option("--port") ?? Environment.GetEnvironmentVariable("QUALELIA_SHARE_PORT") ?? "8787",
    System.Globalization.CultureInfo.InvariantCulture);
var mail = Option("--mail") ?? Environment.GetEnvironmentVariable("QUALELIA_SHARE_MAIL")
    ?? Directory.CreateTempSubdirectory("qualelia-mail-").FullName;

using var server = ShareServer.Start(port, mail, Console.Out);
Console.WriteLine($"share server (stand-in) listening on {server.Address}; sign-in mail goes to {mail}");
Console.WriteLine($"use: QUALELIA_SHARE_URL={server.Address.GetLeftPart(UriPartial.Authority)}");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;

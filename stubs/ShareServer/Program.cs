/*
 * Stands in for qualelia's account and share-link service (api.qualelia.example) on this machine:
 * starts ShareServer on 127.0.0.1 and runs until stopped. The port comes from --port N or
 * QUALELIA_SHARE_PORT (8787 when neither is given); the folder the "emailed" sign-in codes are
 * written to from --mail DIR or QUALELIA_SHARE_MAIL (a temporary folder otherwise). Point the app
 * at it with QUALELIA_SHARE_URL=http://127.0.0.1:N.
 * It also stands in for the update feed and the crash-report endpoint: --feed DIR (or
 * QUALELIA_UPDATE_FEED) serves that folder's files under /updates/ (QUALELIA_UPDATE_URL=
 * http://127.0.0.1:N/updates/), and crash reports POSTed to /v1/crash are kept in --crashes DIR
 * (or QUALELIA_CRASH_REPORTS; a temporary folder otherwise; QUALELIA_CRASH_URL=http://127.0.0.1:N).
 */
using Qualelia.Stubs.ShareServer;

string? Option(string name) =>
    Array.IndexOf(args, name) is var at and >= 0 && at + 1 < args.Length ? args[at + 1] : null;

var port = int.Parse(Option("--port") ?? Environment.GetEnvironmentVariable("QUALELIA_SHARE_PORT") ?? "8787",
    System.Globalization.CultureInfo.InvariantCulture);
var mail = Option("--mail") ?? Environment.GetEnvironmentVariable("QUALELIA_SHARE_MAIL")
    ?? Directory.CreateTempSubdirectory("qualelia-mail-").FullName;

var feed = Option("--feed") ?? Environment.GetEnvironmentVariable("QUALELIA_UPDATE_FEED");
var crashes = Option("--crashes") ?? Environment.GetEnvironmentVariable("QUALELIA_CRASH_REPORTS")
    ?? Directory.CreateTempSubdirectory("qualelia-crashes-").FullName;

using var server = ShareServer.Start(port, mail, Console.Out, feed, crashes);
Console.WriteLine($"share server (stand-in) listening on {server.Address}; sign-in mail goes to {mail}");
Console.WriteLine($"use: QUALELIA_SHARE_URL={server.Address.GetLeftPart(UriPartial.Authority)}");
Console.WriteLine($"crash reports are kept in {crashes}; use: QUALELIA_CRASH_URL={server.Address.GetLeftPart(UriPartial.Authority)}");
if (feed is not null)
    Console.WriteLine($"update feed served from {feed}; use: QUALELIA_UPDATE_URL={server.Feed}");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;

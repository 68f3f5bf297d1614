// AI tools and the command link through the Core's own classes, under a temporary HOME: the
// survey finds the tools whose config folders are there; connecting writes qualelia's entry into a
// tool's file, repair puts a changed entry back, disconnect takes it out; and the desktop app's
// AppImage link is made in ~/.local/bin and starts this copy's cli.
using System.Diagnostics;
using System.Text.Json.Nodes;
using Qualelia.Core.Clients;
using Qualelia.Core.Linking;
using Qualelia.Core.Processes;
using Qualelia.Infrastructure;

namespace Qualelia.Tests;

public sealed class ClientsTests : IDisposable
{
    private readonly string _home = Directory.CreateTempSubdirectory("qualelia-clients-").FullName;
    private readonly SystemProcessRunner _runner = new();

    public void Dispose() => Directory.Delete(_home, true);

    /// <summary>A Linux machine whose HOME is <paramref name="home"/>; PATH is an empty folder, so no tool with a command line of its own is found.</summary>
    internal static McpClientMachine Machine(string home)
    {
        var bin = Directory.CreateDirectory(Path.Combine(home, "empty-bin")).FullName;
        return McpClientMachine.From(name => name switch { "HOME" => home, "PATH" => bin, _ => null }, McpClientPlatform.Linux);
    }

    [Fact]
    public async Task The_survey_finds_the_tools_whose_config_folders_are_in_HOME()
    {
        Directory.CreateDirectory(Path.Combine(_home, ".config", "Code", "User"));
        Directory.CreateDirectory(Path.Combine(_home, ".cursor"));

        var found = await McpToolSurvey.LookAsync(Machine(_home), _runner, CancellationToken.None);

        Assert.Equal(["vscode", "cursor"], found.Select(finding => finding.Tool.Id));
        Assert.All(found, finding => Assert.Equal(McpToolState.NotConnected, finding.Presence.State));
    }

    [Fact]
    public void Connecting_writes_the_entry_repair_restores_it_and_disconnect_removes_it()
    {
        Directory.CreateDirectory(Path.Combine(_home, ".cursor"));
        var file = Path.Combine(_home, ".cursor", "mcp.json");
        File.WriteAllText(file, "{ \"mcpServers\": { \"other\": { \"command\": \"x\" } } }");
        var machine = Machine(_home);
        var cursor = McpClientCatalog.Find("cursor")!;
        var registration = new McpServerRegistration("/opt/qualelia/qualelia", ["mcp", "--client-label", "Cursor"]);
        var detection = McpClientSetup.Detect(cursor, machine, _runner);

        void Connect()
        {
            Assert.True(McpClientSetup.TryConnect(cursor, detection, registration, null, out var plan, out var error), error);
            Assert.Equal(McpSetupStatus.Done, McpClientSetup.Apply(plan, _runner).Status);
        }

        Connect();
        var wanted = new McpEntryLaunch("/opt/qualelia/qualelia", ["mcp", "--client-label", "Cursor"]);
        Assert.Equal(wanted, McpClientConfig.Read(cursor, machine).Launch);
        Assert.True(File.Exists(McpConfigFile.BackupPath(file)));

        // Someone edits the entry; repair (connecting again) puts qualelia's back, the other server stays.
        var root = JsonNode.Parse(File.ReadAllText(file))!;
        root["mcpServers"]!["qualelia"]!["command"] = "/old/qualelia";
        File.WriteAllText(file, root.ToJsonString());
        Assert.NotEqual(wanted, McpClientConfig.Read(cursor, machine).Launch);
        Connect();
        Assert.Equal(wanted, McpClientConfig.Read(cursor, machine).Launch);

        var remove = McpClientSetup.Remove(cursor, detection, McpClientConfig.Read(cursor, machine));
        Assert.Equal(McpSetupStatus.Done, McpClientSetup.Apply(remove, _runner).Status);
        Assert.Equal(McpEntryPresence.Absent, McpClientConfig.Read(cursor, machine).Presence);
        Assert.Equal("x", JsonNode.Parse(File.ReadAllText(file))!["mcpServers"]!["other"]!["command"]!.GetValue<string>());
    }

    [Fact]
    public void The_AppImage_link_is_made_in_local_bin_and_starts_this_copys_cli()
    {
        // The "AppImage" echoes what it was started with.
        var image = Path.Combine(_home, "Qualelia.AppImage");
        File.WriteAllText(image, "#!/bin/sh\necho \"$@\"\n");
        File.SetUnixFileMode(image, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Assert.True(SemanticVersion.TryParse("1.2.0", out var version));
        var link = new LinuxCliLink(_home, new CliTarget(image, ThroughAppImage: true), version, "/usr/bin");
        Assert.Equal(CliLinkState.Absent, link.Read().State);

        Assert.True(McpServerLocator.TryForDesktop(_home, new McpAppImage(image, link), "/usr/bin", out var target, out var error), error);
        Assert.Equal(Path.Combine(_home, ".local", "bin", "qualelia"), target.Server.Path);
        Assert.Equal(McpLinkChange.Create, target.Link!.Change);
        Assert.Equal(McpSetupStatus.Done, McpClientSetup.Apply(target.Link).Status);
        Assert.Equal(CliLinkState.ThisCopy, link.Read().State);

        using var run = Process.Start(new ProcessStartInfo(target.Server.Path, "--version") { RedirectStandardOutput = true })!;
        Assert.Equal("cli --version", run.StandardOutput.ReadToEnd().Trim());
        run.WaitForExit();
    }
}

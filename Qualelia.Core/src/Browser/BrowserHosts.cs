/*
 * Installs and removes the native-messaging host manifest for each supported browser, working
 * through the browser's slot so that browsers sharing a slot share one manifest. Inspect
 * classifies what a browser would find: through the registry pointer on Windows, or the manifest
 * file elsewhere. TurnOn, TurnOff and KeepCurrent decide from that whether to call Write, Remove
 * or leave things as they are. Write puts the manifest down atomically and then sets the pointer,
 * while Remove deletes the pointer before the file. TurnOff removes nothing that Inspect reports
 * as not set up or as another's.
 */
using Qualelia.Core.Clients;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Browser;

/// <summary>
/// The result of Read: the manifest's state, the program it names, whether the extension is
/// present, and the other browsers sharing its slot.
/// </summary>
public sealed record HostStatus(
    HostBrowser Browser,
    HostState State,
    string? Program,
    ExtensionState Extension,
    IReadOnlyList<HostBrowser> SharesWith);

/// <summary>
/// Replaced carries the program of a foreign manifest that was overwritten or left in place; Reason
/// carries the failure text.
/// </summary>
public sealed record HostChange(
    HostBrowser Browser,
    HostOutcome Outcome,
    string? Replaced = null,
    string? Reason = null);

/// <summary>
/// Puts Qualelia's native messaging host where a browser looks for it, and takes only
/// that back out.
/// </summary>
public sealed class BrowserHosts
{
    /// <summary>
    /// Owner read-write, group and others read-only, applied to the manifest through
    /// AtomicFile.Write.
    /// </summary>
    private const System.IO.UnixFileMode _readable =
        System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.UserWrite
        | System.IO.UnixFileMode.GroupRead | System.IO.UnixFileMode.OtherRead;

    /// <summary>
    /// The entry point a binary inside the bundle always resolves to, whatever the
    /// bundle is called and wherever it has been moved to.
    /// </summary>
    private const string _bundled = "/Contents/MacOS/qualelia";

    private readonly HostPlaces _places;
    private readonly IHostRegistry? _registry;
    /// <summary>
    /// _named is kept for its Prepare step; _program caches its path for comparing against what
    /// manifests name.
    /// </summary>
    private readonly HostProgram _named;
    private readonly string _program;

    public BrowserHosts(HostPlaces places, IHostRegistry? registry, HostProgram program)
    {
        ArgumentNullException.ThrowIfNull(places);
        ArgumentNullException.ThrowIfNull(program);
        if (!Path.IsPathFullyQualified(program.Path))
        {
            // A browser starts the program with the app's own working folder.
            throw new ArgumentException($"{program.Path} is not an absolute path", nameof(program));
        }
        // Inspect, Write and Remove all go through pointers when a registry is present, so on
        // Windows one is required.
        if (places.Platform == McpClientPlatform.Windows && registry is null)
        {
            throw new ArgumentException("Windows reads manifests through the registry", nameof(registry));
        }
        _places = places;
        _registry = registry;
        _named = program;
        _program = program.Path;
    }

    public string Program => _program;

    /// <summary>Every browser Qualelia supports — one that was never installed reads as such.</summary>
    public IReadOnlyList<HostStatus> Read() =>
        [.. HostPlaces.Browsers.Select(Read)];

    public HostStatus Read(HostBrowser browser)
    {
        var (state, program) = Inspect(browser);
        return new(
            browser,
            state,
            program,
            ExtensionPresence.Of(_places, browser),
            [.. _places.SharingSlot(browser).Where(other => other != browser)]);
    }

    public HostChange TurnOn(HostBrowser browser)
    {
        var (state, program) = Inspect(browser);
        // Unchanged only when Qualelia's manifest names exactly this program (ordinal); a missing
        // program or another copy's path is rewritten.
        if (state == HostState.Qualelia && string.Equals(program, _program, StringComparison.Ordinal))
        {
            return new(browser, HostOutcome.Unchanged);
        }
        var written = Write(browser);
        // Replaced only once the write happened — from a write that never landed there is
        // nothing that was replaced.
        return written.Outcome == HostOutcome.On && state == HostState.Other
            ? written with { Replaced = program }
            : written;
    }

    /// <summary>Only what Qualelia placed: anything else is left as it was.</summary>
    public HostChange TurnOff(HostBrowser browser)
    {
        var (state, program) = Inspect(browser);
        // Both Qualelia and QualeliaMissing reach Remove; a foreign manifest is reported with its
        // program and left alone.
        return state switch
        {
            HostState.NotSetUp => new(browser, HostOutcome.Unchanged),
            HostState.Other => new(browser, HostOutcome.LeftOther, program),
            _ => Remove(browser),
        };
    }

    /// <summary>
    /// Rewrites Qualelia's hosts whose program is gone, or that name another bundle's
    /// copy, to name this copy; returns the browsers rewritten.
    /// </summary>
    public IReadOnlyList<HostBrowser> KeepCurrent()
    {
        var refreshed = new List<HostBrowser>();
        // Only browsers that are their own slot are visited, so a shared manifest is rewritten
        // once.
        foreach (var browser in HostPlaces.Browsers.Where(browser => _places.Slot(browser) == browser))
        {
            var (state, program) = Inspect(browser);
            // Program is non-null whenever the state is Qualelia. For example, a manifest naming
            // /Applications/Old.app/Contents/MacOS/qualelia, with this copy elsewhere, is
            // rewritten, while one naming an existing path outside any bundle is left alone.
            if ((state == HostState.QualeliaMissing
                    || (state == HostState.Qualelia
                        && program != _program
                        && program.EndsWith(_bundled, StringComparison.Ordinal)))
                && Write(browser).Outcome == HostOutcome.On)
            {
                refreshed.Add(browser);
            }
        }
        return refreshed;
    }

    /// <summary>
    /// The manifest this copy reads — named by the registry's pointer on Windows — and the
    /// program it names: not set up where there is none, other where one is there but is
    /// not Qualelia's.
    /// </summary>
    private (HostState State, string? Program) Inspect(HostBrowser browser)
    {
        var slot = _places.Slot(browser);
        var manifestPath = _places.ManifestFile(slot);
        var file = manifestPath;
        if (_registry is not null)
        {
            file = _registry.Read(_places.RegistryKey(slot));
            if (file is null)
            {
                return (HostState.NotSetUp, null);
            }
            // A pointer with no known manifest folder to compare against also counts as another's.
            if (manifestPath is null || !IsAt(file, manifestPath))
            {
                // A pointer elsewhere is not Qualelia's: the program its manifest names,
                // or the pointer itself.
                return (HostState.Other, ReadFile(slot, file)?.Program ?? file);
            }
        }
        // Without a registry a missing file means not set up; with one, a pointer to our path
        // whose file is gone reads as another's, naming that path.
        if (file is null || !File.Exists(file))
        {
            return (_registry is null ? HostState.NotSetUp : HostState.Other, _registry is null ? null : file);
        }
        var manifest = ReadFile(slot, file);
        if (manifest is not null && manifest.IsQualelia)
        {
            var program = manifest.Program;
            // A Qualelia manifest is told apart from a stale one only by whether the program it
            // names still exists.
            return (File.Exists(program) ? HostState.Qualelia : HostState.QualeliaMissing, program);
        }
        // An unreadable or foreign manifest is reported as another's, naming its program, or
        // failing that, the file itself.
        return (HostState.Other, manifest?.Program ?? file);
    }

    private static bool IsAt(string named, string ours)
    {
        try
        {
            // The pointer is resolved to a full path, then compared case-insensitively with our
            // manifest path as it stands.
            return string.Equals(Path.GetFullPath(named), ours, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception error) when (error is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // A pointer that cannot be resolved to a path counts as not ours.
            return false;
        }
    }

    // A manifest larger than 64 KiB, or one that is not a file, is not read at all.
    private static ReadManifest? ReadFile(HostBrowser slot, string file)
    {
        try
        {
            var info = new FileInfo(file);
            // Exactly 65536 bytes is still read; one byte more returns null.
            return !info.Exists || info.Length > HostManifest.MaximumLength
                ? null
                : HostManifest.Read(slot, File.ReadAllBytes(file));
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            // Read failures become null, which Inspect reports as another's manifest.
            return null;
        }
    }

    private HostChange Write(HostBrowser browser)
    {
        var slot = _places.Slot(browser);
        var file = _places.ManifestFile(slot);
        // Failing here, before Prepare runs, leaves the file and the registry untouched.
        if (file is null)
        {
            return new(browser, HostOutcome.Failed, Reason: "the folder the browser reads its manifests from is unknown");
        }
        // The program may need arranging before a browser can start it; what fails to
        // arrange it is the reason.
        var arranged = _named.Prepare?.Invoke();
        // A null result, or no Prepare step at all, means the program is ready.
        if (arranged is not null)
        {
            return new(browser, HostOutcome.Failed, Reason: arranged);
        }
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            // The manifest names this copy's program and gets the permissions above.
            AtomicFile.Write(file, HostManifest.Document(slot, _program), _readable);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return new(browser, HostOutcome.Failed, Reason: error.Message);
        }
        // The pointer is set only after the file is in place; if it fails, the file stays but the
        // change is reported as failed.
        if (_registry is not null && !_registry.Write(_places.RegistryKey(slot), file))
        {
            // Without the pointer the browser never looks in this file.
            return new(browser, HostOutcome.Failed, Reason: $@"HKCU\{_places.RegistryKey(slot)} could not be written");
        }
        return new(browser, HostOutcome.On);
    }

    /// <summary>
    /// The pointer first, while the manifest there still says what was Qualelia's — so
    /// nothing made between could have put something else in its place.
    /// </summary>
    private HostChange Remove(HostBrowser browser)
    {
        var slot = _places.Slot(browser);
        // A failed pointer removal stops here, leaving the manifest in place.
        if (_registry is not null && !_registry.Delete(_places.RegistryKey(slot)))
        {
            return new(browser, HostOutcome.Failed, Reason: $@"HKCU\{_places.RegistryKey(slot)} could not be removed");
        }
        // Remove is reached only in the Qualelia states, and Inspect returns those only when this
        // manifest path is known, so it is not null here.
        var file = _places.ManifestFile(slot)!;
        try
        {
            File.Delete(file);
            return new(browser, HostOutcome.Off);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return new(browser, HostOutcome.Failed, Reason: error.Message);
        }
    }
}

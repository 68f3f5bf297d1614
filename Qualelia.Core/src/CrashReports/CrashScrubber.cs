/*
 * Builds crash reports as canonical UTF-8 JSON, either from an exception or from a session that
 * ended without one. A report keeps only exception type names, HRESULTs, allow-listed frame names
 * with IL offsets, and coarse environment facts fixed at startup. Every public entry point goes
 * through Body, which gathers those facts, and then Report, which serializes with Write and hashes
 * the count-free serialization into an identity. FromException trims frames until the widest
 * possible serialization fits in MaximumBytes. TryRead reverses Write through ReadBody and accepts
 * only input that re-serializes to identical bytes, and Merge re-reads a kept report to rewrite it
 * with a summed count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Qualelia.Core.CrashReports;

/// <summary>The protected-space scrubber. Everything here is a fact about our own assemblies and our own
/// process: no frame of a plugin's code, so none of its strings; no exception message, so no value it
/// printed. What an exception here records are types and offsets, and what was passed over is counted
/// on the record itself. This is the only path an arriving exception travels, for the local file and the
/// eventual upload alike.</summary>
public static class CrashScrubber
{
    /// <summary>The most UTF-8 bytes a report holds. Writing a report drops frames until it fits rather
    /// than refusing one.</summary>
    public const int MaximumBytes = 16384;

    /// <summary>The most frames one exception keeps, with the rest counted rather than listed, so a deep
    /// recursion does not spend the whole file on itself.</summary>
    internal const int MaximumFrames = 48;

    /// <summary>The most nested exceptions one report keeps: enough for an aggregate of a few failures,
    /// not enough for a tree allowed to spend the file.</summary>
    internal const int MaximumInner = 4;

    /// <summary>The most frames any nested exception keeps.</summary>
    internal const int MaximumInnerFrames = 16;

    /// <summary>The longest an identifier on the record may be. Long enough for a declaring type with its
    /// namespace and nesting, far short of a string a plugin smuggled in as an identifier.</summary>
    internal const int MaximumNameLength = 256;

    /// <summary>What stands where a name is absent or off the public surface, so equal shapes still produce
    /// equal keys.</summary>
    internal const string Unnamed = "[unnamed]";

    /// <summary>What stands where a frame's assembly is not one we know.</summary>
    internal const string External = "[external]";

    /// <summary>What stands where a method is outside any declared type, as a dynamic method's is.</summary>
    internal const string Dynamic = "[dynamic]";

    /// <summary>
    /// Written first in every report, and ReadBody rejects any other value, so changing it turns
    /// every stored report into no report.
    /// </summary>
    private const int _schema = 1;

    /// <summary>
    /// These four strings are the only kinds Write emits and the only ones _kinds lets ReadBody
    /// accept. Only _unexpected carries a site, and only _endedUnexpectedly carries a null
    /// exception.
    /// </summary>
    private const string _crash = "crash";
    private const string _unobservedTask = "unobserved-task";
    private const string _unexpected = "unexpected";
    private const string _endedUnexpectedly = "ended-unexpectedly";

    /// <summary>
    /// Day precision only, in the invariant culture, both when writing occurred_on and when parsing
    /// it back with TryParseExact.
    /// </summary>
    private const string _dateFormat = "yyyy-MM-dd";

    private static readonly string[] _kinds = [_crash, _unobservedTask, _unexpected, _endedUnexpectedly];
    /// <summary>
    /// Each list holds exactly the strings its producer can return (OperatingSystemName,
    /// ArchitectureName, Bucket), and ReadBody checks membership against it. A value added to a
    /// producer must be added here too, or reports carrying it will never read back.
    /// </summary>
    private static readonly string[] _systems = ["windows", "macos", "linux", "other"];
    private static readonly string[] _architectures = ["x64", "arm64", "x86", "arm", "other"];
    private static readonly string[] _uptimes = ["<1m", "<10m", "<1h", "<1d", ">1d"];
    /// <summary>
    /// TryRead compares re-serialized bytes with the stored ones, so any change to these options
    /// changes the canonical form and makes every report already on disk fail to read.
    /// </summary>
    private static readonly JsonWriterOptions _writing = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>
    /// IsAllowedAssembly matches these as an exact name or a dot-separated prefix:
    /// "System.Private.CoreLib" passes through "System", while "SystemTools" does not.
    /// </summary>
    private static readonly string[] _assemblies =
        ["qualelia-app", "Qualelia", "KeePassLib", "Avalonia", "System", "Microsoft", "Yubico", "SkiaSharp", "HarfBuzzSharp", "Tmds.DBus", "WinRT.Runtime"];

    /// <summary>
    /// The fallback keeps ReadBody's IsVersion check true for whatever this build writes. For
    /// example, "1.2.0+abc" fails IsVersion because of the plus sign and is replaced by the
    /// fallback.
    /// </summary>
    private static readonly string _version = IsVersion(CoreInfo.Version) ? CoreInfo.Version : "0.0.0-unknown";
    /// <summary>
    /// Null when the informational version has no 40-character lowercase hex suffix; it is then
    /// written as "build": null.
    /// </summary>
    private static readonly string? _commit = Commit();

    /// <summary>
    /// Computed once per process and copied into every report, so all reports of a session agree on
    /// these fields and on the identity they feed.
    /// </summary>
    private static readonly string _system = OperatingSystemName();
    private static readonly string _systemVersion = Numbers(Environment.OSVersion.Version);
    private static readonly string _architecture = ArchitectureName();
    private static readonly string _runtime = Numbers(Environment.Version);

    /// <summary>A crash of ours from a thrown exception.</summary>
    /// <param name="exception">The exception caught; its type and frames are the only things it supplies.</param>
    /// <param name="context">Collected at this moment, never later.</param>
    public static CrashReport Crash(Exception exception, CrashContext context) => FromException(_crash, site: null, exception, context);

    /// <summary>A faulted task whose exception no caller observed.</summary>
    /// <param name="exception">The faulting task's exception.</param>
    /// <param name="context">Collected at this moment, never later.</param>
    public static CrashReport UnobservedTask(Exception exception, CrashContext context) => FromException(_unobservedTask, site: null, exception, context);

    /// <summary>A background task of ours that faulted without it being foreseen: a timer, an event-driven
    /// duration source, a delayed work item, a worker loop, an extension's own task.
    /// <paramref name="site"/> is the task's own name, run through the same rule every identifier
    /// here passes.</summary>
    /// <param name="exception">The exception that escaped the task's own callback.</param>
    /// <param name="site">What the spec calls the unexpected exception's site, scrubbed before it is kept.</param>
    /// <param name="context">Collected at this moment, never later.</param>
    public static CrashReport Unexpected(Exception exception, string site, CrashContext context) => FromException(_unexpected, Name(site), exception, context);

    /// <summary>A session that ended without a report saying how. It carries no exception.</summary>
    /// <param name="context">Collected at this moment, which is when the mark is cleared.</param>
    public static CrashReport EndedUnexpectedly(CrashContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        // The null exception is written as "exception": null, the only shape ReadBody accepts for
        // this kind.
        return Report(Body(_endedUnexpectedly, site: null, exception: null, context));
    }

    /// <summary>Reads bytes this class wrote and decides, coming back: true only for bytes that already
    /// obey every rule, so whatever came back is already shareable. Where a report cannot be trusted to say
    /// what it is, it is said to be no report.</summary>
    internal static bool TryRead(byte[] json, [NotNullWhen(true)] out CrashReport? report)
    {
        ArgumentNullException.ThrowIfNull(json);

        report = null;

        // Checked before parsing, so an oversized file costs no parse.
        if (json.Length > MaximumBytes)
        {
            return false;
        }

        try
        {
            using var document = JsonDocument.Parse(json);

            // There are three gates. The body must pass every field rule. Writing it back with its
            // own count must reproduce the input byte for byte, so extra whitespace, reordered or
            // unknown properties, or a different escape all fail. Writing it with the widest count
            // must still fit, so a later Merge cannot push it past MaximumBytes; count 1 written
            // as 2147483647 adds nine bytes.
            if (ReadBody(document.RootElement, out var count) is not { } body
                || !json.AsSpan().SequenceEqual(Write(body, count))
                || Write(body, count: int.MaxValue).Length > MaximumBytes)
            {
                return false;
            }

            // The identity is recomputed from the body rather than taken from anything in the
            // file.
            report = Report(body, count);

            return true;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            // Truncated by a crash or a power cut, hostile, or written by a shape this build never was.
            return false;
        }
    }

    /// <summary>Two reports of the same identity become one, their counts added.</summary>
    internal static CrashReport Merge(CrashReport kept, CrashReport added)
    {
        ArgumentNullException.ThrowIfNull(kept);
        ArgumentNullException.ThrowIfNull(added);

        // Identity hashes the count-free bytes, which include the occurred_on day, so the same
        // failure on two different days does not merge.
        if (kept.Identity != added.Identity)
        {
            throw new ArgumentException("only identical reports merge", nameof(added));
        }

        // The body is recovered by re-reading kept's JSON. Added's body is not needed, because
        // equal identities mean equal count-free bytes.
        using var document = JsonDocument.Parse(kept.Json);
        var body = ReadBody(document.RootElement, out _) ?? throw new InvalidOperationException(
            "a report this class wrote no longer reads");

        // The sum is taken as a long and clamped, so 2147483000 + 1000 yields 2147483647 instead
        // of wrapping negative. TryRead and FromException have already sized the report for that
        // widest count.
        return Report(body, count: (int)Math.Min((long)kept.Count + added.Count, int.MaxValue));
    }

    /// <param name="assembly">Which module declared it, `null` where one was not resolved.</param>
    /// <param name="type">Which type declared it, `null` for a method outside any type.</param>
    /// <param name="method">The method's name, `null` where it could not be resolved at all.</param>
    internal static (string Assembly, string Type, string Method) FrameNames(
        string? assembly, string? type, string? method)
    {
        // The checks run in this order, and each placeholder fills all three names at once, which
        // is the shape IsFrame requires on the way back in.
        if (method is null)
        {
            return (Unnamed, Unnamed, Unnamed);
        }

        if (type is null)
        {
            return (Dynamic, Dynamic, Dynamic);
        }

        // A null assembly becomes an empty string, which IsName rejects, so an unresolved assembly
        // ends up as External.
        var simple = SimpleName(assembly);

        if (!IsAllowedAssembly(simple))
        {
            return (External, External, External);
        }

        // Generic arguments are cut at the first '[' before the name rule runs, so
        // "Cache`1[System.Int32]" is kept as "Cache`1". A type or method name that then fails the
        // rule becomes Unnamed while the assembly is still kept.
        return (simple, Name(WithoutTypeArguments(type)), Name(method));
    }

    /// <summary>The public rule, exactly: a non-empty identifier of at most 256 characters, each of
    /// <see cref="IsNameCharacter"/>'s alphabet, which a quote or a backslash cannot be and the whole JSON
    /// escape table keeps unused; anything else <paramref name="text"/> stood for is not kept.</summary>
    internal static string Name(string? text) => text is not null && IsName(text) ? text : Unnamed;

    internal static bool IsName(string text)
    {
        var length = text.Length;

        // Empty strings and 257-character strings both fail. So does any string holding a
        // character outside IsNameCharacter's alphabet, such as a space or a quote.
        return length > 0 && length <= MaximumNameLength && text.All(IsNameCharacter);
    }

    /// <remarks>An allowed name covers itself and the names below it after a dot, not every name it
    /// merely prefixes.</remarks>
    internal static bool IsAllowedAssembly(string name) =>
        IsName(name) && _assemblies.Any(allowed => name == allowed || name.StartsWith(allowed + ".", StringComparison.Ordinal));

    /// <summary>Which interval the session has run to by the time it failed.</summary>
    internal static string Bucket(TimeSpan uptime) =>
        uptime < TimeSpan.FromMinutes(1) ? "<1m"
        : uptime < TimeSpan.FromMinutes(10) ? "<10m"
        : uptime < TimeSpan.FromHours(1) ? "<1h"
        : uptime < TimeSpan.FromDays(1) ? "<1d"
        : ">1d";

    /// <summary>
    /// Kept only when 1 to 32 characters long, starting with a lowercase ASCII letter and
    /// continuing with lowercase letters, digits or hyphens: "entry-edit" is kept, while "Entry"
    /// and "9x" become Unnamed. Unnamed maps to itself here, which lets ReadBody accept a stored
    /// placeholder.
    /// </summary>
    internal static string Screen(string screen) =>
        screen.Length is 0 or > 32 || !char.IsAsciiLetterLower(screen[0]) || !screen.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || c == '-')
            ? Unnamed
            : screen;

    /// <summary>
    /// Shared by the three exception kinds; site has already been scrubbed when it arrives.
    /// </summary>
    private static CrashReport FromException(string kind, string? site, Exception exception, CrashContext context)
    {
        ArgumentNullException.ThrowIfNull(exception);
        ArgumentNullException.ThrowIfNull(context);

        // Inner always yields a list, possibly empty, so the top error always writes an "inner"
        // array, which ReadError demands of a top-level error.
        var body = Body(kind, site, Describe(exception, MaximumFrames, Inner(exception)), context);

        // Each pass removes one frame and re-measures with the widest count, so the result also
        // fits after any Merge. The loop stops when the report fits or no frame is left to drop.
        while (Write(body, count: int.MaxValue).Length > MaximumBytes && DropLastFrame(body.Exception))
        {
        }

        return Report(body);
    }

    private static ReportBody Body(string kind, string? site, ErrorBody? exception, CrashContext context) => new(
        kind,
        site,
        _version,
        _commit,
        _system,
        _systemVersion,
        _architecture,
        _runtime,
        context.Uptime is { } uptime ? Bucket(uptime) : null,
        context.Screen is { } screen ? Screen(screen) : null,
        DateOnly.FromDateTime(context.At.UtcDateTime),
        exception);

    /// <summary>
    /// The JSON carries the count, but the identity hashes the same body written with count 0. Two
    /// occurrences of one failure therefore share a 64-character lowercase hex identity while their
    /// counts differ.
    /// </summary>
    private static CrashReport Report(ReportBody body, int count = 1) => new(
        Write(body, count),
        count,
        Convert.ToHexStringLower(SHA256.HashData(Write(body, count: 0))),
        body.OccurredOn);

    /// <summary>
    /// frameLimit is MaximumFrames for the top error and MaximumInnerFrames for nested ones. Nested
    /// ones are passed a null inner, so they list no children of their own.
    /// </summary>
    private static ErrorBody Describe(Exception exception, int frameLimit, List<ErrorBody>? inner)
    {
        var frames = new List<FrameBody>();
        var omitted = 0;

        // File info is not requested, so no source paths or line numbers enter the frames, and a
        // trace with no frames yields an empty list. Frames past the limit are only counted: 60
        // frames with a limit of 48 keep 48 and record omitted as 12.
        foreach (var frame in new StackTrace(exception, fNeedFileInfo: false).GetFrames() ?? [])
        {
            if (frames.Count >= frameLimit)
            {
                omitted++;

                continue;
            }

            // A null from Create leaves all three names null, which FrameNames turns into Unnamed.
            var method = DiagnosticMethodInfo.Create(frame);
            var (assembly, type, name) = FrameNames(method?.DeclaringAssemblyName, method?.DeclaringTypeName, method?.Name);

            // IL only: a native offset is a number of a module nobody published, and says nothing the
            // names do not already say.
            frames.Add(new FrameBody(assembly, type, name, frame.GetILOffset()));
        }

        // The exception message is never read; only the scrubbed type name and the HResult come
        // from the exception object itself.
        return new ErrorBody(TypeName(exception.GetType()), exception.HResult, omitted, frames, inner);
    }

    /// <summary>
    /// Nested exceptions come back as one flat list under the top error, taken breadth first.
    /// </summary>
    private static List<ErrorBody>? Inner(Exception exception)
    {
        List<ErrorBody>? all = [];
        var queue = new Queue<Exception>(Children(exception));

        // One level at a time, so the cap falls across the tree evenly rather than down one branch.
        while (all.Count < MaximumInner && queue.TryDequeue(out var next))
        {
            // Example: an aggregate of three failures, where the first has an inner exception,
            // starts the queue as [a, b, c]. Recording a queues its child after c, and the cap of
            // four is then reached with a, b, c and that child.
            all.Add(Describe(next, MaximumInnerFrames, inner: null));

            foreach (var child in Children(next))
            {
                queue.Enqueue(child);
            }
        }

        return all;
    }

    /// <summary>
    /// AggregateException is matched first so that each entry of InnerExceptions is visited once,
    /// rather than also following its single InnerException, which is the first of them.
    /// </summary>
    private static Exception[] Children(Exception exception) => exception switch
    {
        AggregateException aggregate => [.. aggregate.InnerExceptions],
        _ when exception.InnerException is { } inner => [inner],
        _ => [],
    };

    /// <remarks>The most derived type that comes from an allowed assembly and whose name the public rule
    /// keeps.</remarks>
    private static string TypeName(Type thrown)
    {
        // Walks up the base chain, so a plugin's exception type deriving from
        // InvalidOperationException is recorded as "System.InvalidOperationException".
        for (var type = thrown; type is not null; type = type.BaseType)
        {
            if (IsAllowedAssembly(SimpleName(type.Assembly.FullName))
                && type.FullName is { } full
                && IsName(WithoutTypeArguments(full)))
            {
                return WithoutTypeArguments(full);
            }
        }

        // Reached when no type in the chain comes from an allowed assembly with a FullName that
        // passes the name rule.
        return "System.Exception";
    }

    /// <summary>
    /// Returns false when there is nothing left to drop, which ends the trimming loop in
    /// FromException.
    /// </summary>
    private static bool DropLastFrame(ErrorBody? exception)
    {
        if (exception is null)
        {
            return false;
        }

        // Inner errors are trimmed before the top one, starting from the last inner error that
        // still has frames, so the top error's own frames go last.
        var carrier = exception.Inner?.LastOrDefault(inner => inner.Frames.Count > 0)
            ?? (exception.Frames.Count > 0 ? exception : null);

        if (carrier is null)
        {
            return false;
        }

        // The last entry is the outermost caller, so trimming keeps the frames nearest the throw.
        // Omitted rises by one per dropped frame, so the count of passed-over frames stays exact.
        carrier.Frames.RemoveAt(carrier.Frames.Count - 1);
        carrier.Omitted++;

        return true;
    }

    /// <summary>
    /// The property order and formatting here define the canonical bytes that TryRead compares
    /// against, and the identity is computed from this output with count 0.
    /// </summary>
    private static byte[] Write(ReportBody body, int count)
    {
        using var stream = new MemoryStream();
        using (var json = new Utf8JsonWriter(stream, _writing))
        {
            json.WriteStartObject();
            json.WriteNumber("schema", _schema);
            json.WriteString("kind", body.Kind);
            WriteText(json, "site", body.Site);
            json.WriteString("version", body.Version);
            WriteText(json, "build", body.Build);
            json.WriteString("os", body.Os);
            json.WriteString("os_version", body.OsVersion);
            json.WriteString("arch", body.Arch);
            json.WriteString("runtime", body.Runtime);
            WriteText(json, "uptime", body.Uptime);
            WriteText(json, "screen", body.Screen);
            json.WriteString(
                "occurred_on",
                body.OccurredOn.ToString(_dateFormat, CultureInfo.InvariantCulture));
            // Count sits in the middle of the object and its digit width changes the total length,
            // which is why size checks write with int.MaxValue.
            json.WriteNumber("count", count);
            json.WritePropertyName("exception");
            WriteError(json, body.Exception);
            json.WriteEndObject();
        }

        return stream.ToArray();
    }

    private static void WriteError(Utf8JsonWriter json, ErrorBody? exception)
    {
        if (exception is null)
        {
            json.WriteNullValue();

            return;
        }

        json.WriteStartObject();
        json.WriteString("type", exception.Type);
        json.WriteNumber("hresult", exception.HResult);
        json.WriteNumber("omitted", exception.Omitted);
        json.WriteStartArray("frames");

        foreach (var frame in exception.Frames)
        {
            json.WriteStartObject();
            json.WriteString("asm", frame.Assembly);
            json.WriteString("type", frame.Type);
            json.WriteString("method", frame.Method);
            json.WriteNumber("il", frame.Offset);
            json.WriteEndObject();
        }

        json.WriteEndArray();

        // Only the top error has a non-null Inner, so nested errors are written without an "inner"
        // key. A nested error read back with one would fail TryRead's byte comparison.
        if (exception.Inner is { } inner)
        {
            json.WriteStartArray("inner");

            foreach (var nested in inner)
            {
                WriteError(json, nested);
            }

            json.WriteEndArray();
        }

        json.WriteEndObject();
    }

    /// <summary>
    /// Optional fields are always written, as null when absent, so every report has the same set of
    /// keys.
    /// </summary>
    private static void WriteText(Utf8JsonWriter json, string name, string? value)
    {
        if (value is null)
        {
            json.WriteNull(name);
        }
        else
        {
            json.WriteString(name, value);
        }
    }

    /// <remarks><see cref="_writing"/> escapes exactly what the JSON grammar requires, so bytes that came
    /// back unchanged are canonical by construction; <see cref="TryRead"/> accepts only those. Every
    /// field is read as exactly the shape <see cref="Write"/> gives it, nothing is defaulted, and only
    /// the one schema this build writes is taken.</remarks>
    private static ReportBody? ReadBody(JsonElement root, out int count)
    {
        // Stays zero until every check has passed, so a failed read never hands back a count.
        count = 0;

        // Text yields null for a missing key, a JSON null and a non-string alike; the byte
        // comparison in TryRead tells these apart afterwards.
        var kind = Text(root, "kind");
        var site = Text(root, "site");
        var version = Text(root, "version");
        var build = Text(root, "build");
        var os = Text(root, "os");
        var osVersion = Text(root, "os_version");
        var arch = Text(root, "arch");
        var runtime = Text(root, "runtime");
        var uptime = Text(root, "uptime");
        var screen = Text(root, "screen");

        // Only the unexpected kind requires a site, and that site must already pass the name rule
        // unchanged; every other kind must have a null site. Build may be null, but if present it
        // must be a 40-character lowercase commit. Count must be a whole int of at least 1.
        if (Number(root, "schema") is not _schema
            || kind is null
            || !_kinds.Contains(kind)
            || (kind == _unexpected ? site is null || Name(site) is not { } named || named != site : site is not null)
            || version is null
            || !IsVersion(version)
            || (build is not null && !IsCommit(build))
            || os is null
            || !_systems.Contains(os)
            || osVersion is null
            || !IsNumbers(osVersion)
            || arch is null
            || !_architectures.Contains(arch)
            || runtime is null
            || !IsNumbers(runtime)
            || (uptime is not null && !_uptimes.Contains(uptime))
            || (screen is not null && Screen(screen) != screen)
            || !DateOnly.TryParseExact(
                Text(root, "occurred_on"),
                _dateFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var occurredOn)
            || Number(root, "count") is not { } occurrences
            || occurrences < 1
            || !root.TryGetProperty("exception", out var exception))
        {
            return null;
        }

        ErrorBody? error = null;

        // A crash or a way out always arrives as an exception, and read any other way it cannot be told
        // from a file that lost half of one, so no other kind may leave the class with none.
        if (kind == _endedUnexpectedly
            ? exception.ValueKind != JsonValueKind.Null
            : (error = ReadError(exception, top: true)) is null)
        {
            return null;
        }

        // count is set only here, after the exception has also been accepted.
        count = occurrences;

        return new ReportBody(kind, site, version, build, os, osVersion, arch, runtime, uptime, screen, occurredOn, error);
    }

    /// <summary>
    /// top selects the frame cap (48 versus 16) and whether an "inner" array is required. Nested
    /// errors are read with top false, so any "inner" inside them is not read here.
    /// </summary>
    private static ErrorBody? ReadError(JsonElement element, bool top)
    {
        // The type is checked against the name rule only, and the frame array's length is capped
        // before any frame is read.
        if (Text(element, "type") is not { } type
            || !IsName(type)
            || Number(element, "hresult") is not { } hresult
            || Number(element, "omitted") is not { } omitted
            || omitted < 0
            || !element.TryGetProperty("frames", out var frames)
            || frames.ValueKind != JsonValueKind.Array
            || frames.GetArrayLength() > (top ? MaximumFrames : MaximumInnerFrames))
        {
            return null;
        }

        var retained = new List<FrameBody>();

        foreach (var frame in frames.EnumerateArray())
        {
            // Every frame needs all four fields. An IL offset of -1 is how an unknown offset is
            // reported, and anything below it is rejected.
            if (Text(frame, "asm") is not { } assembly
                || Text(frame, "type") is not { } declaring
                || Text(frame, "method") is not { } method
                || Number(frame, "il") is not { } offset
                || offset < -1
                || !IsFrame(assembly, declaring, method))
            {
                return null;
            }

            retained.Add(new(assembly, declaring, method, offset));
        }

        List<ErrorBody>? inner = null;

        if (top)
        {
            // A top-level error must carry an "inner" array of at most MaximumInner entries, even
            // when it is empty, matching what FromException always writes.
            if (!element.TryGetProperty("inner", out var nested)
                || nested.ValueKind != JsonValueKind.Array
                || nested.GetArrayLength() > MaximumInner)
            {
                return null;
            }

            inner = [];

            foreach (var child in nested.EnumerateArray())
            {
                // One bad nested error rejects the whole report rather than dropping that entry.
                if (child.ValueKind != JsonValueKind.Object || ReadError(child, top: false) is not { } read)
                {
                    return null;
                }

                inner.Add(read);
            }
        }

        return new ErrorBody(type, hresult, omitted, retained, inner);
    }

    /// <summary>
    /// Also returns null when element is not an object, so callers can pass array entries of any
    /// kind without checking them first.
    /// </summary>
    private static string? Text(JsonElement element, string name) =>
        element.ValueKind is JsonValueKind.Object
        && element.TryGetProperty(name, out var value)
        && value.ValueKind is JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>
    /// Returns null for numbers that are not whole or do not fit in an int, such as 1.5 or
    /// 3000000000.
    /// </summary>
    private static int? Number(JsonElement element, string name) =>
        element.ValueKind is JsonValueKind.Object
        && element.TryGetProperty(name, out var value)
        && value.ValueKind is JsonValueKind.Number
        && value.TryGetInt32(out var number)
            ? number
            : null;

    /// <summary>
    /// A placeholder assembly must repeat itself in all three names, matching FrameNames. Otherwise
    /// the assembly must be allowed, and each name must map to itself under Name.
    /// </summary>
    private static bool IsFrame(string assembly, string type, string method) => assembly switch
    {
        // A placeholder stands for all three names at once; every identifier here is untrusted on the
        // way back in, the same as on the way out.
        Unnamed or Dynamic or External => type == assembly && method == assembly,
        _ => IsAllowedAssembly(assembly) && Name(type) == type && Name(method) == method,
    };

    /// <summary>
    /// None of these characters needs escaping in JSON, so a kept name is written as its own bytes.
    /// The set admits the '+' and '`' found in nested and generic type names.
    /// </summary>
    private static bool IsNameCharacter(char c) => char.IsAsciiLetterOrDigit(c) || c is '.' or '_' or '+' or '-' or '$' or '<' or '>' or '`' or '|';

    /// <summary>
    /// Plus signs are outside this set, so an informational version with a build suffix fails it.
    /// </summary>
    private static bool IsVersion(string text) => text.Length is > 0 and <= 64 && text.All(c => char.IsAsciiLetterOrDigit(c) || c is '.' or '-');

    /// <summary>
    /// Exactly 40 lowercase hex digits; a single uppercase digit fails.
    /// </summary>
    private static bool IsCommit(string text) => text.Length == 40 && text.All(char.IsAsciiHexDigitLower);

    /// <summary>
    /// Mirrors Numbers: two or three dot-separated parts of 1 to 10 ASCII digits each. "10.0.19045"
    /// passes, while "10.0.19045.0" and "10..0" do not.
    /// </summary>
    private static bool IsNumbers(string text)
    {
        var parts = text.Split('.');

        return parts.Length is 2 or 3 && parts.All(static part => part.Length is > 0 and <= 10 && part.All(char.IsAsciiDigit));
    }

    /// <summary>
    /// Keeps the text before the first comma of an assembly display name, so everything after
    /// "System.Private.CoreLib" is dropped; null becomes an empty string.
    /// </summary>
    private static string SimpleName(string? display) => display is null ? string.Empty : display[..(display.IndexOf(',', StringComparison.Ordinal) is >= 0 and var comma ? comma : display.Length)];

    /// <summary>
    /// Cuts at the first '[' only, so anything after a closing ']' is dropped as well.
    /// </summary>
    private static string WithoutTypeArguments(string type) => type[..(type.IndexOf('[', StringComparison.Ordinal) is >= 0 and var bracket ? bracket : type.Length)];

    // The commit a build is stamped with, `+` followed by 40 lowercase hex in the informational version;
    // anything else is left out rather than rendered.
    private static string? Commit()
    {
        var informational = typeof(CrashScrubber).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        var plus = informational?.IndexOf('+', StringComparison.Ordinal) ?? -1;
        // The suffix is everything after the first '+'. With no '+' it is empty and fails
        // IsCommit, so Commit returns null.
        var suffix = plus < 0 ? string.Empty : informational![(plus + 1)..];

        return IsCommit(suffix) ? suffix : null;
    }

    /// <summary>
    /// Each name returned here must also appear in _systems, or ReadBody rejects the report.
    /// </summary>
    private static string OperatingSystemName() =>
        OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "macos" : OperatingSystem.IsLinux() ? "linux" : "other";

    /// <summary>
    /// Likewise for _architectures; any other architecture is reported as "other".
    /// </summary>
    private static string ArchitectureName() => RuntimeInformation.ProcessArchitecture switch
    {
        Architecture.X64 => "x64",
        Architecture.Arm64 => "arm64",
        Architecture.X86 => "x86",
        Architecture.Arm => "arm",
        _ => "other",
    };

    // Two numbers where the build is absent, three otherwise, nothing padded out.
    private static string Numbers(Version version) =>
        version.Build < 0
            ? string.Create(CultureInfo.InvariantCulture, $"{version.Major}.{version.Minor}")
            : string.Create(CultureInfo.InvariantCulture, $"{version.Major}.{version.Minor}.{version.Build}");

    /// <summary>
    /// Holds one report without its count. Write takes the count separately, so the same body can
    /// be written with the real count, with 0 for the identity, and with int.MaxValue for sizing.
    /// </summary>
    private sealed record ReportBody(
        string Kind,
        string? Site,
        string Version,
        string? Build,
        string Os,
        string OsVersion,
        string Arch,
        string Runtime,
        string? Uptime,
        string? Screen,
        DateOnly OccurredOn,
        ErrorBody? Exception);

    /// <summary>
    /// A class with a settable Omitted and a mutable Frames list, because DropLastFrame trims an
    /// already built error in place.
    /// </summary>
    private sealed class ErrorBody(string type, int hresult, int omitted, List<FrameBody> frames, List<ErrorBody>? inner)
    {
        public string Type { get; } = type;

        public int HResult { get; } = hresult;

        public int Omitted { get; set; } = omitted;

        public List<FrameBody> Frames { get; } = frames;

        public List<ErrorBody>? Inner { get; } = inner;
    }

    /// <summary>
    /// Offset is the IL offset, -1 when unknown.
    /// </summary>
    private sealed record FrameBody(string Assembly, string Type, string Method, int Offset);
}

/*
 * What reading a command-line link found, and what changing it did: the state with the program
 * and version a qualelia link names, and the outcome with the refusal or reason behind it.
 */
using Qualelia.Infrastructure;

namespace Qualelia.Core.Linking;

/// <summary>What stands at a link's path.</summary>
/// <param name="Program">The program a qualelia link starts; null for anything else.</param>
/// <param name="Version">The version the link was written by, where it says.</param>
public sealed record CliLinkStatus(CliLinkState State, string? Program = null, SemanticVersion? Version = null);

/// <summary>What changing a link did.</summary>
public sealed record CliLinkResult(CliLinkOutcome Outcome, CliLinkRefusal? Refusal = null, string? Reason = null);

/// <summary>The program a command link starts, and whether it is an AppImage's.</summary>
public sealed record CliTarget(string Program, bool ThroughAppImage);

using System;

namespace Qualelia.Core.CrashReports;

/// <summary>
/// What was happening when it went wrong: how long the program had been running and what was
/// showing, where those are known. Both are optional on purpose — a crash can happen before
/// anything has been said about either.
/// </summary>
public sealed record CrashContext(DateTimeOffset At, TimeSpan? Uptime, string? Screen);

using System;

namespace Qualelia.Core;

/// <summary>
///     The identity of a vault file: its path with its size and modification time.
/// </summary>
public sealed record VaultFileFacts(string Path, long Length, DateTimeOffset ModifiedAt);

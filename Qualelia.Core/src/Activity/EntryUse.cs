namespace Qualelia.Core.Activity;

/// <summary>An entry's use while the vault stays unlocked: its state and when it was last used.</summary>
/// <remarks>
/// <see cref="LastUsed"/> is null where the entry was not used.
/// </remarks>
public sealed record EntryUse(EntryUseState State, DateTimeOffset? LastUsed);

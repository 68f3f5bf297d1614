/*
 * Replaces an entry's password with a generated one and finds when the password last changed.
 * Rotate checks for a reserved folder and then for the current entry before anything is generated.
 * LastRotated reads the entry's times, current state and history, then walks the history comparing
 * each kept password with the current one.
 */
namespace Qualelia.Core;

/// <summary>Rotating an entry's secret, and measuring time since it last changed.</summary>
public static class EntryRotation
{
    /// <summary>
    /// Replaces an entry's password with one generated from a recipe.
    /// </summary>
    public static RotateOutcome Rotate(Vault vault, EntryName name, SecretRecipe recipe)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(name);

        if (ReservedGroups.IsReserved(name.GroupPath)) return RotateOutcome.Reserved;

        VaultEntry? entry = vault.Find(name);
        if (entry is null) return RotateOutcome.NotFound;

        // The generated secret lives in a buffer that is released on leaving this scope.
        using SecretBuffer password = new();
        PasswordGenerator.Append(recipe, password);
        // An update the vault refuses also reports NotFound.
        return vault.UpdateEntry(name, entry with { Password = new(password.Value) })
            ? RotateOutcome.Rotated : RotateOutcome.NotFound;
    }

    /// <summary>
    /// The moment the secret last actually changed, as far back as the entry's own history reaches.
    /// </summary>
    /// <remarks>
    /// A source that records times records them for the metadata, and an edit of a URL or a note must
    /// not move a secret's age: the clock a lifecycle reads is the password's, or an entry whose
    /// username someone corrects reads rotated, and a timer measures the wrong thing forever.
    /// </remarks>
    public static DateTimeOffset? LastRotated(Vault vault, EntryName name)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(name);

        // If any of the three reads comes back null, the result is null rather than a partial
        // answer.
        if (vault.ReadTimes(name) is not { } times
            || vault.Find(name) is not { } entry
            || vault.ReadHistory(name) is not { } history)
            return null;

        // Walked newest first: the secret changed the moment leading to the first state that held a
        // different one, and a state's modification time is when it began.
        DateTimeOffset began = times.Modified;
        // Example: the current password is P, last modified at T3, and the history is [T2 holding
        // P, T1 holding Q]. The T2 state matches, so began becomes T2; the T1 state differs, so T2
        // is returned.
        foreach (EntryRevision revision in history)
        {
            if (!string.Equals(revision.Fields.Password, entry.Password, StringComparison.Ordinal))
                return began;
            // SpecifyKind relabels without converting, so ModifiedUtc must already hold UTC.
            began = new DateTimeOffset(DateTime.SpecifyKind(revision.ModifiedUtc, DateTimeKind.Utc));
        }
        // Either every kept state held the same password or there was no history, so the password
        // dates from the entry's creation.
        return times.Created;
    }
}

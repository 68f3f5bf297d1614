/*
 * What a write through the session came back with: how it ended, the value the edit returned, and
 * the reason when it failed. Problem turns the outcome into the sentence the screens show, or null
 * when the write saved.
 */
namespace Qualelia.App.Session;

/// <summary>How one write through the session ended, and what the edit returned.</summary>
internal sealed record WriteResult<T>(WriteOutcome Outcome, T Value, string? Reason = null)
{
    /// <summary>
    /// Null when saved; otherwise what to tell the person, ending with what to do
    /// (<paramref name="again"/>, e.g. "add it again").
    /// </summary>
    internal string? Problem(string again) => Outcome switch
    {
        WriteOutcome.Saved => null,
        WriteOutcome.NothingToSave => "Nothing changed, so nothing was saved.",
        WriteOutcome.Locked => $"The vault locked before this was saved. Unlock it and {again}.",
        WriteOutcome.ChangedOnDisk => $"Another program changed the vault file, so this was not saved. Reload it and {again}.",
        _ => $"This was not saved{(Reason is null ? "" : ": " + Reason.TrimEnd('.'))}. {char.ToUpperInvariant(again[0])}{again[1..]}.",
    };
}

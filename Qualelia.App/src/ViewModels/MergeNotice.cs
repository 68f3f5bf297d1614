/*
 * Builds the sentences a user reads after qualelia merges their unsaved changes with another
 * program's save. Saved starts with a fixed opening sentence. It then appends the clause from
 * Carried and the reconciliation sentences from Attention, naming at most Named of them before
 * counting the rest. Refused leaves the wording to VaultMergeSave. NamesAConflict checks the same
 * four report lists that Attention walks, so a caller can tell beforehand whether Saved will say
 * more than which changes were carried. Entry and group names go through ApprovalPrompt.Shown or a
 * display sanitizer, never in raw form.
 */
using System.Text;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Approval;

namespace Qualelia.App.ViewModels;

/// <summary>
/// The sentences that tell what a merge with another program's save settled: the changes carried into the
/// save, each reconciliation it made, or why it was refused. Every entry is named through
/// <see cref="ApprovalPrompt.Shown"/>.
/// </summary>
internal static class MergeNotice
{
  /// <summary>The most attention items one sentence names before it says how many remain beside them.</summary>
  private const int Named = 3;

  /// <summary>The sentence for a merge that saved: the changes carried into the save, then the first
  /// reconciliations and how many more there were.</summary>
  internal static string Saved(string vault, MergeResult merged)
  {
    ArgumentNullException.ThrowIfNull(merged);
    StringBuilder sentence = new(
      "Another program saved " + vault + ", and qualelia merged it with your changes and saved.");
    // Carried returns either an empty string or a clause that starts with a space, so it can
    // follow the opening sentence's period directly.
    sentence.Append(Carried(merged.Carried));
    var report = merged.Report;
    // With no report, the sentence ends after the carried clause and names no reconciliations.
    if (report is null)
    {
      return sentence.ToString();
    }

    // Attention is lazy, so the list is built once here. That way the total is known while only
    // the first Named sentences are written.
    var attention = Attention(report).ToList();
    foreach (var item in attention.Take(Named))
    {
      sentence.Append(' ').Append(item);
    }
    // For example, five reconciliations write three sentences and leave remaining at 2, adding " 2
    // more were merged the same way." Three or fewer give zero or less, and nothing is added.
    var remaining = attention.Count - Named;
    if (remaining > 0)
    {
      sentence.Append(remaining == 1
        ? " One more was merged the same way."
        : FormattableString.Invariant($" {remaining} more were merged the same way."));
    }
    return sentence.ToString();
  }

  /// <summary>Whether a saved merge names anything beyond the carried changes: a conflict, an item both
  /// sides changed, an entry one side deleted after the other changed it, or a group both renamed.</summary>
  internal static bool NamesAConflict(MergeResult merged) =>
    merged?.Report is VaultMergeReport report &&
    report.Conflicts.Count + report.Combined.Count + report.Kept.Count + report.RenamedGroups.Count > 0;

  /// <summary>The sentence for a merge qualelia refused, worded by <see cref="VaultMergeSave"/> from the
  /// refusal's outcome and reason.</summary>
  internal static string Refused(MergeResult refused)
  {
    ArgumentNullException.ThrowIfNull(refused);
    return VaultMergeSave.Refusal(refused.Outcome, refused.Reason);
  }

  /// <summary>The clause naming the carried changes that were saved; entries in reserved groups are named
  /// together as qualelia's own records.</summary>
  private static string Carried(IReadOnlyList<EntryName> carried)
  {
    // Entries in reserved groups are never named one by one. They only add the single phrase
    // "qualelia's own records" further down.
    var shown = carried.Where(name => !ReservedGroups.IsReserved(name.GroupPath)).ToList();
    var names = shown.Take(Named).Select(ApprovalPrompt.Shown).ToList();
    // Five shown entries name three and add "2 more items". Exactly four name three and add "1
    // more item".
    if (shown.Count > Named)
    {
      names.Add(shown.Count == Named + 1
        ? "1 more item"
        : FormattableString.Invariant($"{shown.Count - Named} more items"));
    }
    if (carried.Count > shown.Count)
    {
      names.Add("qualelia's own records");
    }
    // The singular wording needs one real entry. If the only name is "qualelia's own records",
    // shown is 0 and the plural "Your changes to qualelia's own records are saved." is used
    // instead. An empty list returns before Listed, which would fail on zero names.
    return names.Count switch
    {
      0 => string.Empty,
      1 when shown.Count == 1 => " Your change to " + names[0] + " is saved.",
      _ => " Your changes to " + Listed(names) + " are saved.",
    };
  }

  /// <summary>Each reconciliation the merge made, as its own sentence: conflicts, items both sides changed,
  /// entries one side deleted after the other changed them, and groups both sides renamed. Every name goes
  /// through a display sanitizer, never its raw form.</summary>
  private static IEnumerable<string> Attention(VaultMergeReport report)
  {
    // The sentences come in this order: conflicts, items both sides changed, kept deletions,
    // renamed groups. So when there are more than Named, the later kinds are the ones folded into
    // the closing count.
    foreach (var conflict in report.Conflicts)
    {
      var name = ApprovalPrompt.Shown(conflict.Item);
      // OpenCopyCurrent decides which side's version the sentence calls current and which it says
      // is in history.
      yield return conflict.OpenCopyCurrent
        ? "You and the other program both changed " + name + ". Your version is current; the other program's is in its history."
        : "You and the other program both changed " + name + ". The other program's version is current; yours is in its history.";
    }
    foreach (var item in report.Combined)
    {
      yield return "You and the other program both changed " + ApprovalPrompt.Shown(item) + ". qualelia kept each change, and where you both changed one field the newer value is current and the other is in its history.";
    }
    foreach (var entry in report.Kept)
    {
      var name = ApprovalPrompt.Shown(entry.Item);
      // DeletedInFile picks whether the other program or the user did the deleting. Recycled picks
      // between "in Trash" and "kept", which gives four distinct sentences.
      yield return (entry.DeletedInFile, entry.Recycled) switch
      {
        (true, true) => "The other program deleted " + name + " after you changed it here. It is in Trash with your change.",
        (true, false) => "The other program deleted " + name + " after you changed it here. qualelia kept it with your change.",
        (false, true) => "You deleted " + name + " after the other program changed it. It is in Trash with that change.",
        (false, false) => "You deleted " + name + " after the other program changed it. qualelia kept it with that change.",
      };
    }
    foreach (var group in report.RenamedGroups)
    {
      // The group path is cleaned with EntryNameSanitizer.SanitizePath. The lost name is a plain
      // string, so it goes through the local Shown helper instead.
      yield return "You and the other program both renamed the group " +
                   EntryNameSanitizer.SanitizePath(group.GroupPath).Text +
                   "; the name " + Shown(group.LostName) + " was not kept.";
    }
    static string Shown(string name) => DisplayTextSanitizer.Sanitize(name).Text;
  }

  /// <summary>
  /// Names are joined with commas and a final "and", without a serial comma. For example, three
  /// names give "a, b and c", and two give "a and b".
  /// </summary>
  private static string Listed(List<string> names) => names.Count switch
  {
    1 => names[0],
    _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
  };
}

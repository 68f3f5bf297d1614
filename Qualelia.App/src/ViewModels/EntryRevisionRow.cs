/*
 * Builds one row per stored version of an entry, for a history list. Each row keeps that version's
 * title, username, URL, notes, custom field names and tags, but only the length of its password.
 * It works out what changed by comparing those against the owner's `Current` entry each time a
 * property is read. Copying, revealing and concealing the password are all handed back to the
 * owner, so the row never holds the secret itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.App.Globalization;
using Qualelia.App.Resources;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

// One version of an entry as the vault stored it - what its title was then, and
// whether changing it changed the password.
internal sealed class EntryRevisionRow : ObservableObject, IRevealSource
{
    /// <summary>
    /// The owner supplies `Current` for every comparison and performs copy, reveal and conceal on
    /// the row's behalf.
    /// </summary>
    private readonly EntryHistoryViewModel _owner;

    // What that version held, measured against the entry as it is now.
    private readonly string _username,
        _url,
        _notes;

    private readonly IReadOnlyList<(string Name, bool IsProtected)> _fields;
    private readonly IReadOnlyList<string> _tags;

    /// <summary>
    /// The caller decides `passwordDiffers`, because the row keeps no password to compare.
    /// </summary>
    internal EntryRevisionRow(EntryHistoryViewModel owner, EntryRevision revision,
        bool passwordDiffers)
    {
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(revision);

        _owner = owner;
        Index = revision.Index;
        ModifiedUtc = revision.ModifiedUtc;
        Title = revision.Fields.Title;
        // Only the length is kept. It drives `HasPassword`, the mask, and whether the copy command
        // can run.
        MaskedLength = revision.Fields.Password.Length;
        PasswordDiffers = passwordDiffers;
        _username = revision.Fields.Username;
        _url = revision.Fields.Url;
        _notes = revision.Fields.Notes;

        var fields = new List<(string, bool)>();
        // Each field is kept as a name plus protected flag, in the revision's order, because
        // `FieldNamesDiffer` compares the sequences in order.
        fields.AddRange(revision.CustomFields.Select(static field => (field.Name, field.IsProtected)));
        _fields = fields;
        _tags = revision.Tags.ToArray();

        // Both summaries are built once here from the snapshots taken above.
        FieldsSummary = Describe(_fields);
        TagsSummary = Describe(_tags);

        // The command is enabled only when this version had a password. `MaskedLength` never
        // changes, so that answer never changes either.
        CopyPasswordCommand = new AsyncRelayCommand(
            () => _owner.Copy(this),
            () => MaskedLength > 0);
    }

    internal int Index { get; }
    internal DateTime ModifiedUtc { get; }
    internal string Title { get; }

    /// <summary>When it was changed - down to the second, since several can land in the same minute.</summary>
    internal string When =>
        PersonTime.MomentWithSeconds(new DateTimeOffset(DateTime.SpecifyKind(ModifiedUtc, DateTimeKind.Utc))
            .ToLocalTime());

    // Titles, usernames and notes are sanitised at the point of use.
    internal string DisplayTitle => EntryNameSanitizer.Sanitize(Title, EntryNameSanitizer.MaximumLength).Text;

    // A row is announced as its time, then its title.
    public override string ToString() => When + ", " + DisplayTitle;

    internal string DisplayUsername =>
        Qualelia.Core.DisplayTextSanitizer.Sanitize(_username, Qualelia.Core.DisplayTextSanitizer.MaximumLength).Text;

    internal string DisplayUrl =>
        Qualelia.Core.DisplayTextSanitizer.Sanitize(_url, Qualelia.Core.DisplayTextSanitizer.MaximumLength).Text;

    internal string DisplayNotes =>
        Qualelia.Core.DisplayTextSanitizer.Sanitize(_notes, 8192).Text;

    /// <summary>
    /// The title is compared after sanitising on both sides. The username, URL and notes are
    /// compared raw.
    /// </summary>
    internal bool TitleDiffers =>
        !string.Equals(DisplayTitle, _owner.Current.DisplayTitle, StringComparison.Ordinal);

    internal bool PasswordDiffers { get; }
    internal bool HasPassword => MaskedLength > 0;

    internal bool UsernameDiffers =>
        !string.Equals(_username, _owner.Current.Username, StringComparison.Ordinal);

    internal bool UrlDiffers =>
        !string.Equals(_url, _owner.Current.Url, StringComparison.Ordinal);

    internal bool NotesDiffer =>
        !string.Equals(_notes, _owner.Current.Notes, StringComparison.Ordinal);

    /// <summary>
    /// Order and the protected flag both count, so reordering the same fields, or protecting one,
    /// marks this version as changed.
    /// </summary>
    internal bool FieldNamesDiffer =>
        !_fields.SequenceEqual(_owner.Current.Fields.Select(static row => (row.Name, row.IsProtected)));

    /// <summary>
    /// The comparison is ordinal and order-sensitive: the same tags in another order count as a
    /// change.
    /// </summary>
    internal bool TagsDiffer =>
        !_tags.SequenceEqual(_owner.Current.Tags.Select(static chip => chip.Tag), StringComparer.Ordinal);

    /// <summary>What this version changed, to be read out as one connected line.</summary>
    internal string Changes => string.Join(", ", new (bool, string)[]
    {
        (TitleDiffers, Strings.Title),
        (PasswordDiffers, Strings.Password),
        (UsernameDiffers, Strings.Username),
        (UrlDiffers, Strings.URL),
        (NotesDiffer, Strings.Notes),
        (FieldNamesDiffer, Strings.CustomFields),
        (TagsDiffer, Strings.Tags),
    }.Where(static part => part.Item1).Select(static part => part.Item2));

    internal string FieldsSummary { get; }
    internal string TagsSummary { get; }

    /// <summary>
    /// For example, [("pin", true), ("site", false)] gives "pin (protected), site". An empty list
    /// gives "".
    /// </summary>
    internal static string Describe(System.Collections.Generic.IEnumerable<(string Name, bool IsProtected)> fields) =>
        string.Join(", ", fields.Select(static field =>
            Qualelia.Core.EntryNameSanitizer.Sanitize(field.Name, Qualelia.Core.EntryNameSanitizer.MaximumLength).Text + (field.IsProtected ? " (protected)" : string.Empty)));

    internal static string Describe(
        System.Collections.Generic.IEnumerable<string> tags) =>
        string.Join(", ", tags.Select(static tag =>
            Qualelia.Core.EntryNameSanitizer.Sanitize(tag, Qualelia.Core.EntryNameSanitizer.MaximumLength).Text));

    // The real length of this version's password; the mask drawn for it is capped.
    public int MaskedLength { get; }
    /// <summary>
    /// The mask is capped at 24 dots. A 40-character password draws 24, and an empty one draws
    /// nothing.
    /// </summary>
    internal string PasswordMask => new('•', Math.Min(MaskedLength, 24));
    internal string Subject => "the password from " + When;

    internal AsyncRelayCommand CopyPasswordCommand { get; }

    /// <summary>
    /// Both calls go to the owner with this row, so the owner decides what is shown and when it is
    /// hidden.
    /// </summary>
    public string Reveal() => _owner.Reveal(this);
    public void Conceal() => _owner.Conceal(this);
}

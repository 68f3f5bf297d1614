using Qualelia.Core.Totp;

namespace Qualelia.Core.AutoType;

/// <summary>The keystrokes one Auto-Type of one item resolves to.</summary>
/// <remarks>The whole of it is resolved before a single key is sent, so a field that can't be filled
/// refuses the whole plan.</remarks>
public sealed class AutoTypePlan : IDisposable
{
    /// <summary>
    /// Starts with a space because Refused appends it straight after the sentence's closing period.
    /// </summary>
    private const string Edit = " Edit the item so qualelia can fill it in.";
    /// <summary>
    /// Stripped from a fill refusal that begins with it, since Subject already ends in "holds".
    /// </summary>
    private const string Holds = "holds ";
    private const string SequenceHolds = "its Auto-Type sequence holds ";

    private List<AutoTypeStep> _steps = [];
    /// <summary>
    /// Read by the first TOTP placeholder and shared by every code step of the plan; Dispose
    /// releases it.
    /// </summary>
    private TotpSpec? _totp;

    private AutoTypePlan(string? sequence, AutoTypeChoice? choice, bool expired, string? refusal)
    {
        Sequence = sequence;
        Source = choice?.Source;
        Association = choice?.Association;
        // With no choice, as when Auto-Type is off, the unmatched patterns are an empty list
        // rather than null.
        UnmatchedPatterns = choice?.Unmatched ?? [];
        Expired = expired;
        Refusal = refusal;
    }

    /// <summary>The default gap between keystrokes.</summary>
    /// <remarks>Twenty-five milliseconds.</remarks>
    public static readonly TimeSpan DefaultKeyDelay = TimeSpan.FromMilliseconds(25);

    /// <summary>Gets the sequence the plan was read from, before any placeholder in it has been filled.</summary>
    public string? Sequence { get; }

    /// <summary>Gets where the association the plan resolved to came from, or null where there is none.</summary>
    public AutoTypeSource? Source { get; }

    /// <summary>Gets which association the plan resolved to, or null where there is none.</summary>
    public int? Association { get; }

    /// <summary>Gets the patterns that did not produce the plan's sequence.</summary>
    public IReadOnlyList<string> UnmatchedPatterns { get; }

    /// <summary>Gets a value indicating whether the item's own expiry has passed.</summary>
    public bool Expired { get; }

    /// <summary>Gets why the plan is unusable, or null where it is not.</summary>
    /// <remarks>One message, already worded for the user.</remarks>
    public string? Refusal { get; private set; }

    /// <summary>Gets the keystrokes, in the order they are sent.</summary>
    public IReadOnlyList<AutoTypeStep> Steps => _steps;

    /// <summary>Gets a value indicating whether every placeholder resolved.</summary>
    public bool CanType => Refusal is null;

    /// <summary>Summarises the plan without exposing a keystroke's value.</summary>
    public override string ToString() => Refusal is null
        ? $"Auto-Type plan of {_steps.Count} steps"
        : "Auto-Type plan refused";

    /// <summary>Releases the TOTP the plan read and drops its steps.</summary>
    public void Dispose()
    {
        // A second call finds _totp null and leaves the steps empty.
        _totp?.Dispose();
        _totp = null;
        _steps = [];
    }

    /// <summary>
    /// Null settings, title or item throw; nothing is typed here, the plan is only worked out.
    /// </summary>
    internal static AutoTypePlan Resolve(AutoTypeSettings settings, string title, DateTimeOffset now, AutoTypeItem item, TimeSpan timeout)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(title);
        ArgumentNullException.ThrowIfNull(item);

        // An expiry at exactly now counts as passed; expiry is only reported and never refuses the
        // plan by itself.
        var expired = settings.Expires is { } at && at <= now;
        if (settings.Off is { } refusal)
        {
            // The settings' refusal is returned as worded, not passed through Refused, and no
            // sequence is chosen or read.
            return new AutoTypePlan(null, null, expired, refusal);
        }

        AutoTypeChoice chosen = settings.Choose(title, item.Fill, timeout);
        const string Obfuscated = "its Auto-Type asks for KeePass's two-channel obfuscation, which qualelia does not use";
        SequenceReading read = AutoTypeSequence.Read(chosen.Sequence);
        string? sentenced = settings.Obfuscated
            ? Refused(Obfuscated)
            : read.Refusal is null ? null : Refused($"its Auto-Type sequence {read.Refusal}");
        // The chosen sequence and association are recorded even on a refusal, so a caller can
        // still show what was picked.
        var resolved = new AutoTypePlan(chosen.Sequence, chosen, expired, sentenced);
        if (sentenced is null)
        {
            resolved.Build(read.Tokens, item);
        }

        return resolved;
    }

    private void Build(IReadOnlyList<SequenceToken> tokens, AutoTypeItem item)
    {
        foreach (SequenceToken token in tokens)
        {
            // A token kind not listed adds no step and is not a refusal.
            string? refusal = token switch
            {
                KeyToken press => Add(new AutoTypePress(press.Key, press.Modifiers), press.Count),
                CharacterToken character => Add(new AutoTypeCharacter(character.Character, character.Modifiers), character.Count),
                FieldToken field => AddField(field, item),
                TotpToken totp => AddCode(totp, item),
                PauseToken pause => Add(new AutoTypePause(TimeSpan.FromMilliseconds(pause.Milliseconds)), 1),
                KeyDelayToken delay => Add(new AutoTypeKeyDelay(TimeSpan.FromMilliseconds(delay.Milliseconds)), 1),
                ClearFieldToken => Add(new AutoTypeClearField(), 1),
                _ => null,
            };
            // Every token writes Refusal, but only a non-null one stops the loop, so a completed
            // build ends with Refusal null.
            Refusal = refusal;
            if (Refusal is not null)
            {
                // Dispose empties the steps and releases any TOTP already read, so a refused plan
                // exposes no partial keystrokes.
                Dispose();
                return;
            }
        }
    }

    private string? Add(AutoTypeStep step, int times)
    {
        // The same step instance is added the given number of times: a count of 3 gives three
        // references to one object, 0 adds nothing, and a negative count makes Enumerable.Repeat
        // throw.
        _steps.AddRange(Enumerable.Repeat(step, times));
        return null;
    }

    private string? AddField(FieldToken token, AutoTypeItem item)
    {
        // A field name with braces, or the field a TOTP is read from, is never typed as a field.
        bool decoy = token.Field.AsSpan().IndexOfAny('{', '}') >= 0 || TotpSpec.IsSourceField(token.Field);
        // A decoy field is refused even when the item holds it; the message then says the field is
        // never typed, and otherwise says the item has no such field.
        if (decoy || item.Read(token.Field) is not { } value)
        {
            return Refused(SequenceHolds + AutoTypeSequence.Shown(token.Written)
                + (decoy && item.Has(token.Field) ? ", which names a field qualelia never types" : ", which names no field of its item"));
        }

        // The value goes through the item's placeholder filling; a null Value means filling failed
        // and Refusal carries why.
        PlaceholderFill filled = item.Fill(value);
        if (filled.Value is not { } text)
        {
            string reason = filled.Refusal!;
            // A fill reason starting "holds " loses that word, so the sentence reads "its password
            // holds X" rather than "holds holds X", and Edit follows it.
            return Refused(Subject(token.Field) + " " + (reason.StartsWith(Holds, StringComparison.Ordinal) ? reason[Holds.Length..] : reason), Edit);
        }

        // Checked after filling, so a control character a placeholder produced is refused as well
        // as one stored in the field.
        if (text.Any(char.IsControl))
        {
            return Refused(Subject(token.Field) + " a control character, such as a line break or a tab, "
                + "and qualelia types those keys only from the sequence");
        }

        // An empty value adds no step and is not a refusal.
        return text.Length > 0 && Add(new AutoTypeText(text), 1) is { } overflow ? overflow : null;
    }

    private string? AddCode(TotpToken token, AutoTypeItem item)
    {
        // Read once per plan; a second placeholder reuses what the first one read.
        if (_totp is null)
        {
            // A null spec with a null refusal means the item has no TOTP; with a refusal it has
            // one that can't be computed, and that reason follows the sentence.
            _totp = item.ReadTotp(out string? refusal);
            if (_totp is null)
            {
                return refusal is null
                    ? Refused(SequenceHolds + AutoTypeSequence.Shown(token.Written) + ", and the item has no TOTP")
                    : Refused(SequenceHolds + AutoTypeSequence.Shown(token.Written) + ", and qualelia can't compute the item's TOTP code", " " + refusal);
            }
        }

        // The step holds the spec rather than a code, so the code is generated only when it is
        // typed.
        return Add(new AutoTypeCode(_totp), 1);
    }

    /// <summary>
    /// Known fields get fixed wording, with "hold" for notes; any other name goes through
    /// EntryNameSanitizer with a limit of 128 before it appears in the message.
    /// </summary>
    private static string Subject(string field) => field switch
    {
        "Password" => "its password holds",
        "UserName" => "its username holds",
        "URL" => "its URL holds",
        "Title" => "its title holds",
        "Notes" => "its notes hold",
        _ => "its field " + EntryNameSanitizer.Sanitize(field, EntryNameSanitizer.MaximumLength).Text + " holds",
    };

    /// <summary>
    /// Refused("x", Edit) gives "qualelia can't type this item: x. Edit the item so qualelia can
    /// fill it in."
    /// </summary>
    private static string Refused(string reason, string ending = "") =>
        "qualelia can't type this item: " + reason + "." + ending;
}

/// <summary>
/// Forwards each call to the delegate given at construction, so the plan reaches an item only
/// through these four functions.
/// </summary>
internal sealed class AutoTypeItem(
    Func<string, bool> has,
    Func<string, string?> read,
    Func<string, PlaceholderFill> fill,
    TotpReader totp)
{
    internal bool Has(string field) => has(field);

    internal string? Read(string field) => read(field);

    internal PlaceholderFill Fill(string value) => fill(value);

    internal TotpSpec? ReadTotp(out string? refusal) => totp(out refusal);
}

/// <summary>One step of an Auto-Type plan.</summary>
public abstract class AutoTypeStep
{
    /// <summary>
    /// private protected lets only classes in this assembly derive, so the step kinds are the ones
    /// declared here.
    /// </summary>
    private protected AutoTypeStep()
    {
    }
}

/// <summary>A key the keyboard answers to, with the modifiers it goes down under.</summary>
public sealed class AutoTypePress : AutoTypeStep
{
    internal AutoTypePress(AutoTypeKey key, AutoTypeModifiers modifiers)
    {
        Key = key;
        Modifiers = modifiers;
    }

    /// <summary>Gets the key.</summary>
    public AutoTypeKey Key { get; }

    /// <summary>Gets the modifiers held while it is struck.</summary>
    public AutoTypeModifiers Modifiers { get; }

    /// <summary>Renders the key with the modifiers held for it.</summary>
    public override string ToString() => Modifiers is AutoTypeModifiers.None ? Key.ToString()
        : Modifiers.ToString().Replace(", ", "+", StringComparison.Ordinal) + "+" + Key;
}

/// <summary>A character sent as a literal.</summary>
public sealed class AutoTypeCharacter : AutoTypeStep
{
    internal AutoTypeCharacter(string character, AutoTypeModifiers modifiers)
    {
        Character = character;
        Modifiers = modifiers;
    }

    /// <summary>Gets the character.</summary>
    public string Character { get; }

    /// <summary>Gets the modifiers held while it is sent.</summary>
    public AutoTypeModifiers Modifiers { get; }

    /// <summary>Renders it naming no character.</summary>
    public override string ToString() => "a character";
}

/// <summary>Text to type, kept as one step rather than split per character.</summary>
public sealed class AutoTypeText : AutoTypeStep
{
    internal AutoTypeText(string text)
    {
        Text = text;
    }

    /// <summary>Gets the text.</summary>
    public string Text { get; }

    /// <summary>Renders it naming nothing, since what a window receives is a secret.</summary>
    public override string ToString() => "a field's text";
}

/// <summary>The TOTP code, generated at the time it is typed.</summary>
public sealed class AutoTypeCode : AutoTypeStep
{
    private readonly TotpSpec _totp;

    internal AutoTypeCode(TotpSpec totp) => _totp = totp;

    /// <summary>Generates the code for the moment of typing it.</summary>
    /// <param name="clock">The clock the period is measured on.</param>
    /// <returns>The code.</returns>
    public string Code(TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(clock);
        // Each call asks the shared spec for a code on the given clock, so the code matches the
        // moment of typing, not of resolving.
        return _totp.Code(clock).Value;
    }

    /// <summary>Renders it naming no code, since a code is a secret.</summary>
    public override string ToString() => "the TOTP code";
}

/// <summary>A pause the sequence asked for.</summary>
public sealed class AutoTypePause : AutoTypeStep
{
    internal AutoTypePause(TimeSpan duration)
    {
        Duration = duration;
    }

    /// <summary>Gets how long the stop is held.</summary>
    public TimeSpan Duration { get; }

    /// <summary>Renders it naming its length, which is what the sequence already wrote.</summary>
    public override string ToString() => $"pause {Duration.TotalMilliseconds} ms";
}

/// <summary>The gap kept clear between keystrokes from here on, until another one replaces it.</summary>
public sealed class AutoTypeKeyDelay : AutoTypeStep
{
    internal AutoTypeKeyDelay(TimeSpan delay)
    {
        Delay = delay;
    }

    /// <summary>Gets the gap.</summary>
    public TimeSpan Delay { get; }

    /// <summary>Renders it naming its length, which is what the sequence already wrote.</summary>
    public override string ToString() => $"{Delay.TotalMilliseconds} ms between keys";
}

/// <summary>Empty whatever the field already holds before typing into it.</summary>
public sealed class AutoTypeClearField : AutoTypeStep
{
    internal AutoTypeClearField()
    {
    }

    /// <summary>Renders it naming nothing.</summary>
    public override string ToString() => "clear the field";
}

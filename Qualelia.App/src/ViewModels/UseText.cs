/*
 * Turns entry, share, sign-in, environment and key-derivation facts into localized sentences for
 * the view models. Every method is stateless: it picks a resource string from Strings and fills
 * its slots with string.Format under the current culture. Some methods also pick a wording from a
 * count, such as singular or plural, or from a span of time, such as minutes, hours or days.
 * Instants are turned to local time before PersonTime words them. Names that came from elsewhere
 * pass through EntryNameSanitizer before they are shown. Several methods call each other:
 * ShareExpiresIn and ShareTerms share ShareTimeLeft, and LastUsed and Lines share Ago.
 */
using Qualelia.App.Globalization;
using Qualelia.App.Resources;
using Qualelia.Core;
using Qualelia.Core.Activity;
using Qualelia.Core.Sharing;

namespace Qualelia.App.ViewModels;

/// <summary>Plain words from the entry inspector, for the people who keep passwords.</summary>
/// <remarks>Culture-specific presentation belongs in the App, not in the Core.</remarks>
internal static class UseText
{
    /// <summary>
    /// Upper bound on the number of lines Lines returns, so the Access section stays short however
    /// many computers are connected.
    /// </summary>
    internal const int MaximumLines = 5;

    /// <summary>
    /// The state is checked before the timestamp, so an entry that is held open reads as in use
    /// even when it also has a last-used time. With no time at all it reads as never, and otherwise
    /// it reads as a relative age from Ago.
    /// </summary>
    internal static string LastUsed(EntryUse use, DateTimeOffset now)
    {
        // A null use throws here, before its State is read.
        ArgumentNullException.ThrowIfNull(use);

        if (use.State is EntryUseState.InUse)
            return Strings.TimeInUse;
        // The property pattern both tests for a value and unwraps the nullable into at in one
        // step.
        if (use.LastUsed is not { } at)
            return Strings.TimeNever;

        return Ago(at, now);
    }

    internal static string Changed(DateTimeOffset at)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ChangedValue, PersonTime.Moment(at.ToLocalTime()));

    internal static string Wants(string who, string what)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.WantsValue, who, what);

    internal static string GoesIn(string path)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.GoesInValue, path);

    internal static string WhenAsks(string agent)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.WhenValueAsks, agent);

    internal static string VaultsCanReach(string tool)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.VaultsValueCanReach, tool);

    /// <summary>
    /// The label is itself the format string, so the caller must pass a resource with a {0} slot
    /// for the version.
    /// </summary>
    internal static string Version(string label, string version)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, label, version);

    /// <summary>"{0} (vault default)", What an entry takes when the group says nothing about it.</summary>
    internal static string Default(string entry)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueDefault, entry);

    /// <summary>
    /// Fills the tool setup prompt with the client identifier exactly as given.
    /// </summary>
    internal static string SetupPromptFor(string clientId)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.SetupPromptForToolValue, clientId);

    internal static string FragileKeyFile(string name)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.FragileKeyFileWarningValue, name);

    /// <summary>
    /// Describes the derivation twice, first as it is now and then its Strengthened form, so one
    /// sentence shows the before and after.
    /// </summary>
    internal static string KeyDerivationNowAndAfter(VaultKeyDerivation now)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.KeyDerivationNowAndAfterValue, Described(now), Described(now.Strengthened));

    /// <summary>
    /// Only AesKdf is shown by its name alone. Every other function also shows memory and
    /// iterations, and memory is divided by 1,048,576: for example, 67,108,864 gives 64.
    /// </summary>
    private static string Described(VaultKeyDerivation derivation)
        => derivation.Function is not KeyDerivationFunction.AesKdf
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.KeyDerivationArgon2Value,
                derivation.Name, derivation.Memory / (1024 * 1024), derivation.Iterations)
            : derivation.Name;

    internal static string KeysInNotes(int count, string item)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.NKeysInTheNotesOfValue, count, item);

    internal static string ShareFromHost(string host)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareFromHostValue, host);

    // The consequence label of the most intrusive action each Access card
    // offers: the card says what applying it will do before the user
    // reaches the modal.

    internal static string ShareReplaces(string field)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareReplacesValue, field);

    /// <summary>
    /// More than one opening left gives the counted wording, so 3 reads "3 more times". Exactly
    /// one, zero or a negative count all give the once wording.
    /// </summary>
    internal static string ShareOpensWarning(int left)
        => left > 1
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareOpensValueMoreTimes, left)
            : Strings.ShareOpensOnce;

    /// <summary>
    /// A count of zero or less reads as the last view, one has its own wording, and 2 or more fills
    /// the counted template.
    /// </summary>
    internal static string ShareOpenedNote(int left)
        => left switch
        {
            <= 0 => Strings.ShareOpenedLastView,
            1 => Strings.ShareOpenedOneMore,
            _ => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareOpenedValueMore, left),
        };

    // A received share, at accept time: which host sent it, and what each
    // choice will write.

    internal static string ShareFrom(string sender)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareFromValue, sender);

    /// <summary>Who the opened message says to expect: the sender's chosen name when
    /// they signed in, and only the fact of the opening when they are anonymous.</summary>
    internal static string ShareOpeningTells(string? opensAs) => opensAs is null
        ? Strings.ShareOpeningTellsThemItWasOpened
        : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareOpeningTellsThemAsValue, opensAs);

    /// <summary>The sender's view of what has happened: each named opening with
    /// its day, or that nobody has yet.</summary>
    internal static IReadOnlyList<string> ShareReceipt(IReadOnlyList<ShareOpenReceipt> opens)
    {
        // A null list throws, but an empty list is a valid answer.
        ArgumentNullException.ThrowIfNull(opens);

        // The result always holds at least one line. With no openings it holds only the not-opened
        // line. Otherwise each opening gives one line, named when By is set and marked as not
        // signed in when it is null. The day comes from the local month and day of the opening.
        return opens.Count is 0
            ? [Strings.ShareNotOpenedYet]
            : [.. opens.Select(open => open.By is null
                ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareOpenedNotSignedInOnValue,
                    PersonTime.MonthDay(open.At.ToLocalTime()))
                : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareOpenedByValueOnValue,
                    EntryNameSanitizer.SanitizeProse(open.By, EntryNameSanitizer.MaximumLength).Text,
                    PersonTime.MonthDay(open.At.ToLocalTime())))];
    }

    /// <summary>The whole remaining lifetime of a send, for the composer's
    /// expiry preview, in the wording of <see cref="ShareTimeLeft"/>.</summary>
    internal static string ShareExpiresIn(TimeSpan left)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareExpiresInValue, ShareTimeLeft(left));

    /// <summary>The full terms of a send - how many openings, and the
    /// lifetime - in one line.</summary>
    internal static string ShareTerms(int views, TimeSpan lifetime)
        => views is 1
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.OpensOnceExpiresInValue, ShareTimeLeft(lifetime))
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.OpensValueTimesExpiresInValue, views, ShareTimeLeft(lifetime));

    /// <summary>One remaining-lifetime phrasing shared by the preview and the
    /// tray: rounded down, and "less than a minute" rather than "0 minutes".</summary>
    internal static string ShareTimeLeft(TimeSpan left)
    {
        // Rounds down, so 119.9 minutes counts as 119. A negative span rounds below zero and reads
        // as less than a minute.
        var minutes = (long)Math.Floor(left.TotalMinutes);
        if (minutes < 1)
            return Strings.LessThanAMinute;

        // Two hours and over reads in whole hours; two days and over in
        // whole days.
        if (minutes < 120)
            return minutes is 1
                ? Strings.OneMinute
                : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueMinutes, minutes);

        // Whole hours, rounded down. For example, 2,879 minutes (47 h 59 m) gives 47 hours, and
        // 2,880 gives 48 hours and so 2 days. Days are hours / 24, also rounded down, so 71 hours
        // reads as 2 days.
        var hours = minutes / 60;
        return hours >= 48
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueDays, hours / 24)
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueHours, hours);
    }

    /// <summary>The receipt of a received share, most important fact first:
    /// where the item now lives and how many items were skipped, never
    /// silently dropped.</summary>
    internal static string ShareAddedItem(string title, string vault, int skipped)
        => skipped is 0
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareAddedItemValueToValue, title, vault)
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareAddedItemValueToValueSkipped, title, vault, skipped);

    /// <summary>The receipt of a share that replaced one field on a matching
    /// item: which field, on what.</summary>
    internal static string ShareAddedField(string field, string item)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShareAddedFieldValueToValue, field, item);

    /// <summary>The standing account, while its sign-in link waits: which
    /// address the link was sent to.</summary>
    internal static string SignInWaiting(string email)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.OpenTheLinkWeSentToValueOnThisComputer, email);

    /// <summary>How much time the link has left, rounded up and floored at one
    /// minute so "expires in 0 minutes" never reads.</summary>
    internal static string SignInExpiresIn(TimeSpan left)
    {
        // Rounds up and never goes below one, unlike ShareTimeLeft. So 1.2 minutes reads as 2
        // minutes, and 0 or a negative span reads as 1 minute.
        var minutes = Math.Max(1, (int)Math.Ceiling(left.TotalMinutes));
        // One minute takes the singular resource, and any other count takes the counted template.
        string count = minutes is 1
            ? Strings.OneMinute
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueMinutes, minutes);
        return string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.WaitingExpiresInValue, count);
    }

    internal static string NoNewLink(string why)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.NoNewLinkValue, why);

    internal static string SignedInAs(string email)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.SignedInAsValue, email);

    /// <summary>
    /// The sign-in instant is worded as a date by PersonTime.
    /// </summary>
    internal static string SignedInSince(string email, DateTimeOffset at)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.SignedInAsValueSinceValue, email, PersonTime.Date(at));

    internal static string SignOutEveryComputer(string email)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.SignOutEveryComputerSignedInAsValue, email);

    internal static string InNotesOf(string item)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.InTheNotesOfValue, item);

    internal static string AlsoOn(string items)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.AlsoOnValue, items);

    /// <summary>"Rotate this password on {0}" with the service the entry's own
    /// address names, or the plain form when there is no host to name.</summary>
    internal static string RotatePassword(string item, string? host)
        => host is null
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.RotateValuePassword, item)
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.RotateValuePasswordOnValue, item, host);

    internal static string Modified(string when)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ModifiedValue, when);

    internal static string CopyInto(string vault)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.CopyIntoValue, vault);

    internal static string ChangedElsewhere(string vault)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueChangedElsewhere, vault);

    /// <summary>
    /// Expired, Expires and Marked all word only the local date of the instant.
    /// </summary>
    internal static string Expired(DateTimeOffset at)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ExpiredValue, PersonTime.Date(at.ToLocalTime()));

    internal static string Expires(DateTimeOffset at)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ExpiresValue, PersonTime.Date(at.ToLocalTime()));

    internal static string Marked(DateTimeOffset at)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.MarkedValue, PersonTime.Date(at.ToLocalTime()));

    /// <summary>
    /// The variables argument is one preformatted string placed into the third slot.
    /// </summary>
    internal static string JoinsStage(string item, string stage, string variables)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueJoinsValueWithValue, item, stage, variables);

    /// <summary>
    /// The arguments go in the order keys, item, stage, to match the slots of MovedValueIntoValue.
    /// </summary>
    internal static string MovedIntoStage(string keys, string item, string stage)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.MovedValueIntoValue, keys, item, stage);

    internal static string FromItem(string item)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.FromValue, item);

    /// <summary>"{entry} has no variables to add to {stage}", What a stage asks of
    /// an entry that brings nothing to offer.</summary>
    internal static string NoVariablesToAdd(string item, string stage)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueHasNoVariablesToAddToValue, item, stage);

    /// <summary>"{entry} adds {variables} to {stage}", What an offering entry says
    /// for itself in the placement list.</summary>
    internal static string AddsVariables(string item, string variables, string stage)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueAddsValueToValue, item, variables, stage);

    /// <summary>"{entry}'s tag "{stage}" isn't a stage name", the reason an entry
    /// is left out of the placement list when its tag matches no stage.</summary>
    internal static string TagIsNotAStage(string item, string stage)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValuesTagValueIsntAStageName, item, stage);

    /// <summary>"Change to {stage}", the choice an entry already in the group's
    /// vault is offered in Move here - arriving, not being copied.</summary>
    internal static string ChangeTo(string stage)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ChangeToValue, stage);

    /// <summary>"just now" under a minute, then whole minutes, hours, and days
    /// rounded down.</summary>
    internal static string Ago(DateTimeOffset at, DateTimeOffset now)
    {
        // Each band is rounded down by the int cast. For example, 59 seconds reads just now, 90
        // minutes reads 1 hour, and 47 hours reads 1 day. An instant later than now gives a
        // negative span, which falls into the just-now band.
        TimeSpan elapsed = now - at;
        return elapsed < TimeSpan.FromMinutes(1) ? Strings.TimeJustNow
             : elapsed < TimeSpan.FromHours(1) ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.TimeMinutesAgoShort, (int)elapsed.TotalMinutes)
             : elapsed < TimeSpan.FromDays(1) ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.TimeHoursAgoShort, (int)elapsed.TotalHours)
             : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.TimeDaysAgoShort, (int)elapsed.TotalDays);
    }

    /// <summary>This vault's own convention: the person-date and its elapsed
    /// distance in days, or nothing at all for a date that was never there.</summary>
    internal static string Dated(DateTimeOffset? at, DateTimeOffset now)
        => at is { } date
            ? $"{PersonTime.Date(date.ToLocalTime())} · {DaysAgo(date, now)}"
            : string.Empty;
    /// <summary>The distance alone, "{n} days ago", for a date the caller
    /// words itself. Today reads as "today", not "0 days ago", and yesterday
    /// as "yesterday", not "1 days ago".</summary>
    internal static string DaysAgo(DateTimeOffset at, DateTimeOffset now)
    {
        // Counts whole 24-hour spans rounded down, not calendar days: 23 hours ago reads as today
        // even across midnight, and 47 hours reads as yesterday. A future instant gives zero or
        // less and reads as today.
        int days = (int)(now - at).TotalDays;
        return days <= 0 ? Strings.DayToday
            : days is 1 ? Strings.DayOneAgo
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.DaysAgo, days);
    }

    ///<summary>
    ///The bare day-and-time of a remembered instant, for the places that word
    ///their own sentence, or nothing when there is no instant.
    ///</summary>
    internal static string LocalMinute(DateTimeOffset? at)
        => at is { } instant ? PersonTime.Moment(instant.ToLocalTime()) : string.Empty;

    /// <summary>The head line of the Access section: one connected computer,
    /// or the names that can read whether anything is connected.</summary>
    internal static string Summary(EntryAgentAccess? access, IReadOnlyList<string> seeing)
    {
        // The seeing list must not be null even when access is null.
        ArgumentNullException.ThrowIfNull(seeing);

        // The checks run in priority order. No access at all reads as none active. A connected
        // client wins over a waiting request, and only the first client's name is shown.
        // Otherwise, the names that can see it are listed with "nothing released".
        if (access is null)
            return "None active";
        if (access.Clients.Count > 0)
            return EntryNameSanitizer.Sanitize(access.Clients[0].Client, EntryNameSanitizer.MaximumLength).Text;
        if (access.Waiting)
            return "a request is waiting";
        // Listed is only reached with at least one name, since an empty seeing list falls back to
        // none active.
        return seeing.Count > 0 ? $"{Listed(seeing)} can see it · nothing released" : "None active";
    }

    /// <summary>
    /// One name stands alone, two read "A and B", and three read "A, B and C". The list must not be
    /// empty, because names[^1] reads the last item.
    /// </summary>
    private static string Listed(IReadOnlyList<string> names)
        => names.Count is 1
            ? names[0]
            : $"{string.Join(", ", names.Take(names.Count - 1))} and {names[^1]}";

    /// <summary>One line per connected computer - the computer's name is caller
    /// input and comes out sanitized; the time and count are desktop-authored.
    /// Capped at <see cref="MaximumLines"/>.</summary>
    internal static IReadOnlyList<string> Lines(EntryAgentAccess? access, DateTimeOffset now)
    {
        // A null access throws here, even though the type allows null. A non-null access with no
        // clients gives an empty list.
        ArgumentNullException.ThrowIfNull(access);

        // Each line is the sanitized computer name, the age from Ago and the release count, joined
        // by middle dots. The outer interpolation uses the invariant culture, while Ago still
        // picks its wording from the current culture. Take comes after Select, so at most
        // MaximumLines lines are built and the rest are never formatted.
        return access.Clients.Count is 0
            ? []
            : [.. access.Clients.Select(client => string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{EntryNameSanitizer.Sanitize(client.Client, EntryNameSanitizer.MaximumLength).Text} · {Ago(client.LastAt, now)} · {client.Releases}×")).Take(MaximumLines)];
    }

    // Full sentences: each string is complete on its own, in any language,
    // instead of reusing program words inside a sentence of ours.

    internal static string SaveCounts(int added, int replaced) => (added > 0, replaced > 0) switch
    {
        (true, true) => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.AddValueReplaceValue, added, replaced),
        (true, false) => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.AddValue, added),
        (false, true) => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ReplaceCountValue, replaced),
        _ => Strings.Save,
    };

    /// <summary>
    /// A count of one takes the singular sentence, and every other count, zero included, takes the
    /// counted template.
    /// </summary>
    internal static string Saved(int count, string stage)
        => count is 1
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.SavedOneVariableInValue, stage)
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.SavedVariablesInValue, count, stage);

    internal static string SavedVariable(string key, string stage)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.SavedVariableInValue, key, stage);

    /// <summary>
    /// MissingIn and SameAs word their stage list through Words.And, not through the And method in
    /// this class.
    /// </summary>
    internal static string MissingIn(IReadOnlyList<string> stages)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.MissingInValue, Words.And(stages));

    internal static string SameAs(IReadOnlyList<string> stages)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.SameAsValue, Words.And(stages));

    /// <summary>"{names} and {lastName}": all but the last name joined by commas,
    /// then the last one.</summary>
    internal static string And(IReadOnlyList<string> names)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueAndValue, string.Join(", ", names.Take(names.Count - 1)), names[^1]);

    internal static string EnvironmentSubtitle(int stages, string? folder)
    {
        // Zero stages reads as nothing saved yet, and one has its own wording. Any other count,
        // negative included, fills the counted template.
        string count = stages switch
        {
            0 => Strings.NothingSavedYet,
            1 => Strings.OneStage,
            _ => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.StagesValue, stages),
        };
        // A folder, when present, is added after a middle dot.
        return folder is null ? count : $"{count} · {folder}";
    }

    internal static string ImportFile(string file)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ImportFileValue, file);

    internal static string ImportedKeepingFile(string file)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ImportedKeepingFileValue, file);

    internal static string Converted(string file)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ConvertedValue, file);

    internal static string DeleteEnvironment(string name)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.DeleteEnvironmentValue, name);

    internal static string DeletedEnvironment(string name)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.DeletedEnvironmentValue, name);

    internal static string RenamedEnvironment(string from, string to)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.RenamedEnvironmentValue, from, to);

    /// <summary>
    /// One reference takes the singular resource. Other counts fill the count with the path.
    /// </summary>
    internal static string UpdateReferences(int count, string path)
        => count is 1
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.UpdateOneReferenceValue, path)
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.UpdateReferencesValue, count, path);

    internal static string Line(int line)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.LineValue, line);

    /// <summary>
    /// A single stage is used as it is, so the "and" template is never filled with an empty first
    /// part. Two or more stages are joined as in And. An empty list would throw at stages[^1].
    /// </summary>
    internal static string AlsoChanges(IReadOnlyList<string> stages)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.AlsoChangesValue, stages.Count is 1
            ? stages[0]
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ValueAndValue, string.Join(", ", stages.Take(stages.Count - 1)), stages[^1]));

    /// <summary>
    /// Singular for exactly one variable, and otherwise the count and the stage fill the template.
    /// </summary>
    internal static string FoundDotEnv(int count, string stage)
        => count is 1
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.FoundDotEnvWithOneValue, stage)
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.FoundDotEnvWithValue, count, stage);

    internal static string FolderUsesStage(string stage)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.FolderUsesStageValue, stage);

    /// <summary>
    /// The arguments go in the order stage, then count, in the counted template, which is the
    /// reverse of FoundDotEnv.
    /// </summary>
    internal static string CopyProtected(string stage, int count)
        => count is 1
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.CopyOneProtectedValue, stage)
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.CopyProtectedValues, stage, count);

    internal static string ShellHookNote(string file)
        => string.Format(System.Globalization.CultureInfo.CurrentCulture, Strings.ShellHookNoteValue, file);
}

/*
 * Look lists the .kdbx files in the vault's folder and keeps those named in a sync service's
 * conflict shape. For names that a user's own backup could also have, it keeps a file only when a
 * trial merge would bring something in. It then publishes the list through Found and Changed.
 * Clear bumps a generation counter and publishes an empty list, and Show discards the result of
 * any look that started before that Clear. _gate guards the published list and the counter.
 * _looking lets one look run at a time per instance, and since the verdict cache is touched only
 * inside a look, that lock is also what serializes the cache.
 */
namespace Qualelia.Core;

/// <summary>
/// What is on disk beside the vault: the copies another machine left behind
/// while sync services were fighting over one file.
/// </summary>
/// <remarks>
/// Reading the directory again and again is cheap; deciding what is in them is not, because it opens
/// and merges every look-alike. So the verdict is remembered with the copy's size and timestamp and a
/// digest of the vault it was given, and a copy that has not changed while the vault has not either is
/// decided from memory. A copy that has vanished takes its remembered verdict with it.
/// </remarks>
public sealed class ConflictedCopies
{
    /// <summary>
    /// Guards _found and _generation, and is held only briefly, never across the directory scan or
    /// a merge.
    /// </summary>
    private readonly Lock _gate = new();
    /// <summary>
    /// Taken with TryEnter for the whole of a look, so a second caller returns at once instead of
    /// waiting; it is also the only guard of _verdicts.
    /// </summary>
    private readonly Lock _looking = new();
    /// <summary>
    /// Keyed by full path with ordinal comparison, matching the paths the enumeration returns.
    /// </summary>
    private readonly Dictionary<string, Verdict> _verdicts = new(StringComparer.Ordinal);
    private IReadOnlyList<string> _found = [];
    /// <summary>
    /// Counts Clear calls; a look carries the value it read at its start, so Show can tell that a
    /// Clear came after it.
    /// </summary>
    private int _generation;

    /// <summary>
    /// Length and Written describe the copy when it was decided and VaultDigest the vault it was
    /// compared with; all three must still match for IsCopy to be reused.
    /// </summary>
    private sealed record Verdict(long Length, DateTime Written, byte[] VaultDigest, bool IsCopy);

    /// <summary>
    /// Copies beside the vault that are named as conflicts or bring in something the vault does not
    /// hold, in name order. Empty means nothing is pending.
    /// </summary>
    public IReadOnlyList<string> Found
    {
        get
        {
            // Readers get the list instance as published; Show replaces it instead of changing it
            // in place.
            lock (_gate)
                return _found;
        }
    }

    /// <summary>
    /// Raised with <see cref="Found"/> whenever the found copies change. Called on the thread that ran
    /// the look.
    /// </summary>
    public event EventHandler? Changed;

    /// <summary>
    /// Looks again at what is beside the vault, unless this instance is already doing so - the watcher
    /// and the window can both ask close together, and the answer is the same directory anyway.
    /// </summary>
    public void Look(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);

        if (!_looking.TryEnter())
            return;

        try
        {
            int generation;

            // The generation is read before scanning, so a Clear that lands during the scan makes
            // Show discard this result.
            lock (_gate)
                generation = _generation;

            Show(Find(vault), generation);
        }
        catch (Exception ex) when (ex is ObjectDisposedException or VaultException)
        {
            // The vault was closed while this look was running. The next look tries again.
        }
        finally
        {
            _looking.Exit();
        }
    }

    /// <summary>
    /// Forgets what was found, because a save or a reload has just swept the folder clean.
    /// </summary>
    public void Clear()
    {
        int generation;

        // Incrementing first invalidates any look still running with the older number.
        lock (_gate)
            generation = ++_generation;

        // If nothing was found before, the empty list equals _found and Changed does not fire.
        Show([], generation);
    }

    private List<string> Find(Vault vault)
    {
        string? folder = Path.GetDirectoryName(Path.GetFullPath(vault.Path));
        string stem = Path.GetFileNameWithoutExtension(vault.Path);

        List<string> paths;

        try
        {
            // Only the vault's own folder, sorted ordinally so Found has a stable order and equal
            // lists compare equal in Show; the vault itself is listed too but passes neither name
            // test below.
            paths = folder == null
                ? []
                : Directory.EnumerateFiles(folder, "*.kdbx", SearchOption.TopDirectoryOnly).Order(StringComparer.Ordinal).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // An unreadable folder gives an empty list, which Show publishes like any other
            // result.
            return [];
        }

        // Verdicts for files no longer in the folder are dropped; ToList takes a snapshot so the
        // dictionary is not changed while its keys are enumerated.
        foreach (string path in _verdicts.Keys.Except(paths, StringComparer.Ordinal).ToList())
            _verdicts.Remove(path);

        // The vault is hashed at most once per look, and only when some backup-shaped name needs
        // its contents checked.
        byte[]? vaultDigest = null;
        List<string> found = [];

        foreach (string path in paths)
        {
            string name = Path.GetFileNameWithoutExtension(path);

            if (!IsNamedAsConflict(stem, name))
            {
                // "report 2.kdbx" is also the name of a user's own backup, so such a file only counts
                // when merging it brings something in - and only for a vault that needs no hardware key.
                if (!MayBeNamedAsConflict(stem, name) || vault.HardwareKey != null)
                    continue;

                if (!BringsSomethingIn(vault, path, vaultDigest ??= SourceSnapshot.Digest(vault.Path)))
                    continue;
            }

            found.Add(path);
        }

        return found;
    }

    // The shapes cloud services write on their own, which are settled by the name alone.
    private static bool IsNamedAsConflict(string stem, string name) =>
        name.StartsWith(stem + ".sync-conflict-", StringComparison.OrdinalIgnoreCase) ||
        (name.StartsWith(stem + " (", StringComparison.OrdinalIgnoreCase) && name.EndsWith(')') &&
         name.Contains("conflict", StringComparison.OrdinalIgnoreCase));

    // "report 2.kdbx" as well as "report-anything.kdbx": the same names are a user's own way of keeping
    // a backup, which is why these shapes are settled by the file's contents rather than by its name.
    private static bool MayBeNamedAsConflict(string stem, string name)
    {
        // With stem "report": "report 2" and "report-old" pass, while "report 02", "report 1",
        // "report 2a" and "reports" do not; names no longer than the stem plus one character are
        // refused, so the suffix is never empty.
        if (name.Length <= stem.Length + 1 || !name.StartsWith(stem, StringComparison.OrdinalIgnoreCase))
            return false;

        string suffix = name[(stem.Length + 1)..];

        return name[stem.Length] switch
        {
            ' ' => suffix.All(char.IsAsciiDigit) && suffix[0] != '0' && suffix != "1",
            '-' => true,
            _ => false,
        };
    }

    /// <summary>
    /// Decides a copy by whether merging it would bring in something the vault does not already hold.
    /// </summary>
    /// <remarks>
    /// The verdict is remembered with how the copy looked and what the vault held, so that the next look
    /// settles a copy that has not changed without opening it again.
    /// </remarks>
    private bool BringsSomethingIn(Vault vault, string path, byte[] vaultDigest)
    {
        var copy = new FileInfo(path);

        // A missing digest or a copy removed since the scan counts as bringing nothing in, and no
        // verdict is stored for it.
        if (vaultDigest == null || !copy.Exists)
            return false;

        // A cached verdict is reused only while the copy's size, its UTC write time and the
        // vault's digest are all unchanged; any difference forces a fresh merge.
        if (_verdicts.TryGetValue(path, out Verdict? verdict) && verdict.Length == copy.Length &&
            verdict.Written == copy.LastWriteTimeUtc &&
            verdict.VaultDigest.AsSpan().SequenceEqual(vaultDigest))
            return verdict.IsCopy;

        VaultMergeSave? save = vault.MergeConflictedCopy(path, false);
        // A null result or null report counts as not a copy; both the Unchanged outcome and
        // TookFromOpenCopy are required.
        bool isCopy = save?.Outcome == VaultMergeSaveOutcome.Unchanged && save.Report?.TookFromOpenCopy == true;

        // The verdict is stored whichever way it went, so an unchanged copy that brought nothing
        // in is not merged again on the next look.
        _verdicts[path] = new Verdict(copy.Length, copy.LastWriteTimeUtc, vaultDigest, isCopy);

        return isCopy;
    }

    private void Show(IReadOnlyList<string> found, int generation)
    {
        lock (_gate)
        {
            // A Clear has taken effect in the meantime, or nothing has changed.
            if (generation != _generation || found.SequenceEqual(_found, StringComparer.Ordinal))
                return;

            _found = found;
        }

        // Raised outside the lock, so a handler can read Found or call Clear without waiting on
        // _gate.
        Changed?.Invoke(this, EventArgs.Empty);
    }
}

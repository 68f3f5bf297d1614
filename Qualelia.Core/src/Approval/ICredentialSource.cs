/*
 * Looks up credentials for scripts from whatever store backs the implementation. A script's
 * argument becomes an EntryName through TryResolve, or through ItemNamed as a fallback, and every
 * read, tag, id and protection query then takes that EntryName. RequiresLiveApproval decides per
 * entry whether a person must confirm the use. Default members let a plain source skip ids,
 * protection, choosing and attachments, each answering with an empty or failing result.
 */
namespace Qualelia.Core.Approval;

/// <summary>
/// Where a credential actually lives. A source presents names and fields from whichever store sits behind it.
/// </summary>
public interface ICredentialSource
{
    /// <summary>
    /// Takes what a script passed for a credential and resolves it to an entry name.
    /// </summary>
    bool TryResolve(string entryArgument, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out EntryName? name, out CredentialFailure failure);

    /// <summary>
    /// Returns the value of the named field, and what the stored item left unfilled.
    /// </summary>
    bool TryRead(EntryName name, string field, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out ReleasedField? value, out CredentialFailure failure, out string unfilled);

    /// <summary>
    /// Whether using this credential needs a person's live OK.
    /// </summary>
    bool RequiresLiveApproval(EntryName name);

    /// <summary>Every tag the item carries.</summary>
    IReadOnlyList<string> Tags(EntryName name);

    /// <summary>
    /// The stored entry's id. A source with no such record answers nothing.
    /// </summary>
    string? ItemId(EntryName name)
        => null;

    /// <summary>
    /// Whether the named field is protected. A source that protects nothing answers false.
    /// </summary>
    bool IsProtected(EntryName name, string field)
        => false;

    /// <summary>
    /// The entry the given item names. A source with nothing to fall back to answers nothing.
    /// </summary>
    EntryName? ItemNamed(string item)
        => null;

    /// <summary>
    /// Who else the name given was meant to be, for a <see cref="CredentialFailure.Ambiguous"/>. A source that offers
    /// no choice answers none.
    /// </summary>
    bool TryChoose(string entryArgument, out IReadOnlyList<AnsweringItem> items, out CredentialFailure failure)
    {
        // The default offers no candidates, so a caller that gets Ambiguous has nobody to put
        // before the person.
        items = Array.Empty<AnsweringItem>();
        // Failure stays Ambiguous, the very case TryChoose is asked about, so the caller's message
        // does not change.
        failure = CredentialFailure.Ambiguous;
        return false;
    }

    /// <summary>
    /// One named attachment's content. A source that keeps only values never offers one and answers
    /// <see cref="CredentialFailure.NoSuchField"/>.
    /// </summary>
    bool TryReadAttachment(EntryName name, string attachment, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out ReleasedField? value, out CredentialFailure failure)
    {
        // A null value with a false return agrees with the NotNullWhen(true) contract on the out
        // parameter.
        value = null;
        failure = CredentialFailure.NoSuchField;
        return false;
    }
}

/*
 * Records the connected process for the audit log: its pid, executable path, observed signature
 * state and signer name. Of passes pid and signature through unchanged. The path and signer each
 * go through Clean, which folds them onto one line, runs them through DisplayTextSanitizer with
 * their own length bound, and turns an empty result into null, so a value that cleans away to
 * nothing reads the same as one never supplied.
 */
namespace Qualelia.Core.Audit;

/// <summary>
/// The process holding the other end of the socket and who signed its executable — recorded for
/// forensics and never referenced by any decision. Every field is also what is displayable: a
/// signer name is as renderer-untrusted as anything else the other end wrote.
/// </summary>
public sealed record AuditCaller(
    int? Pid,
    string? Path,
    CallerSignature? Signature,
    string? Signer)
{
    /// <summary>
    /// The bound handed to Clean for the executable path; it is longer than the signer's bound.
    /// </summary>
    public const int PathLength = 512;
    /// <summary>
    /// The bound handed to Clean for the signer name.
    /// </summary>
    public const int SignerLength = 256;

    /// <param name="pid">The caller's process id — may be <see langword="null"/> where none could be taken.</param>
    /// <param name="path">The caller's executable path as the OS reports it — may be <see langword="null"/>.</param>
    /// <param name="signature">The signature state observed on the connection — may be <see langword="null"/>.</param>
    /// <param name="signer">The attested signer name — may be <see langword="null"/>.</param>
    /// <returns>The recorded caller: the path and signer each render-cleaned and length-bounded, emptying to null.</returns>
    /// <remarks>
    /// One line, so the path and signer are folded and then trimmed: neither goes through the entry-path cleaner,
    /// whose "/" is a group separator the callers rely on, and neither should keep one inside a
    /// file path.
    /// </remarks>
    public static AuditCaller Of(
        int? pid,
        string? path,
        CallerSignature? signature,
        string? signer) =>
        new(pid, Clean(path, PathLength), signature, Clean(signer, SignerLength));

    /// <remarks>
    /// Line endings and tabs are folded to single spaces before the text goes through
    /// <c>DisplayTextSanitizer.Sanitize</c>, so the recorded value stays on one line.
    /// </remarks>
    private static string? Clean(string? value, int maximumLength)
    {
        // A missing value skips cleaning entirely and stays null.
        if (value is null) return null;
        // ReplaceLineEndings turns each line break, including a two-character CRLF, into one
        // space, and tabs are then replaced one for one. So "a\r\nb\tc" reaches the sanitizer as
        // "a b c" before the length bound is applied.
        var folded = DisplayTextSanitizer.Sanitize(
            value.ReplaceLineEndings(" ").Replace('\t', ' '), maximumLength).Text;
        // Text that was cleaned down to an empty string is stored as null, so readers test only
        // for null.
        return folded is { Length: > 0 } ? folded : null;
    }
}

/*
 * Turns the text of a qualelia link into a typed value and back. TryParse does all the checking.
 * It caps the length and refuses control and whitespace characters. It then takes one of two
 * branches: the share branch unescapes a single link parameter once and hands the result to
 * ShareLink, and the sign-in branch reads exactly one l and one c parameter and checks each with
 * AccountStore.IsServiceValue. FromArguments applies TryParse to a process's first non-flag
 * argument, IsScheme checks only the scheme, and Text renders a decoded link with the canonical
 * prefix.
 */
using Qualelia.Core.Account;
using Qualelia.Core.Sharing;

namespace Qualelia.Core.Ownership;

/// <summary>
/// The one place <c>qualelia://</c> means anything.
/// Every handler, every shell, every platform decodes it here.
/// </summary>
/// <remarks>
/// Deliberately strict, unlike the hotkey parser.
/// A hotkey guess costs a grid cell; a link guess is somebody else's browser actually opening a URL on your machine,
/// so on a parse that is doubtful at <em>any</em> point the answer is <c>false</c> and the link is
/// dropped.
/// </remarks>
public sealed record HandedLink(HandedLinkKind Kind, string Id, string Secret)
{
    /// <summary>The scheme qualelia registers and recognises.</summary>
    public const string Scheme = "qualelia";

    /// <summary>The longest link accepted before any character of it is looked at.</summary>
    public const int MaximumLength = 512;

    /// <summary>The exact head, including the terminating ? so the parameters need no
    /// separator. (Not <c>/#</c>, which a browser hands to the OS as an anchor.)</summary>
    public const string SignInPrefix = "qualelia://account/confirm?";

    /// <summary>The exact head of a share.</summary>
    public const string SharePrefix = "qualelia://share?link=";

    /// <summary>
    /// Decodes <paramref name="text"/> as the exact text qualelia minted, or returns <c>false</c>.
    /// </summary>
    /// <remarks>
    /// The grammar is recognised <em>whole</em>.
    /// <para>
    /// <c>qualelia://account/confirm?l={id}&amp;c={secret}</c> of which
    /// <c>{id}</c> and <c>{secret}</c> both pass <see cref="AccountStore.IsServiceValue"/>.
    /// Exactly those two parameters; anything else is malformed.
    /// </para>
    /// <para>
    /// <c>qualelia://share?link={url}</c>, where {url} is a link
    /// <see cref="ShareLink"/> accepts.
    /// </para>
    /// </remarks>
    public static bool TryParse(string text, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out HandedLink link)
    {
        link = null;
        // The length is checked first, so an oversized argument is refused before it is scanned. A
        // single space or tab anywhere, even inside a value, sinks the whole link.
        if (text is null || text.Length is 0 or > MaximumLength || text.Any(c => char.IsControl(c) || char.IsWhiteSpace(c)))
        {
            return false;
        }

        if (text.StartsWith(SharePrefix, StringComparison.OrdinalIgnoreCase))
        {
            string raw = text[SharePrefix.Length..];

            // A share carries exactly one parameter. An "&" or "#" means there are more of them; qualelia
            // mints none, and a second `link=` is how a wrapper would smuggle one past a check of the
            // first.
            if (raw.Contains('&', StringComparison.Ordinal) || raw.Contains('#', StringComparison.Ordinal))
            {
                return false;
            }

            // Unescaped exactly once: %3A becomes ':', but a doubly escaped %253A only becomes %3A
            // and reaches ShareLink still escaped.
            string url = Uri.UnescapeDataString(raw);

            // Unescaped once; what remains must still be a plain share link.
            if (url.Any(c => char.IsControl(c) || char.IsWhiteSpace(c))
                || !url.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                || !ShareLink.TryParse(url, out string id, out _))
            {
                return false;
            }

            // Secret holds the whole unescaped share URL and Id holds the value ShareLink
            // extracted from it; Text escapes Secret again.
            link = new HandedLink(HandedLinkKind.Share, id, url);
            return true;
        }

        // The sign-in branch refuses '#' anywhere in the text, so no fragment can follow the c
        // value.
        if (!text.StartsWith(SignInPrefix, StringComparison.OrdinalIgnoreCase) || text.Contains('#', StringComparison.Ordinal))
        {
            return false;
        }

        string? signInId = null;
        string? secret = null;
        // Values are taken raw, without unescaping. A pair with no '=' gets an empty value, and an
        // empty segment from '&&' or a trailing '&' gets an empty name, which the switch refuses.
        foreach (string pair in text[SignInPrefix.Length..].Split('&'))
        {
            int split = pair.IndexOf('=', StringComparison.Ordinal);
            (string name, string value) = split < 0 ? (pair, string.Empty) : (pair[..split], pair[(split + 1)..]);
            // Names match case-sensitively. 'l=a&c=b' decodes, but 'L=a', a repeated 'l' or a
            // third name such as 'x=1' returns false at the first offending pair.
            switch (name)
            {
                case "l" when signInId is null:
                    signInId = value;
                    break;
                case "c" when secret is null:
                    secret = value;
                    break;
                default:
                    return false;
            }
        }

        // Both parameters must be present, in either order, so 'c=b&l=a' decodes the same as
        // 'l=a&c=b'.
        if (signInId is null || secret is null || !AccountStore.IsServiceValue(signInId) || !AccountStore.IsServiceValue(secret))
        {
            return false;
        }

        link = new HandedLink(HandedLinkKind.SignIn, signInId, secret);
        return true;
    }

    /// <summary>
    /// The link a process was <em>started with</em>, if it was started with one.
    /// </summary>
    /// <param name="args">The arguments after the program name.</param>
    /// <returns>
    /// The first argument that is not a flag, decoded by <see cref="TryParse"/>, or <c>null</c> when there is
    /// no such argument or it is not a link.
    /// </returns>
    /// <remarks>
    /// An argument that begins with <c>-</c> is never the link. Only the first other argument is consulted, so a
    /// later argument that happens to contain the scheme cannot be mistaken for one.
    /// </remarks>
    public static HandedLink? FromArguments(IReadOnlyList<string> args)
    {
        ArgumentNullException.ThrowIfNull(args);
        string? arg = args.FirstOrDefault(arg => !arg.StartsWith('-'));
        return arg is not null && TryParse(arg, out HandedLink? decoded) ? decoded : null;
    }

    /// <summary>
    /// Whether <paramref name="text"/> even <em>declares</em> the qualelia scheme, which is the only
    /// question a shell's registration has any business asking.
    /// </summary>
    /// <remarks>
    /// Parsing is <see cref="TryParse"/>'s job; deciding whether to register a process as this protocol's
    /// handler is not.
    /// </remarks>
    public static bool IsScheme(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        return text.StartsWith(Scheme + ':', StringComparison.OrdinalIgnoreCase);
    }

    /// <inheritdoc/>
    // The secret is redacted from every rendering. A link in a log file is a link someone else can use.
    public override string ToString() => $"{nameof(HandedLink)} {{ {nameof(Kind)} = {Kind}, {nameof(Id)} = {Id}, {nameof(Secret)} = (redacted) }}";

    /// <summary>The text itself, as minting produced it.</summary>
    public string Text()
        => Kind == HandedLinkKind.Share
            ? SharePrefix + Uri.EscapeDataString(Secret)
            : SignInPrefix + "l=" + Id + "&c=" + Secret;
}

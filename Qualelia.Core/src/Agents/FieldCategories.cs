/*
 * Sorts a vault field into a kind by its name, its entry's tags and whether it is protected, and
 * names each kind for running text and for agents.toml. Of is the classifier. Ruled lists the
 * kinds that carry a rule. Key maps each ruled kind to its agents.toml word, and TryParseKey
 * reverses that mapping by searching Ruled, so Key and Ruled must stay in step. Shown and One give
 * plural and singular words for messages, and any kind they do not list reads as passkeys.
 */
namespace Qualelia.Core.Agents;

/// <summary>
/// What kind of value a field is - told apart by its rule, so one agent can hold
/// passwords while agreeing to user names and notes alone.
/// </summary>
public static class FieldCategories
{
    /// <summary>The prefix of a passkey's field names, as KeePassXC stores them.</summary>
    public const string PasskeyPrefix = "KPEX_PASSKEY_";

    /// <summary>The tag that files an entry among cards - a card number, a CVC, a PIN.</summary>
    public const string CardTag = "Credit Card";

    /// <summary>The tag that files an entry among identities - a name, an address, an ID number.</summary>
    public const string IdentityTag = "Identity";

    /// <summary>
    /// What kind of value a field is, by the name qualelia reads.
    /// </summary>
    /// <remarks>
    /// A field that is not one of these names is not a built-in field, so it is a custom
    /// field. A custom field is one of a card's or an identity's values when the entry
    /// bears that tag and the field is protected.
    /// </remarks>
    public static FieldCategory Of(string field, IReadOnlyList<string> tags, bool isProtected = false)
    {
        ArgumentNullException.ThrowIfNull(field);
        ArgumentNullException.ThrowIfNull(tags);

        // The arms are tried in order. A name with the passkey prefix is a passkey even on a
        // tagged entry. The built-in names match exactly, so "Password" falls through to the tag
        // checks. A project-member tag, read through ProjectTag.Read for each tag, wins over card
        // and identity tags even on a protected field. Card wins over identity when both tags are
        // held. An unprotected field on a card entry is a custom field.
        return field switch
        {
            _ when IsPasskey(field) => FieldCategory.Passkey,
            "password" => FieldCategory.Password,
            "username" => FieldCategory.Username,
            "url" => FieldCategory.Url,
            "notes" => FieldCategory.Notes,
            "totp" => FieldCategory.Totp,
            "attachment" => FieldCategory.Attachment,
            // An entry tagged as a project member holds environment variables, ahead of
            // any card or identity tag.
            _ when tags.Any(tag => ProjectTag.Read(tag).Kind == ProjectTagKind.Member) =>
                FieldCategory.ProjectVariable,
            _ when isProtected && Tagged(tags, CardTag) => FieldCategory.Card,
            _ when isProtected && Tagged(tags, IdentityTag) => FieldCategory.Identity,
            _ => FieldCategory.CustomField,
        };
    }

    /// <summary>Whether a tag is held, ignoring case.</summary>
    private static bool Tagged(IReadOnlyList<string> tags, string tag) =>
        tags.Any(held => string.Equals(held, tag, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Whether a field name is a passkey part, whichever part it names.
    /// </summary>
    public static bool IsPasskey(string field)
    {
        ArgumentNullException.ThrowIfNull(field);
        // Unlike the built-in names in Of, the prefix test ignores case, so a lowercase
        // kpex_passkey_ name is a passkey too.
        return field.StartsWith(PasskeyPrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The plural of a kind, in running text.
    /// </summary>
    public static string Shown(FieldCategory category) => category switch
    {
        FieldCategory.Url => "URLs",
        FieldCategory.Username => "usernames",
        FieldCategory.Password => "passwords",
        FieldCategory.CustomField => "custom fields",
        FieldCategory.ProjectVariable => "environment variables",
        FieldCategory.Card => "card values",
        FieldCategory.Identity => "identity values",
        FieldCategory.Totp => "one-time codes",
        FieldCategory.Notes => "notes",
        FieldCategory.Attachment => "attachments",
        _ => "passkeys",
    };

    /// <summary>A kind, in running text.</summary>
    public static string One(FieldCategory category) => category switch
    {
        FieldCategory.Url => "URL",
        FieldCategory.Username => "username",
        FieldCategory.Password => "password",
        FieldCategory.CustomField => "custom field",
        FieldCategory.ProjectVariable => "environment variable",
        FieldCategory.Card => "card value",
        FieldCategory.Identity => "identity value",
        FieldCategory.Totp => "one-time code",
        FieldCategory.Notes => "notes",
        FieldCategory.Attachment => "attachment",
        _ => "passkey",
    };

    /// <summary>
    /// Every kind with a rule, password first.
    /// </summary>
    /// <remarks>
    /// URLs, usernames and passkeys have no rule.
    /// </remarks>
    public static IReadOnlyList<FieldCategory> Ruled { get; } =
    [
        FieldCategory.Password,
        FieldCategory.CustomField,
        FieldCategory.ProjectVariable,
        FieldCategory.Card,
        FieldCategory.Identity,
        FieldCategory.Totp,
        FieldCategory.Notes,
        FieldCategory.Attachment,
    ];

    /// <summary>Reads a kind's key, or false if the key is for none.</summary>
    /// <remarks>An unruled kind has no key - url never reaches here.</remarks>
    public static bool TryParseKey(string key, out FieldCategory category)
    {
        ArgumentNullException.ThrowIfNull(key);

        // Username is the not-found default because it is never in Ruled, so it cannot be mistaken
        // for a match. Each ruled kind's Key is compared ordinally, so "Password" or " password"
        // find nothing. Example: "custom" matches CustomField and returns true, while "url"
        // reaches the default and returns false.
        category = Ruled.FirstOrDefault(
            ruled => string.Equals(Key(ruled), key, StringComparison.Ordinal),
            FieldCategory.Username);
        // On false, category is left as Username, so callers must go by the returned bool, as
        // AgentRuleTarget.TryParse does.
        return category != FieldCategory.Username;
    }

    /// <summary>A kind's key in agents.toml - one word for the field kind it covers.</summary>
    /// <remarks>
    /// Keys are case-sensitive.
    /// </remarks>
    public static string Key(FieldCategory category) => category switch
    {
        FieldCategory.Password => "password",
        FieldCategory.CustomField => "custom",
        FieldCategory.ProjectVariable => "variable",
        FieldCategory.Card => "card",
        FieldCategory.Identity => "identity",
        FieldCategory.Totp => "totp",
        FieldCategory.Notes => "notes",
        FieldCategory.Attachment => "attachment",
        _ => throw new ArgumentOutOfRangeException(nameof(category),
             category, "only a ruled category has a key"),
    };
}

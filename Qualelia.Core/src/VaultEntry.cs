/*
 * Carries one vault entry's fields as an immutable record. Title must be set at creation, and the
 * other strings default to empty rather than null. Path joins the group and title, and the printed
 * form hides the password.
 */
using System;
using System.Text;

namespace Qualelia.Core;

/// <summary>
///     One entry of a vault.
/// </summary>
public sealed record VaultEntry
{
    public required string Title { get; init; }

    public string Username { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public string Url { get; init; } = string.Empty;

    public string Notes { get; init; } = string.Empty;

    public string GroupPath { get; init; } = string.Empty;

    public DateTimeOffset? Expires { get; init; }

    public string? Uuid { get; init; }

    public ItemKind Kind { get; init; }

    /// <summary>
    ///     The entry's group path followed by its title.
    /// </summary>
    public string Path
    {
        get
        {
            // An empty group path gives the title alone. GroupPath Work with Title Mail gives
            // Work/Mail.
            if (GroupPath.Length != 0)
            {
                return GroupPath + "/" + Title;
            }

            return Title;
        }
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Title = ").Append(Title);
        builder.Append(", Username = ").Append(Username);
        // The password is masked here, but record equality still compares it, and the notes and
        // other fields print in full.
        builder.Append(", Password = ***");
        builder.Append(", Url = ").Append(Url);
        builder.Append(", Notes = ").Append(Notes);
        builder.Append(", GroupPath = ").Append(GroupPath);
        builder.Append(", Expires = ").Append(Expires);
        builder.Append(", Uuid = ").Append(Uuid);
        builder.Append(", Kind = ").Append(Kind);
        builder.Append(", Path = ").Append(Path);
        return true;
    }
}

/*
 * Describes one saved entry that can be offered as a different answer. Name is what the item is
 * looked up by, and Item is how it is shown. The entry's title, group, username and address come
 * along for display, plus a Protected flag. Every string member is required, so a candidate cannot
 * be built without them; an empty string stands for a missing group, username or address. Each
 * value is set once through init and is never changed afterwards.
 */
namespace Qualelia.Core.Approval;

/// <summary>
/// One item of the user's a requester could be pointed at instead, with where a
/// site would show it to the user.
/// </summary>
/// <remarks>
/// The title, group, username and address are the entry's own fields. They are
/// words about an item and never a secret password, so a list of candidates is
/// not a view of any secret.
/// </remarks>
public sealed record ItemCandidate
{
    private readonly EntryName _name;

    /// <summary>The name the item is looked up by.</summary>
    public required EntryName Name
    {
        get => _name;

        init
        {
            _name = value;
        }
    }

    private readonly string _item;

    /// <summary>The item, named as the program names it.</summary>
    public required string Item
    {
        get => _item;

        init
        {
            _item = value;
        }
    }

    private readonly string _title;

    /// <summary>The entry's title.</summary>
    public required string Title
    {
        get => _title;

        init
        {
            _title = value;
        }
    }

    private readonly string _group;

    /// <summary>The item's own group, empty for an item at the very top.</summary>
    public required string Group
    {
        get => _group;

        init
        {
            _group = value;
        }
    }

    private readonly string _username;

    /// <summary>The user name the entry is saved under; empty for none.</summary>
    public required string Username
    {
        get => _username;

        init
        {
            _username = value;
        }
    }

    private readonly string _url;

    /// <summary>The web address the entry is saved for; empty for none.</summary>
    public required string Url
    {
        get => _url;

        init
        {
            _url = value;
        }
    }

    /// <summary>
    /// Protected is the only member not required, so a candidate built without it reads false.
    /// </summary>
    private readonly bool _protected;

    /// <summary>Whether the entry is protected.</summary>
    public bool Protected
    {
        get => _protected;

        init
        {
            _protected = value;
        }
    }
}

/*
 * Holds what a person sees before approving an item change. For passes client, item and reason
 * through ApprovalPrompt.For and copies the processed values, together with the change's kind and
 * day, into an immutable record. Says words only MoveToTrash, MarkExpired and Delete, which are
 * the kinds ItemChange.Asks lets through. For refuses the other two kinds up front, and Says
 * throws if one is set directly. For never sets Created, so a deletion built there is worded
 * without a date unless a with-expression adds one.
 */
namespace Qualelia.Core.Approval;

/// <summary>
/// Everything a person is shown to say yes or no to an item change: which
/// client, which label, which item and what would happen to it.
/// </summary>
public sealed record ItemChangePrompt
{
    /// <summary>
    /// Every backing field is readonly and set only through init, so a prompt never changes after
    /// it is built; a variant needs a with-expression.
    /// </summary>
    private readonly string _client;

    /// <summary>
    /// Which client is asking, by the name it introduced itself with: plain
    /// text.
    /// </summary>
    /// <remarks>
    /// This is a client name a program on this computer supplied, never an
    /// authenticated identity.
    /// </remarks>
    /// <see cref="ApprovalPrompt.Client"/>
    public required string Client
    {
        get => _client;

        init
        {
            _client = value;
        }
    }

    private readonly string _label;

    /// <summary>Which of this client's uses is asking; empty when it did not say.</summary>
    /// <see cref="ApprovalPrompt.Label"/>
    public string Label
    {
        get => _label;

        init
        {
            _label = value;
        }
    }

    private readonly RequesterIdentity _identity;

    /// <summary>Who the client is, when something vouches for it.</summary>
    /// <see cref="ApprovalPrompt.Identity"/>
    public RequesterIdentity Identity { get => _identity ?? new RequesterIdentity(Client, null, false); init => _identity = value; }

    private readonly string _itemTitle;

    /// <summary>The part of <see cref="Item"/> after its last '/'.</summary>
    /// <see cref="ApprovalPrompt.ItemTitle"/>
    public string ItemTitle { get => _itemTitle ?? Item[(Item.LastIndexOf('/')+1)..]; init => _itemTitle = value; }

    private readonly string _item;

    /// <summary>The item, named as it is in the program.</summary>
    /// <see cref="ApprovalPrompt.Entry"/>
    public required string Item
    {
        get => _item;

        init
        {
            _item = value;
        }
    }

    private readonly ItemChangeKind _change;

    /// <summary>The change, so it can be previewed and asked about as a change.</summary>
    public required ItemChangeKind Change
    {
        get => _change;

        init
        {
            _change = value;
        }
    }

    private readonly DateOnly? _expires;

    /// <summary>The day the item is to be marked expired on, when the request gave one.</summary>
    public DateOnly? Expires
    {
        get => _expires;

        init
        {
            _expires = value;
        }
    }

    private readonly DateOnly? _created;

    /// <summary>The day the item was created, when known, so a deletion names it.</summary>
    public DateOnly? Created
    {
        get => _created;

        init
        {
            _created = value;
        }
    }

    private readonly string _reason;

    /// <summary>Why the item is being changed, in the client's own words; plain text.</summary>
    public required string Reason
    {
        get => _reason;

        init
        {
            _reason = value;
        }
    }

    private readonly bool _reasonWasTruncated;

    /// <summary>True when the reason was too long and had its end cut just to fit.</summary>
    public bool ReasonWasTruncated
    {
        get => _reasonWasTruncated;

        init
        {
            _reasonWasTruncated = value;
        }
    }

    private readonly bool _wasAltered;

    /// <summary>
    /// True when the item or the reason was altered before it was shown.
    /// </summary>
    public bool WasAltered
    {
        get => _wasAltered;

        init
        {
            _wasAltered = value;
        }
    }


    /// <summary>True when the change deletes the item for good.</summary>
    public bool DeletesForGood => Change is ItemChangeKind.Delete;

    /// <summary>
    /// The whole of the change, in words to show someone.
    /// </summary>
    /// <remarks>
    /// Every change a person is asked about is spelled out here, and any other
    /// fails loudly instead of being mis-shown.
    /// </remarks>
    /// <exception cref="InvalidOperationException">
    /// <see cref="Change"/> is not one a person is asked about.
    /// </exception>
    public string Says
    {
        get
        {
            // Item and the day are inserted as they stand. For example, MarkExpired with
            // 2026-12-01 on "Web/Mail" reads "Mark Web/Mail as expired on 2026-12-01", and with no
            // day it ends "expired now".
            return Change switch
            {
                ItemChangeKind.MoveToTrash => "Move " + Item + " to Trash",

                ItemChangeKind.MarkExpired => Expires is DateOnly day
                    ? "Mark " + Item + " as expired on " + Day(day)
                    : "Mark " + Item + " as expired now",

                ItemChangeKind.Delete => Created is DateOnly then
                    ? "Delete " + Item + " for good. An agent created it on " + Day(then)
                    : "Delete " + Item + " for good. An agent created it",

                _ => throw new InvalidOperationException(
                    Change + " is made without asking, so no person is shown it.")
            };
        }
    }

    /// <summary>A change's day as it is written down -- the text a person sees.</summary>
    private static string Day(DateOnly day)
    {
        // The invariant culture keeps the shown day in the same yyyy-MM-dd form that
        // ItemChangeRules.Check parses, whatever the machine's culture is.
        return day.ToString(ItemChangeRules.DayFormat, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The prompt for a change to an item one request named.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// <paramref name="change"/> is made without asking.
    /// </exception>
    public static ItemChangePrompt For(string client, string label, EntryName item, ItemChange change, string reason)
    {
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(reason);

        // Refusing non-asking kinds here means For never builds a prompt whose Says would throw.
        if (change.Asks is false)
        {
            throw new ArgumentException(
                change.Kind + " is made without asking, so no person is shown it.",
                nameof(change));
        }

        // The client, item and reason go through the shared prompt builder, so the fields below
        // hold its processed values (the entry text, its title and a possibly cut reason) rather
        // than the raw input.
        var prompt = ApprovalPrompt.For(client, item, "password", reason, label);

        // WasAltered is true if either the entry or the reason was altered. Created is left null.
        return new ItemChangePrompt
        {
            Client = prompt.Client,
            Label = prompt.Label,
            Identity = prompt.Identity,
            Item = prompt.Entry,
            ItemTitle = prompt.ItemTitle,
            Change = change.Kind,
            Expires = change.Expires,
            Reason = prompt.Reason,
            ReasonWasTruncated = prompt.ReasonWasTruncated,
            WasAltered = prompt.EntryWasAltered || prompt.ReasonWasAltered
        };
    }
}

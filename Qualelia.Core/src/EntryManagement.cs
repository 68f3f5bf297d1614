using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Text.Json;
using KeePassLib;

namespace Qualelia.Core
{
    /// <summary>How a request addresses an entry.</summary>
    public enum EntryAddressKind
    {
        Invalid,

        /// <summary>By the entry's handle.</summary>
        Handle,

        /// <summary>By the path of group names leading to the entry.</summary>
        Path,
    }
}

namespace Qualelia.Core.Approval
{
    /// <summary>A change an agent can ask for on an item.</summary>
    public enum ItemChangeKind
    {
        MoveToTrash = 1,
        MarkExpired,
        MarkNeedsUpdate,
        Delete,
        ClearNeedsUpdate,
    }

    public interface IEntryNameLister
    {
        bool TryList(
            EntryExposure exposure,
            [NotNullWhen(true)] out IReadOnlyList<ListedEntry>? names,
            out CredentialFailure failure);

        bool TryIndex(
            EntryExposure exposure,
            bool showsUsername,
            bool showsLinkedHosts,
            [NotNullWhen(true)] out IReadOnlyList<IndexedEntry>? index,
            out CredentialFailure failure);
    }
}

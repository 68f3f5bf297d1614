/*
 * Lists what an edit can do to the vault, what it reports back, and what kind of refusal it met,
 * so the UI can word each. Actions reach whole entries, single fields, one-time code secrets, and
 * environment variables with their profile lists. Outcomes are finer than actions: removing an
 * entry can come back as Recycled or Deleted. Refusals are sorted into invalid input, a conflict,
 * or a missing target.
 */
using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;
using System.Collections.Concurrent;

namespace Qualelia.Core.Editing;

/// <summary>The changes an edit can make.</summary>
public enum EditAction
{
    /// <summary>Write a value to a name that is not taken.</summary>
    Add,
    /// <summary>Write a value to the one entry named.</summary>
    Set,
    /// <summary>Write several fields of the one entry named.</summary>
    SetFields,
    /// <summary>Remove the entry itself.</summary>
    Remove,
    /// <summary>Replace a one-time code's secret.</summary>
    Rotate,
    /// <summary>Remove one field and the values it holds, and leave the entry.</summary>
    RemoveField,
    /// <summary>Add a variable, or replace one already held.</summary>
    EnvSet,
    /// <summary>Remove a variable; the entry and its other variables are left alone.</summary>
    EnvRemove,
    /// <summary>Add every variable of an entry to the profile.</summary>
    EnvPull,
    /// <summary>Add a variable name to a profile's list.</summary>
    EnvTag,
    /// <summary>Remove a variable name from a profile's list.</summary>
    EnvUntag,
}

/// <summary>What the edit said happened.</summary>
public enum EditOutcome
{
    /// <summary>
    /// Unchanged is zero, so an EditOutcome left at its default reads as no change, never as a
    /// success.
    /// </summary>
    Unchanged,
    /// <summary>The entry was added.</summary>
    Created,
    /// <summary>The entry already held the name; its stored value was replaced.</summary>
    Updated,
    /// <summary>Further fields were set on the one entry named.</summary>
    FieldsSet,
    /// <summary>The entry went to the recycle bin.</summary>
    Recycled,
    /// <summary>The entry was deleted.</summary>
    Deleted,
    /// <summary>A new secret exists.</summary>
    Rotated,
    /// <summary>The entry kept its other fields and the name is gone.</summary>
    FieldRemoved,
    /// <summary>The name is held now.</summary>
    KeySet,
    /// <summary>The name is not held. The entry itself is untouched.</summary>
    KeyRemoved,
    /// <summary>The profile now carries every variable the entry does.</summary>
    Imported,
    /// <summary>The list names the one entry named.</summary>
    Tagged,
    /// <summary>The list no longer names the one entry named.</summary>
    Untagged,
}

/// <summary>What kind of change a refusal came from, so the UI words it.</summary>
public enum EditRefusalKind { Invalid, Conflict, NotFound }

/*
 * Names what the app can flag about credentials: page kinds for a new credential, reminder
 * reasons, password problems, how notes hold a key, and why a note field was refused.
 */
namespace Qualelia.Core.Recommendations;

public enum NewCredentialPageKind { Provider, ChangePassword, ItemUrl }

/// <summary>
/// Why an item is on the list.
/// </summary>
public enum ReminderReason { ExpiresSoon, NeedsUpdate }

/// <summary>
/// One way an item's password is considered a problem.
/// </summary>
public enum PasswordProblem { Weak, Reused, Expired }

/// <summary>
/// How note text holds a key.
/// </summary>
public enum NoteKeyKind { Assignment, Token }

/// <summary>Why a field was refused, so a caller can say what became stale.</summary>
public enum NoteKeyRefusalReason { EntryGone, NotesChanged, FieldHoldsOtherValue, KeyRepeated }

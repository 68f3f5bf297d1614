using Qualelia.Core.Browser;

namespace Qualelia.Core.Approval;

/// <summary>
/// What the operator is shown for a pending pairing: the browser's identity, the code the extension
/// shows too so the two can be compared, the default name, and the names already taken.
/// </summary>
public sealed record PairingPrompt
{
    /// <summary>The identity under approval.</summary>
    public required BrowserIdentity Identity { get; init; }

    /// <summary>The pairing code the extension displays, for the operator to compare.</summary>
    public required string Code { get; init; }

    /// <summary>The default caller name, shown and editable.</summary>
    public required string SuggestedName { get; init; }

    /// <summary>What the dialog shows for the browser.</summary>
    public string IdentityText => Identity.Described;

    /// <summary>Why <paramref name="name"/> cannot be saved, against this prompt's snapshot —
    /// <see cref="PairingNames.Problem"/> over <see cref="TakenNames"/>. A presenter asks this as the
    /// operator types rather than shipping the rules to it.</summary>
    public string? NameProblem(string? name) => PairingNames.Problem(name, TakenNames);

    /// <summary>
    /// The callers that already exist when the prompt was built, for the verdict on the name.
    /// </summary>
    public required IReadOnlyList<string> TakenNames { get; init; }
}

/// <summary>
/// The operator's decision on a pairing, and under what name.
/// </summary>
/// <remarks>
/// A value rather than a presentation decision so both host surfaces share one contract.
/// </remarks>
public readonly record struct PairingAnswer(ApprovalAnswer Answer, string? Name)
{
    /// <summary>An answer of <see cref="ApprovalAnswer.NoChannel"/>, with no name.</summary>
    public static PairingAnswer NoChannel { get; } = new(ApprovalAnswer.NoChannel, null);
}

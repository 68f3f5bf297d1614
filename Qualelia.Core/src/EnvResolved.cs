/*
 * A project profile's variables as resolved for one request: the outcome, the values, the fills a
 * run adds, the entries they came from and the keys that could not be filled, with why.
 */
namespace Qualelia.Core;

/// <summary>One key that could not be given a value, and why.</summary>
public sealed record EnvProblem(string Key, string Reason);

/// <summary>A resolved environment; only a <see cref="EnvOutcome.Resolved"/> set carries values out.</summary>
public sealed record EnvResolved(string Project, string? Profile, EnvOutcome Outcome)
{
    public IReadOnlyList<EnvVariable> Variables { get; init; } = [];

    /// <summary>The values a run fills into its command's references.</summary>
    public IReadOnlyList<EnvVariable> Fills { get; init; } = [];

    public IReadOnlyList<EntryName> Entries { get; init; } = [];
    public IReadOnlyList<EnvProblem> Problems { get; init; } = [];

    /// <summary>Why the set was refused; empty when it resolved.</summary>
    public string Refusal { get; init; } = string.Empty;

    /// <summary>A set that carries nothing, for <paramref name="outcome"/>.</summary>
    public static EnvResolved Refused(string project, EnvOutcome outcome, string? refusal, string? profile, IReadOnlyList<EnvProblem>? problems) =>
        new(project, profile, outcome) { Refusal = refusal ?? string.Empty, Problems = problems ?? [] };

    public override string ToString() => $"EnvResolved {{ Project = {Project}, Profile = {Profile}, Outcome = {Outcome}, Variables = {Variables.Count} }}";
}

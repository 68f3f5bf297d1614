namespace Qualelia.Core.Approval;

/// <summary>
/// One argument a script's `.qualelia` header asked for that doesn't resolve.
/// </summary>
/// <param name="Argument">The argument as written, so the message names what the author can go and fix.</param>
/// <param name="Rule">What was expected there.</param>
/// <param name="Name">
/// Which of the request's arguments was refused (entry, field, attachment or reason), where
/// CredentialRequestRules found the problem; empty otherwise.
/// </param>
public sealed record CredentialRequestProblem(string Argument, string Rule, string Name = "")
{
    /// <summary>
    /// This problem as a request's own check words it, naming the argument rather than its value
    /// ("the request's reason is ..."); for a problem that CredentialRequestRules found.
    /// </summary>
    internal CredentialRequestProblem ByName() => new(Name, "is " + Rule);
}

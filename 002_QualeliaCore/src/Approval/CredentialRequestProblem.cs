namespace Qualelia.Core.Approval;

/// <summary>
/// One argument a script's `.qualelia` header asked for that doesn't resolve.
/// </summary>
/// <param name="Argument">The argument as written, so the message names what the author can go and fix.</param>
/// <param name="Rule">What was expected there.</param>
public sealed record CredentialRequestProblem(string Argument, string Rule);

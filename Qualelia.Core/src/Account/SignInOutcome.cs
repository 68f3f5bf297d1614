namespace Qualelia.Core.Account;

/// <summary>What one sign-in ended with.</summary>
public sealed record SignInOutcome(
    SignInEnd End,
    SignedInAccount? Account,
    string Message);

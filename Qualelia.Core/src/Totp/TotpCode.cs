/*
 * Pairs a computed code with the time it stays valid; ToString returns a fixed label instead of
 * either value.
 */
namespace Qualelia.Core.Totp;

/// <summary>A calculated TOTP verification code. The ToString() is a constant label so a diagnostic never carries the code or the secret.</summary>
public sealed record TotpCode(string Value, TimeSpan Remaining)
{
	public override string ToString() => "TOTP code";
}

/*
 * Turns what a user pastes as one-time-code setup into an otpauth configuration to store, or a
 * refusal message. Compose keeps an otpauth link exactly as typed once TotpSpec parses it. A bare
 * key is first wrapped into a default 30-second, 6-digit link. IsAccepted runs the same path with
 * an empty title and keeps only the verdict.
 */
using Qualelia.Infrastructure;

namespace Qualelia.Core.Totp;

/// <summary>General one-time-password setup input understood by the TOTP verb.</summary>
public static class TotpSetup
{
	private const string _scheme = "otpauth:";
	/// <summary>
	/// TotpSpec refusals containing this phrase are reworded to speak of the link the user pasted.
	/// </summary>
	private static readonly string _otpFieldRefusal = "The otp field";

	/// <summary>Whether a complete setup key or otpauth://totp/ configuration would be accepted.</summary>
	public static bool IsAccepted(string setup, out string refusal)
	{
		ArgumentNullException.ThrowIfNull(setup);
		bool accepted = Compose(setup, string.Empty, out string? reason) is not null;
		refusal = reason ?? string.Empty;
		return accepted;
	}

	/// <summary>Whether the field is one of the KeePassXC TOTP fields.</summary>
	public static bool Removes(string fieldName) =>
		TotpSpec.KeePassXcFields.Contains(fieldName, StringComparer.Ordinal);

	/// <summary>The otpauth:// configuration to store, built from a bare setup key under <paramref name="title" />.</summary>
	internal static string? Compose(string setup, string title, out string? refusal)
	{
		string trimmed = setup.Trim();
		if (trimmed.Length == 0)
		{
			refusal = "Type or paste the setup key or otpauth://totp/ link the site gave you.";
			return null;
		}
		// The scheme test ignores case, so OTPAUTH: input is also kept verbatim.
		bool full = trimmed.StartsWith(_scheme, StringComparison.OrdinalIgnoreCase);
		string candidate = full ? trimmed : FromKey(trimmed, title);
		using TotpSpec? parsed = TotpSpec.FromUri(candidate, out refusal);
		if (parsed is not null)
		{
			return candidate;
		}
		refusal = full
			? refusal?.Replace(_otpFieldRefusal, "The link", StringComparison.Ordinal)
			: "The setup key must be base32, the letters A to Z and the digits 2 to 7, or an otpauth://totp/ link.";
		return null;
	}

	/// <summary>A default otpauth:// link around a bare key, with the qualelia defaults TotpSpec accepts.</summary>
	private static string FromKey(string key, string title)
	{
		// The key is stored upper case with its separators gone: accepted lower case, copied in groups, with the
		// padding some authenticator apps keep.
		string bare = InvariantUpper.Of(key.Replace(" ", string.Empty, StringComparison.Ordinal)
			.Replace("-", string.Empty, StringComparison.Ordinal)
			.TrimEnd('='));
		string label = Uri.EscapeDataString(title.Length == 0 ? "qualelia" : title);
		return $"otpauth://totp/{label}?secret={Uri.EscapeDataString(bare)}&period=30&digits=6&issuer={label}";
	}
}

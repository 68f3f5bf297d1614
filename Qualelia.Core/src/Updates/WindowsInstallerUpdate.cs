/*
 * Verifies a downloaded MSI on Windows and, if it passes, returns a launch that installs it once
 * this process has exited. Signature runs Get-AuthenticodeSignature in Windows PowerShell and
 * parses a status, a subject and selected usage identifiers from its output. Prepare requires the
 * running executable and the package both to be Valid with the same subject and, where the running
 * certificate has them, the same identifiers. The launch starts a hidden detached PowerShell
 * running the script FinishScript builds from literals made by Quoted. All tool paths come from
 * the Windows folder given at construction, not from a PATH lookup.
 */
using System.Text;
using Qualelia.Core.Processes;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Updates;

/// <summary>Applies an MSI in place of the installed version: no UI, no restart, relaunched afterwards.</summary>
internal sealed class WindowsInstallerUpdate(IProcessRunner runner, IUpdateLauncher launcher, string systemRoot) : IPlatformUpdate
{
	/// <summary>How long a signature check through powershell may take.</summary>
	private static readonly TimeSpan _toolTime = TimeSpan.FromMinutes(2);

	/// <summary>Enhanced-key-usage identifiers under this prefix are compared between the running and the new file.</summary>
	internal const string IdentityUsagePrefix = "1.3.6.1.4.1.311.97.";

	public UpdateInstall Prepare(string package, SemanticVersion version, UpdateTarget target, string staging)
	{
		// Whoever the running app's own file says published it is who the new file has to say as well, because a
		// file with no signature names no one and would still be trusted. An unsigned copy decides nothing.
		Signed current = Signature(target.InstalledPath);
		// Status must equal the exact text Valid, so a missing verdict, a timeout or any other
		// state refuses.
		if (current.Status is not "Valid" || current.Subject is null or [])
		{
			return UpdateInstall.Refused(UpdateRefusal.UnsignedRunningCopy);
		}
		// The package is only inspected once the running copy has passed.
		Signed announced = Signature(package);
		if (announced.Status is not "Valid")
		{
			return UpdateInstall.Refused(UpdateRefusal.SignatureInvalid);
		}
		// Subjects compare ordinally; when the running certificate has no identifiers under the
		// prefix, any set on the package is accepted.
		if (!string.Equals(announced.Subject, current.Subject, StringComparison.Ordinal)
		    || (current.Identity.Count > 0 && !current.Identity.SetEquals(announced.Identity)))
		{
			// The subject names the publisher; the identity field must then match too, where the certificate has one.
			return UpdateInstall.Refused(UpdateRefusal.WrongPublisher);
		}
		// Nothing starts here; the caller supplies the id of the process the script must wait for
		// when it invokes the action.
		return UpdateInstall.Ready(processId =>
		{
			launcher.Start(PowerShell, [
				"-NoProfile", "-NonInteractive", "-WindowStyle", "Hidden",
				"-Command", FinishScript(processId, package, target.InstalledPath)
			]);
		});
	}

	/// <summary>The detached step: once this process has gone, install the package and relaunch the installed program.</summary>
	internal string FinishScript(int processId, string package, string program)
	{
		// For id 4312 the script begins Wait-Process -Id 4312, which SilentlyContinue lets pass if
		// that process is already gone, and -Wait holds the relaunch until msiexec finishes. The
		// package path sits in double quotes inside the single-quoted literal, so msiexec receives
		// it as one argument even with spaces.
		return $"Wait-Process -Id {processId.ToString(System.Globalization.CultureInfo.InvariantCulture)} -ErrorAction SilentlyContinue; "
		       + $"Start-Process -FilePath {Quoted(Msiexec)} -ArgumentList @('/i', {Quoted("\"" + package + "\"")}, '/passive', '/norestart') -Wait; "
		       + $"Start-Process -FilePath {Quoted(program)}";
	}

	/// <summary>
	/// With a system root of C:\Windows\ the trim keeps a single separator, giving
	/// C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe.
	/// </summary>
	internal string PowerShell => systemRoot.TrimEnd('\\') + "\\System32\\WindowsPowerShell\\v1.0\\powershell.exe";

	internal string Msiexec => systemRoot.TrimEnd('\\') + "\\System32\\msiexec.exe";

	/// <summary>A PowerShell single-quoted literal; a quote inside one is written twice, and so are the look-alikes that PowerShell also reads as one.</summary>
	/// <remarks>PowerShell treats \u2018 and the other punctuation the Unicode standard draws as apostrophes the same as \u0027, so a path
	/// with one in it that is not written twice ends the literal there and runs what follows as a command.</remarks>
	internal static string Quoted(string text)
	{
		// The capacity is only a hint; doubled quotes grow the builder.
		StringBuilder builder = new("'", text.Length + 2);
		foreach (char c in text)
		{
			builder.Append(c);
			// Input it's becomes 'it''s', and PowerShell reads each doubled character back as one.
			if (c is '\'' or '\u2018' or '\u2019' or '\u201A' or '\u201B')
			{
				builder.Append(c);
			}
		}
		return builder.Append('\'').ToString();
	}

	/// <summary>The executable's Authenticode state and signer subject, as the system sees it right now.</summary>
	/// <remarks>Windows says whether the signature holds at all, while the subject names who signed, which is what has
	/// to match. <see cref="_toolTime" /> bounds the wait so a hung powershell never wedges the update.</remarks>
	private Signed Signature(string path)
	{
		// The Authenticode status properties are available across Windows PowerShell 5.1, which stays on every
		// supported Windows build. On modern hosts, also retain any enhanced-key-usage OIDs without PowerShell-version-
		// dependent properties.
		string script =
			"$s = Get-AuthenticodeSignature -LiteralPath " + Quoted(path) + "; " +
			"'status=' + $s.Status; " +
			"if ($s.SignerCertificate) { " +
			"'subject=' + $s.SignerCertificate.Subject; " +
			"foreach ($e in $s.SignerCertificate.EnhancedKeyUsageList) { 'usage=' + $e.ObjectId } " +
			"}";
		// Output is decoded as UTF-8 without a byte order mark, and _toolTime bounds the run.
		Processes.ProcessResult result = runner.Run(PowerShell,
			["-NoProfile", "-NonInteractive", "-Command", script], null, new UTF8Encoding(false), _toolTime);
		if (!result.Succeeded)
		{
			// No verdict is the same as not verified, and the caller refuses before spending the user's time on a package.
			return new Signed(null, null, []);
		}
		string? status = null;
		string? subject = null;
		HashSet<string> identity = new(StringComparer.Ordinal);
		// Lines are split on LF and a trailing CR is dropped, so CRLF output parses the same.
		foreach (string line in result.StandardOutput.Split('\n').Select(line => line.TrimEnd('\r')))
		{
			if (line.StartsWith("status=", StringComparison.Ordinal))
			{
				// A later status or subject line overwrites an earlier one.
				status = line["status=".Length..];
			}
			else if (line.StartsWith("subject=", StringComparison.Ordinal))
			{
				subject = line["subject=".Length..];
			}
			else if (line.StartsWith("usage=" + IdentityUsagePrefix, StringComparison.Ordinal))
			{
				// Only usage= is cut, so each identifier keeps its full dotted form and the sets
				// compare whole identifiers.
				identity.Add(line["usage=".Length..]);
			}
		}
		return new Signed(status, subject, identity);
	}

	/// <summary>What the system says about one file: whether its signature holds, and who it names.</summary>
	private sealed record Signed(string? Status, string? Subject, HashSet<string> Identity);
}

/*
 * Assembles a one-line qualelia run command for the clipboard, quoting the vault path and project
 * for either a Windows or a POSIX terminal. It returns null instead of a command when the vault
 * path or project name holds characters these quoting rules cannot carry. Plain names go in bare.
 * A name that starts with a minus is passed as --project=. POSIX values that hold single quotes
 * are split into alternately quoted pieces.
 */
using System.Text;

namespace Qualelia.App.ViewModels;

/// <summary>
/// The run command the copy buttons place on a clipboard, built from the vault being revealed
/// and the environment being copied: <c>qualelia run --vault … -p … -- env</c>. Null for a vault
/// or name it could not hand to a terminal intact.
/// </summary>
internal static class CopiedRunCommand
{
	/// <summary>The note a copy explains itself with for an environment it offers no command for.</summary>
	internal const string NoCommandNote = "This environment's name holds characters a terminal could run, so qualelia offers no command to copy. Rename the environment to copy one.";

	/// <summary>The note the variables copies explain themselves with for a vault they offer no command for.</summary>
	internal const string NoCommandForVaultNote = "This vault's file path holds characters a terminal could run or change, so qualelia offers no command to copy. Move or rename the vault file to copy one.";

	/// <summary>The command that runs <paramref name="command"/> with the chosen environment, on this machine's terminal.</summary>
	internal static string? For(string? vault, string project, string? environment, string command)
		=> For(vault, project, environment, command, OperatingSystem.IsWindows());

	/// <summary>The command, for a terminal on the named platform - Windows quotes with double quotes, POSIX with single ones.</summary>
	internal static string? For(string? vault, string project, string? environment, string command, bool windows)
	{
		// The && binds first: a null vault skips the vault check entirely, while the project is
		// checked in every case.
		if (vault is not null && !IsCopyableVault(vault, windows) || !IsCopyable(project, windows))
		{
			return null;
		}

		var selectVault = vault is null ? string.Empty : $"{VaultArgument(vault, windows)} ";
		// A null environment leaves out the -p selector altogether.
		var selectEnvironment = environment is null ? string.Empty : $"-p {environment} ";
		// For example, vault "/v/a.kp", project "api", environment "dev", command "env" on POSIX
		// gives: qualelia run --vault '/v/a.kp' -p dev api -- env.
		return $"qualelia run {selectVault}{selectEnvironment}{ProjectArgument(project, windows)} -- {command}";
	}

	/// <summary>Whether an environment copied by hand should be named with its vault.</summary>
	/// <remarks>A copy made in the vault any command uses names no vault: the command's own vault is the default.</remarks>
	internal static bool NamesVault(string vault, string home, bool elsewhere)
		=> elsewhere || !Qualelia.Core.Settings.ChosenVault.Same(Qualelia.Core.Settings.ChosenVault.Read(home), vault);

	/// <summary>Whether a name qualelia has already accepted survives a terminal copy intact.</summary>
	internal static bool IsCopyable(string project, bool windows)
	{
		// A Windows terminal expands these inside the double quotes the command uses, and a
		// double quote of any kind ends them.
		if (windows)
		{
			return !project.Any(c => c is '!' or '$' or '%' or '`' || IsDoubleQuote(c));
		}

		// On POSIX every accepted name passes, because ProjectArgument quotes it or splits it into
		// pieces.
		return true;
	}

	/// <summary>Whether a vault's file path survives a terminal copy intact.</summary>
	internal static bool IsCopyableVault(string vault, bool windows)
	{
		// Control characters cannot be carried safely in a copied command.
		if (vault.Any(char.IsControl))
		{
			return false;
		}

		// A POSIX path with a backslash is refused outright; a Windows path is held to the name
		// rule and may hold neither a doubled nor a trailing backslash.
		if (!windows)
		{
			// A POSIX path passes as long as it holds no backslash.
			return !vault.Contains('\\', StringComparison.Ordinal);
		}

		// So a Windows path such as C:\vaults\ fails for its trailing backslash, and one holding a
		// doubled backslash fails anywhere in it.
		return IsCopyable(vault, windows) && !vault.Contains(@"\\", StringComparison.Ordinal) && !vault.EndsWith('\\');
	}

	/// <summary>The run command's vault selector, quoted as the terminal expands it.</summary>
	private static string VaultArgument(string vault, bool windows)
	{
		if (windows)
		{
			// The Windows path goes in double quotes as it stands; IsCopyableVault has already
			// refused the characters that would end or expand them.
			return $"--vault \"{vault}\"";
		}

		// single quotes in the path: the path goes in pieces with alternating quote marks.
		return vault.Any(IsSingleQuote) ? Pieces("--vault=", vault) : $"--vault '{vault}'";
	}

	/// <summary>
	/// Turns a project into its argument: "-x" becomes --project=-x, "my app" on POSIX becomes 'my
	/// app', and "my app" on Windows becomes "my app" in double quotes.
	/// </summary>
	private static string ProjectArgument(string project, bool windows)
	{
		// A project that begins with a minus would read as a flag, so it is given as the value
		// of --project= instead.
		var safeguarded = project.StartsWith('-') ? "--project=" : string.Empty;

		// Plain words need no quoting.
		if (project.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_'))
		{
			return safeguarded + project;
		}

		// Windows takes double quotes, POSIX single ones - or pieces when the name holds a single quote.
		return windows
			? $"\"{safeguarded}{project}\""
			: project.Any(IsSingleQuote)
				? Pieces("--project=", project)
				: $"'{safeguarded}{project}'";
	}

	/// <summary>
	/// One shell argument as a sequence of pieces with alternating quote marks: single quotes
	/// inside double quotes, everything else inside single ones.
	/// </summary>
	private static string Pieces(string option, string value)
	{
		// The option prefix is written bare, so a vault such as /a'b comes out as
		// --vault='/a'"'"'b'.
		var builder = new StringBuilder(option);
		for (var begin = 0; begin < value.Length;)
		{
			// Each pass takes the longest run of characters that are all single quotes or all not,
			// starting at begin.
			var single = IsSingleQuote(value[begin]);
			var end = begin;
			while (end < value.Length && IsSingleQuote(value[end]) == single)
			{
				end++;
			}

			// A run of single quotes is wrapped in double quotes and any other run in single
			// quotes; the shell joins the adjacent pieces into one argument.
			var quote = single ? '"' : '\'';
			builder.Append(quote).Append(value, begin, end - begin).Append(quote);
			begin = end;
		}

		return builder.ToString();
	}

	/// <summary>
	/// Typographic single quote marks count too, so they are never placed inside single-quoted
	/// text.
	/// </summary>
	private static bool IsSingleQuote(char c) => c is '\'' or '‘' or '’' or '‚' or '‛';

	/// <summary>
	/// Typographic double quote marks are refused on Windows along with the plain one.
	/// </summary>
	private static bool IsDoubleQuote(char c) => c is '"' or '“' or '”' or '„';
}

/*
 * Positional record data describing one resolved terminal launch; record value equality compares
 * the list and dictionary components by reference, not contents.
 */
using System.Collections.Generic;

namespace Qualelia.Core.Launch;

/// <summary>
/// A fully-resolved terminal launch under Qualelia's native launcher architecture:
/// "&lt;Opener&gt; &lt;OpenerArguments…&gt;", run with
/// Directory and OpenerEnvironment. Pure data, carrying the Command and its
/// Arguments alongside.
/// </summary>
public sealed record TerminalOpen(
	string Opener,
	IReadOnlyList<string> OpenerArguments,
	IReadOnlyDictionary<string, string> OpenerEnvironment,
	string Directory,
	string Command,
	IReadOnlyList<string> Arguments)
{
	/// <summary>
	/// Compile-time constant shared by every instance, not a record component, so it stays out of
	/// equality and deconstruction.
	/// </summary>
	public const string ShownName = "Terminal";
}

/*
 * References point either at a key in a project's environment profile or at a field of an entry,
 * and each renders its text through KpReferences.For.
 */
namespace Qualelia.Core;

public abstract record KpReference
{
	/// <summary>
	/// Declared abstract so each derived record must write its own text form instead of the default
	/// record printout.
	/// </summary>
	public abstract override string ToString();
}

public sealed record EnvReference(string Project, string Profile, string Key) : KpReference
{
	public override string ToString() => KpReferences.For(Project, Profile, Key);
}

public sealed record EntryReference(EntryName Entry, string Field) : KpReference
{
	public override string ToString() => KpReferences.For(Entry, Field);
}

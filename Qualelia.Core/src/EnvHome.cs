namespace Qualelia.Core;

/// <summary>The entry whose keys a shell is fed, and whether its file has to be created.</summary>
public sealed record EnvHome(EntryName Entry, bool Creates);

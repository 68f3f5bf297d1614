namespace Qualelia.Core.Import;

/// <summary>A source group an import left out, with the number of entries in it.</summary>
public sealed record ImportSkip(string SourceGroup, int EntryCount);

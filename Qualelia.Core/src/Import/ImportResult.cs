namespace Qualelia.Core.Import;

/// <summary>What an import added: its entries and groups, how many titles it found twice, and the edit it made to the vault.</summary>
public sealed record ImportResult(int Entries, int Groups, int DuplicateTitles, VaultEdit Edit);

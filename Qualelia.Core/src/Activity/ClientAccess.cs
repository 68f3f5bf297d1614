namespace Qualelia.Core.Activity;

/// <summary>What one client has done with this vault, counted for as long as the vault stays unlocked.</summary>
public sealed record ClientAccess(string Client, DateTimeOffset LastAt, int Releases, string How);

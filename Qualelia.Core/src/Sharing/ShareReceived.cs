namespace Qualelia.Core.Sharing;

/// <summary>A share's payload saved on this device, and anything that didn't survive.</summary>
/// <param name="Name">The name the payload was saved under on this device.</param>
/// <param name="Skipped">Paths the payload held that were not saved.</param>
public sealed record ShareReceived(EntryName Name, IReadOnlyList<string> Skipped);

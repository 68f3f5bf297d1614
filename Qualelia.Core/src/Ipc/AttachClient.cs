namespace Qualelia.Core.Ipc;

/// <summary>What an attaching client says of itself: its name, version, label and the folder it works in.</summary>
public sealed record AttachClient(string? Name, string? Version, string? Label, string? Folder = null);

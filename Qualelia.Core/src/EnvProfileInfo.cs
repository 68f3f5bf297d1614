namespace Qualelia.Core;

/// <summary>Lightweight info about a stored environment profile (without its variables).</summary>
public sealed record EnvProfileInfo(string Name, bool IsProtected);

namespace Qualelia.Core;

/// <summary>A single key/value environment variable.</summary>
public sealed record EnvVariable(string Key, string Value);

namespace Qualelia.Core.Shell;

/// <summary>
/// An entry left out of a shell export: <see cref="Name"/> is its name and <see cref="Why"/> the
/// reason <see cref="ShellExport.IsRefused"/> gave for it.
/// </summary>
public sealed record ShellRefusal(string Name, string Why);

namespace Qualelia.App.ViewModels;

/// <summary>
/// A starter custom field: its name and whether its value is protected.
/// </summary>
internal sealed record PresetField(string Name, bool IsProtected);

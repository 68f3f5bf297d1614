namespace Qualelia.App.ViewModels;

/// <summary>One field of a linked set, and the item it is read from.</summary>
internal sealed record LinkedFieldRow(string Field, string Entry);

namespace Qualelia.App.ViewModels;

/// <summary>A button a toast offers, with what it runs.</summary>
internal sealed record ToastAction(string Label, Action Run);

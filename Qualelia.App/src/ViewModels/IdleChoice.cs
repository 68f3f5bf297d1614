namespace Qualelia.App.ViewModels;

/// <summary>One choice in the idle-timeout picker: seconds, and the sentence it appears under.</summary>
internal sealed record IdleChoice(int Seconds, string Label);

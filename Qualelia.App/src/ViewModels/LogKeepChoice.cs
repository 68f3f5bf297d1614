namespace Qualelia.App.ViewModels;

/// <summary>One choice in the local-log retention picker: days, and the sentence it appears under.</summary>
internal sealed record LogKeepChoice(int Days, string Label);

namespace Qualelia.App.ViewModels;

/// <summary>One choice in the expiry-reminder picker: days, and the sentence it appears under.</summary>
internal sealed record ExpiryReminderChoice(int Days, string Label);

namespace Qualelia.Core.Approval;

/// <summary>
/// One of the user's items that could answer a request: its name and where a
/// site would show it to the person, for the choice "Answer with a different
/// item".
/// </summary>
public sealed record AnsweringItem(EntryName Name, string Username, string Url);

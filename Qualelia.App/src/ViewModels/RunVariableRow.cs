namespace Qualelia.App.ViewModels;

/// <summary>One variable a run fills in: its name, the item (and field) its value comes from, and whether it changes how programs start.</summary>
internal sealed record RunVariableRow(string Name, string Source, bool ChangesHowProgramsStart)
{
    /// <summary>The row as the run prompt lists it.</summary>
    internal string Detail => ChangesHowProgramsStart ? $"{Source} · changes how programs start" : Source;
}

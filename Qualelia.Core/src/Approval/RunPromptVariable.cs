namespace Qualelia.Core.Approval;

/// <summary>
/// One placeholder in a process launch profile, named and located so a consent prompt can say
/// what it is about to be filled with.
/// </summary>
/// <param name="Name">The placeholder's own name, as it was written — not our spelling of it.</param>
/// <param name="Entry">The entry whose field will supply it, named; the prompt never asks for an id.</param>
/// <param name="Field">Which field of that entry.</param>
public sealed record RunPromptVariable(string Name, string Entry, string Field)
{
    /// <summary>Whether <see cref="Name"/> names one of the variables that decides how the program is resolved.</summary>
    /// <remarks>
    /// Not re-derived here: that decision is <see cref="RunRequestRules" />'s, and asking the one
    /// place that makes it is what keeps this from becoming a second opinion about the same fact.
    /// </remarks>
    public bool ChangesHowProgramsStart => RunRequestRules.ChangesHowProgramsStart(Name);
}

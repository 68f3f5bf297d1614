using System.Collections.Generic;
using Qualelia.Core.Agents;

namespace Qualelia.App.ViewModels;

/// <summary>
/// The ways offered for one kind of field, and which one of them this agent is using.
/// </summary>
internal sealed record CategoryRow(
    FieldCategory Category,
    string Name,
    IReadOnlyList<CategoryChoice> Choices);

/// <summary>One of the choices, said as the user reads it.</summary>
/// <param name="Words">
/// The explanation under its name, worded for this kind of field.
/// </param>
internal sealed record CategoryChoice(
    FieldCategory Category,
    CategoryRule Rule,
    string Words,
    bool IsChosen);

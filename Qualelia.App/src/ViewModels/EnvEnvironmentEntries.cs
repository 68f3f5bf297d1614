/*
 * One stage of the open project with the items tagged into it, as the stage picker and the
 * Project menu see it; AddEntry starts tagging an item of the vault into this stage.
 */
using System.Windows.Input;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>A stage of the open project and its items.</summary>
internal sealed record EnvEnvironmentEntries(string Name, IReadOnlyList<EntryName> Members, ICommand AddEntry);

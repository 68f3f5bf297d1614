using CommunityToolkit.Mvvm.ComponentModel;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One vault and whether the connection being set up may draw on it - the row a person ticks
/// in the Connect sheet when choosing which of several vaults an agent reaches.
/// </summary>
internal sealed partial class ConnectVault(string path, bool chosen) : ObservableObject
{
	/// <summary>The vault file this row stands for, exactly as the app locates it.</summary>
	internal string Path { get; } = path;

	/// <summary>The file's name without its extension, the way every listing shows a vault.</summary>
	internal string Name { get; } = System.IO.Path.GetFileNameWithoutExtension(path);

	/// <summary>Whether the agent being set up may draw on this vault.</summary>
	[ObservableProperty]
	internal partial bool IsChosen { get; set; } = chosen;
}

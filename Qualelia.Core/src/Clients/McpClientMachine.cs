/*
 * Captures the home, app-data and PATH values the client readers use, either from a supplied
 * variable lookup or from this process. From reads each value through the lookup and keeps folders
 * only when they are absolute for the target platform. ForTheApp then fills missing folders from
 * .NET special folders and turns on the install-folder lookup only on macOS. Because From takes
 * the platform and lookup as arguments, it can describe another OS than the one running.
 */
namespace Qualelia.Core.Clients;

/// <summary>Everything about the machine the registration of qualelia in an MCP client is read against.</summary>
public sealed record McpClientMachine(
	McpClientPlatform Platform,
	string? Home,
	string? AppData,
	string? LocalAppData,
	string? PathVariable,
	string? PathExtensions,
	Func<string, string?> Variable,
	bool LooksInInstallFolders)
{
	/// <summary>The platform this process runs on.</summary>
	public static McpClientPlatform CurrentPlatform =>
		OperatingSystem.IsWindows() ? McpClientPlatform.Windows :
		OperatingSystem.IsMacOS() ? McpClientPlatform.MacOS :
		McpClientPlatform.Linux;

	public static McpClientMachine ForTheApp()
	{
		var platform = CurrentPlatform;
		// On Windows the folders come from USERPROFILE, APPDATA and LOCALAPPDATA, and PATHEXT is
		// read too. Elsewhere only HOME and PATH are read, and the app-data folders stay null.
		var env = From(Environment.GetEnvironmentVariable, platform);

		// Missing folders fall back to the .NET special folders.
		return platform is McpClientPlatform.Windows
			? env with
			{
				Home = env.Home ?? Folder(Environment.SpecialFolder.UserProfile),
				AppData = env.AppData ?? Folder(Environment.SpecialFolder.ApplicationData),
				LocalAppData = env.LocalAppData ?? Folder(Environment.SpecialFolder.LocalApplicationData),
			}
			: env with
			{
				Home = env.Home ?? Folder(Environment.SpecialFolder.UserProfile),
				LooksInInstallFolders = platform is McpClientPlatform.MacOS,
			};
	}

	/// <summary>
	/// From reads nothing from the process and always sets LooksInInstallFolders to false, so its
	/// result depends only on its arguments; the lookup is also stored for later use.
	/// </summary>
	public static McpClientMachine From(Func<string, string?> variable, McpClientPlatform platform)
	{
		ArgumentNullException.ThrowIfNull(variable);

		// A folder that is not absolute counts as unset.
		return platform is not McpClientPlatform.Windows
			? new(platform, Home("HOME"), null, null, Text("PATH"), null, variable, false)
			: new(platform, Home("USERPROFILE"), Home("APPDATA"), Home("LOCALAPPDATA"), Text("PATH"), Text("PATHEXT"), variable, false);

		// For example, HOME set to "~/me" is dropped as not absolute, and an empty variable counts
		// as unset through Text.
		string? Home(string name) => Text(name) is { } value && IsAbsolute(value, platform) ? value : null;
		string? Text(string name) => variable(name) is { Length: > 0 } value ? value : null;
	}

	/// <summary>
	/// Whether <paramref name="path"/> is absolute on <paramref name="platform"/>: rooted at a
	/// slash off Windows, a drive or a UNC path on it.
	/// </summary>
	internal static bool IsAbsolute(string path, McpClientPlatform platform) =>
		platform is not McpClientPlatform.Windows
			? path.StartsWith('/')
			: path.Length >= 3 && char.IsAsciiLetter(path[0]) && path[1] is ':' && IsSeparator(path[2])
			  || path.Length >= 2 && IsSeparator(path[0]) && IsSeparator(path[1]);

	private static bool IsSeparator(char c) => c is '/' or '\\';

	/// <summary>A special folder, when it is a full path.</summary>
	private static string? Folder(Environment.SpecialFolder folder)
	{
		// GetFolderPath gives an empty string for a missing folder. That, or a path that is not
		// fully qualified, becomes null, so the ?? in ForTheApp leaves the folder unset.
		var path = Environment.GetFolderPath(folder);

		return path is { Length: > 0 } && Path.IsPathFullyQualified(path) ? path : null;
	}
}

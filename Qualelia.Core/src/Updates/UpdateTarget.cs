/*
 * Decides whether this process is an install the updater may replace and, if so, which kind it is
 * and which path. ForThisProcess gathers the operating system, architecture, paths and AppImage
 * variables and hands them to Find. Find accepts only three installs: a macOS arm64 bundle that is
 * neither on a mounted volume nor translocated, the Windows x64 program in the per-user programs
 * folder, or a Linux x64 process running inside its AppImage mount. Rid and PackageName give the
 * asset name Updater downloads and expects in the checksum sidecar, such as
 * qualelia-app-1.2.0-win-x64.msi.
 */
using System.Runtime.InteropServices;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Updates;

/// <summary>What kind of install this program is, and where the updater puts the next version.</summary>
public sealed record UpdateTarget(UpdateKind Kind, string InstalledPath)
{
	/// <summary>The build the release workflow names in package file names.</summary>
	public string Rid => Kind switch
	{
		UpdateKind.MacBundle => "osx-arm64",
		UpdateKind.WindowsInstaller => "win-x64",
		_ => "linux-x64"
	};

	/// <summary>The release asset the release workflow publishes for this install.</summary>
	public string PackageName(SemanticVersion version) => Kind switch
	{
		UpdateKind.MacBundle => $"qualelia-app-{version}-{Rid}.dmg",
		UpdateKind.WindowsInstaller => $"qualelia-app-{version}-{Rid}.msi",
		_ => $"qualelia-app-{version}-{Rid}.AppImage"
	};

	/// <summary>Where this process runs from, if that is somewhere the updater should ever write.</summary>
	public static UpdateTarget? ForThisProcess()
	{
		// Any system other than macOS or Windows is tried as an AppImage; a missing process path
		// becomes empty, which every case rejects.
		return Find(
			OperatingSystem.IsMacOS() ? UpdateKind.MacBundle
			: OperatingSystem.IsWindows() ? UpdateKind.WindowsInstaller
			: UpdateKind.LinuxAppImage,
			RuntimeInformation.ProcessArchitecture,
			Environment.ProcessPath ?? string.Empty,
			AppContext.BaseDirectory,
			Environment.GetEnvironmentVariable("APPIMAGE"),
			Environment.GetEnvironmentVariable("APPDIR"),
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
	}

	/// <summary>As <see cref="ForThisProcess" />, with every platform fact passed in so the answer is testable anywhere.</summary>
	public static UpdateTarget? Find(UpdateKind platform, Architecture architecture, string processPath,
		string appDirectory, string? appImage, string? appDir, string localAppData)
	{
		switch (platform)
		{
			// A wrong architecture or an empty or null path falls through to default and returns
			// null.
			case UpdateKind.MacBundle when architecture == Architecture.Arm64 && processPath is not [] and not null:
			{
				// MacOS/qualelia, then the qualelia.app that holds it. Replacing a bundle someone built by hand is not offered.
				string? macOs = Path.GetDirectoryName(processPath);
				// For /Applications/qualelia.app/Contents/MacOS/qualelia these steps give
				// .../Contents and then /Applications/qualelia.app.
				string? contents = Path.GetDirectoryName(macOs);
				string? bundle = Path.GetDirectoryName(contents);
				// Each level's name is tested, and paths under /Volumes/ and translocated copies
				// are refused; all comparisons are ordinal, so case must match.
				if (bundle is null
				    || !string.Equals(Path.GetFileName(macOs), "MacOS", StringComparison.Ordinal)
				    || !string.Equals(Path.GetFileName(contents), "Contents", StringComparison.Ordinal)
				    || !bundle.EndsWith(".app", StringComparison.Ordinal)
				    || Linking.MacCliLink.IsTransient(bundle))
				{
					return null;
				}
				return new UpdateTarget(UpdateKind.MacBundle, bundle);
			}
			case UpdateKind.WindowsInstaller when architecture == Architecture.X64 && processPath is not [] and not null
			                                                                        && localAppData is not [] and not null:
			{
				// The installer puts the app here; anywhere else is someone's own build and gets no msiexec.
				string expected = Path.GetFullPath(Path.Combine(localAppData, "Programs", "qualelia"));
				// Both sides go through GetFullPath and compare ignoring case, so the executable
				// must sit directly in %LOCALAPPDATA%\Programs\qualelia; a subfolder or another
				// drive fails.
				if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(processPath)), expected, StringComparison.OrdinalIgnoreCase))
				{
					return null;
				}
				// The executable itself is the installed path, since its signature is what the
				// Windows update compares against.
				return new UpdateTarget(UpdateKind.WindowsInstaller, Path.GetFullPath(processPath));
			}
			// Both APPIMAGE and APPDIR must be set and non-empty.
			case UpdateKind.LinuxAppImage when architecture == Architecture.X64 && appImage is not [] and not null
			                              && appDir is not [] and not null:
			{
				// Only an app running from inside the image's mount belongs to that image.
				string mount = Path.GetFullPath(appDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				// The separator added to the mount keeps a base directory of /tmp/.mount_abc/ from
				// matching a mount of /tmp/.mount_ab.
				if (!Path.GetFullPath(appDirectory).StartsWith(mount, StringComparison.Ordinal))
				{
					return null;
				}
				// The image file named by APPIMAGE is what gets replaced, not the mount point.
				return new UpdateTarget(UpdateKind.LinuxAppImage, Path.GetFullPath(appImage));
			}
			default:
				return null;
		}
	}
}

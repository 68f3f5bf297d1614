/*
 * Finds out whether the release feed offers a version newer than the running one and, on request,
 * stages that release for installation. CheckAsync reads the small feed file. InstallAsync takes
 * the offer CheckAsync returned, empties the staging folder and lets StageAsync do the download.
 * StageAsync fetches the checksum sidecar, downloads the package beside it as a partial file,
 * hashes it and only then gives it its real name. The platform object chosen in ForThisProcess
 * then runs its own checks in a work folder and returns the launch. Every refusal or exception
 * empties the staging folder again, so only a ready release keeps files on disk.
 */
using System.Buffers;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Updates;

/// <summary>Checks the release feed for a newer qualelia and installs one.</summary>
public sealed class Updater : IDisposable
{
	/// <summary>The feed the release workflow publishes.</summary>
	internal const string FeedPath = "latest.json";

	/// <summary>Downloads are held here until applied; the relaunched process removes them.</summary>
	internal const string StagingDirectoryName = "updates";

	/// <summary>A sha256 sidecar is <c>64 hex + "  " + name</c>; no more than this is read of one.</summary>
	private const int _checksumBytes = 1024;

	private readonly UpdateClient _client;
	private readonly IPlatformUpdate _platform;
	private readonly string _staging;
	/// <summary>
	/// Handler behind _client that Dispose releases; when it is null, whoever built the updater
	/// keeps that duty.
	/// </summary>
	private readonly IDisposable? _transport;

	internal Updater(
		UpdateClient client,
		SemanticVersion running,
		UpdateTarget target,
		string staging,
		IPlatformUpdate platform,
		IDisposable? transport = null)
	{
		_client = client;
		Running = running;
		Target = target;
		_staging = staging;
		_platform = platform;
		_transport = transport;
	}

	public SemanticVersion Running { get; }

	public UpdateTarget Target { get; }

	/// <summary>The updater for this process, or <c>null</c> when <see cref="CoreInfo.Version" /> or the install location is not one the feed could offer.</summary>
	public static Updater? ForThisProcess(string home)
	{
		UpdateTarget? target = UpdateTarget.ForThisProcess();
		// Either a location with no package in the feed or a version string that does not parse
		// means no updater at all.
		if (target is null || !SemanticVersion.TryParse(CoreInfo.Version, out SemanticVersion running))
		{
			return null;
		}
		DetachedLauncher launcher = new();
		// Find yields only three kinds, so the fallback arm is the AppImage case.
		IPlatformUpdate platform = target.Kind switch
		{
			UpdateKind.MacBundle => new MacBundleUpdate(new Processes.SystemProcessRunner(), launcher),
			UpdateKind.WindowsInstaller => new WindowsInstallerUpdate(new Processes.SystemProcessRunner(), launcher,
				Environment.GetFolderPath(Environment.SpecialFolder.Windows)),
			_ => new LinuxAppImageUpdate(launcher)
		};
		// One handler serves the client and is kept as _transport, so disposing the updater closes
		// its connections.
		HttpMessageHandler transport = UpdateClient.CreateTransport();
		return new Updater(new UpdateClient(transport, UpdateClient.Origin, running.ToString()), running, target,
			Path.Combine(home, StagingDirectoryName), platform, transport);
	}

	/// <summary>Reads the feed in the background. Nothing is installed and nothing is leaked if it fails.</summary>
	public async Task<UpdateCheck> CheckAsync(CancellationToken ct)
	{
		// At most 4096 bytes are read; null from the client counts as an unread feed.
		byte[]? published = await _client.ReadAsync(FeedPath, 4096, ct).ConfigureAwait(false);
		// The flag says the feed was read and parsed; the offer is set only when the feed is
		// offered to Running, so an install already current gets (true, null).
		return published is not null && UpdateFeed.TryRead(published, out UpdateFeed feed)
			? new UpdateCheck(true, feed.IsOfferedTo(Running) ? feed : null)
			: new UpdateCheck(false, null);
	}

	/// <summary>Downloads, checks and prepares the offered release; <see cref="UpdateInstall.IsReady" /> only once it verified.</summary>
	public async Task<UpdateInstall> InstallAsync(UpdateFeed offer, IProgress<UpdateProgress>? progress, CancellationToken ct)
	{
		ArgumentNullException.ThrowIfNull(offer);
		// Checked again here, so a stale or foreign offer is refused before anything touches disk.
		if (!offer.IsOfferedTo(Running))
		{
			return UpdateInstall.Refused(UpdateRefusal.NotNewer);
		}
		// Starting empty keeps files of an earlier attempt from colliding with this download.
		ClearStaging();
		try
		{
			UpdateInstall result = await StageAsync(offer.Version, progress, ct).ConfigureAwait(false);
			// Only a ready result may keep its files, since its launch still needs the staged
			// package.
			if (!result.IsReady)
			{
				ClearStaging();
			}
			return result;
		}
		catch
		{
			// Cancellation and I/O failures leave nothing behind either; the exception still
			// reaches the caller.
			ClearStaging();
			throw;
		}
	}

	/// <summary>Empties the staging folder, so the next download starts from nothing.</summary>
	public void ClearStaging()
	{
		try
		{
			if (Directory.Exists(_staging))
			{
				HomeFiles.DeleteFolder(_staging);
			}
		}
		catch (Exception e) when (e is IOException or UnauthorizedAccessException)
		{
			// Leftover, not abandoned: a later relaunch finishes the job. Propagating would crash the app at startup.
		}
	}

	public void Dispose() => _transport?.Dispose();

	/// <summary>The digest in a <c>shasum</c> sidecar whose name is exactly <paramref name="name" />.</summary>
	internal static bool TryReadChecksum(byte[] published, string name, out byte[] hash)
	{
		// Set before any check, so every false return hands back an empty array.
		hash = [];
		string text = Encoding.UTF8.GetString(published);
		if (text.EndsWith('\n'))
		{
			text = text[..^1];
		}
		if (text.EndsWith('\r'))
		{
			text = text[..^1];
		}
		// For a 37-character name the whole text must be exactly 103 characters: 64 hex digits,
		// then two spaces or a space and an asterisk, then the name, compared ordinally. The hex
		// test runs last, so FromHexString below only ever sees valid digits.
		if (text.Length != 64 + 2 + name.Length
		    || text[64..66] is not ("  " or " *")
		    || !string.Equals(text[66..], name, StringComparison.Ordinal)
		    || !text[..64].All(char.IsAsciiHexDigit))
		{
			return false;
		}
		hash = Convert.FromHexString(text[..64]);
		return true;
	}

	/// <summary>Downloads one release into its own folder under the staging folder.</summary>
	private async Task<UpdateInstall> StageAsync(SemanticVersion version, IProgress<UpdateProgress>? progress, CancellationToken ct)
	{
		string name = Target.PackageName(version);
		// Release paths look like v1.2.0/ followed by the asset name.
		string release = $"v{version}/";

		progress?.Report(new UpdateProgress(UpdateStage.Downloading, 0));
		byte[]? published = await _client.ReadAsync(release + name + ".sha256", _checksumBytes, ct).ConfigureAwait(false);
		if (published is null)
		{
			return UpdateInstall.Refused(UpdateRefusal.Unreachable);
		}
		// An unparseable sidecar is reported the same way as a wrong digest.
		if (!TryReadChecksum(published, name, out byte[] expected))
		{
			return UpdateInstall.Refused(UpdateRefusal.ChecksumMismatch);
		}

		string folder = Path.Combine(_staging, version.ToString());
		HomeFiles.CreateOwnerOnlyFolder(_staging);
		HomeFiles.CreateOwnerOnlyFolder(folder);
		string package = Path.Combine(folder, name);
		// The download goes to a .part name, and the real package name is given only after the
		// hash matched.
		string partial = package + ".part";
		await using (FileStream fileStream = HomeFiles.Create(partial))
		{
			bool whole = await _client.DownloadAsync(release + name, fileStream, new Fraction(progress), ct).ConfigureAwait(false);
			// Returning inside the using still closes the stream; InstallAsync then removes the
			// partial file.
			if (!whole)
			{
				return UpdateInstall.Refused(UpdateRefusal.Unreachable);
			}
		}

		progress?.Report(new UpdateProgress(UpdateStage.Verifying, null));
		byte[] actual;
		// The digest is taken from the written file rather than the network stream, so it covers
		// what actually landed on disk.
		await using (FileStream fileStream = File.OpenRead(partial))
		{
			actual = await SHA256.HashDataAsync(fileStream, ct).ConfigureAwait(false);
		}
		if (!CryptographicOperations.FixedTimeEquals(actual, expected))
		{
			// Whoever wrote the release wrote the sidecar, so this catches a wire error and not a compromise.
			return UpdateInstall.Refused(UpdateRefusal.ChecksumMismatch);
		}
		HomeFiles.MoveWithoutReplacing(partial, package);

		string work = Path.Combine(folder, "work");
		HomeFiles.CreateOwnerOnlyFolder(work);
		// Prepare is synchronous and may run external tools, so it runs on the thread pool; the
		// token only stops it before it starts.
		UpdateInstall app = await Task.Run(() => _platform.Prepare(package, version, Target, work), ct).ConfigureAwait(false);
		if (app.IsReady)
		{
			// Installing is reported once the launch is ready; the install itself happens only
			// when that launch is invoked.
			progress?.Report(new UpdateProgress(UpdateStage.Installing, null));
		}
		return app;
	}

	/// <summary>Reports the package download's progress as the downloading stage.</summary>
	private sealed class Fraction(IProgress<UpdateProgress>? progress) : IProgress<double>
	{
		/// <summary>
		/// Wraps each download fraction in a Downloading report, continuing the 0 reported before
		/// the sidecar fetch.
		/// </summary>
		public void Report(double value) => progress?.Report(new UpdateProgress(UpdateStage.Downloading, value));
	}
}

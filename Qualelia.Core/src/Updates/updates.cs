/*
 * Describes updating the app: the package kind per platform, the stages progress names in the
 * order Downloading, Verifying, Installing, why an update was refused, and the interfaces that
 * prepare a downloaded package and start the installer.
 */
namespace Qualelia.Core.Updates;

/// <summary>What kind of native package the platform consumes.</summary>
public enum UpdateKind { MacBundle, WindowsInstaller, LinuxAppImage }

/// <summary>The stage an update is at, so progress can name it.</summary>
public enum UpdateStage { Downloading, Verifying, Installing }

/// <summary>Why an update was refused.</summary>
public enum UpdateRefusal
{
    /// <summary>The download failed.</summary>
    Unreachable,
    ChecksumMismatch,
    SignatureInvalid,

    /// <summary>Verified, but the certificate behind the signature is not ours.</summary>
    WrongPublisher,

    /// <summary>The running copy is unsigned or untraceable.</summary>
    UnsignedRunningCopy,

    /// <summary>The replacement is not notarised.</summary>
    NotNotarized,
    NotNewer,

    /// <summary>The file could not be put in place, or would not run afterwards.</summary>
    CannotReplace,
}

/// <summary>Prepares a downloaded package for installing on this platform.</summary>
internal interface IPlatformUpdate
{
    /// <summary>
    /// Takes the package path, its version, the target and a staging location, and returns an
    /// UpdateInstall.
    /// </summary>
    UpdateInstall Prepare(string package, Infrastructure.SemanticVersion version, UpdateTarget target, string staging);
}

/// <summary>Port in front of how the installer is started, so starting it is a recorded
/// call in the tests.</summary>
internal interface IUpdateLauncher
{
    void Start(string fileName, IReadOnlyList<string> arguments);
}

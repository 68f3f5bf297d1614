/*
 * Works out which vault qualelia would open, from the --vault flag, QUALELIA_VAULT or the choice
 * saved in app.toml, and checks it by reading its KeePass header. Read returns as soon as
 * something blocks opening, giving a single Fix finding and a matching VaultState. Otherwise the
 * state is Ok, with an Ok finding plus optional notes about weak key settings or a different saved
 * choice.
 */
using System.Globalization;
using Qualelia.Core.Audit;
using Qualelia.Core.Settings;

namespace Qualelia.Core.Health;

/// <summary>How the vault qualelia would open looks.</summary>
public sealed record VaultReading(VaultState State, VaultSource Source, string? Path, IReadOnlyList<HealthFinding> Findings)
{
    /// <summary>
    /// Subject shared by every vault finding, so they group under one name.
    /// </summary>
    private const string Subject = "vault";

    /// <summary>Find the vault in use and check that it can be opened.</summary>
    public static VaultReading Read(HealthScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        string settingsPath = QualeliaHome.SettingsPath(scope.Home);
        bool loaded = AppSettings.TryLoad(settingsPath, out var settings, out var error);
        string? variable = scope.Environment("QUALELIA_VAULT");
        string? chosen = settings.Vault;

        if (!VaultLocation.TryResolve(scope.NamedVault, variable, chosen, out var path, out _))
        {
            // An unreadable app.toml is reported only when no vault resolves; a vault named by the
            // flag or the variable hides that error.
            if (!loaded)
            {
                return Found(VaultState.AppTomlUnreadable, VaultSource.None, null,
                    new HealthFinding(HealthArea.Vault, Subject, HealthStatus.Fix, "no vault is chosen: app.toml could not be read (" + error + ")")
                    {
                        Where = settingsPath,
                        Fix = "fix or delete " + settingsPath + ", then run `qualelia use <path>`",
                    });
            }
            return Found(VaultState.None, VaultSource.None, null,
                new HealthFinding(HealthArea.Vault, Subject, HealthStatus.Fix, "no vault is chosen")
                {
                    Fix = "open your vault in the qualelia app, or run `qualelia use <path>`",
                });
        }

        // The source is inferred from which input is non-empty: the flag first, then the variable,
        // otherwise the saved choice.
        VaultSource source = !string.IsNullOrEmpty(scope.NamedVault) ? VaultSource.Flag
            : !string.IsNullOrEmpty(variable) ? VaultSource.Variable
            : VaultSource.Choice;
        string named = source switch
        {
            VaultSource.Flag => "the vault named with --vault",
            VaultSource.Variable => "the vault named by QUALELIA_VAULT",
            _ => "the chosen vault",
        };

        // Reading the header only checks the file and its result is discarded; the not-found
        // filter must come before the IOException one because both exceptions it names derive from
        // IOException.
        try
        {
            KdbxHeader.Read(path);
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            return Found(VaultState.Missing, source, path, Fixed(named + " is missing", "run `qualelia use <path>` to choose your vault, or `qualelia init <path>` to create it"));
        }
        catch (VaultException)
        {
            return Found(VaultState.NotKeePass, source, path, Fixed(named + " is not a KeePass database", "run `qualelia use <path>` with your vault"));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return Found(VaultState.Unreadable, source, path, Fixed(named + " could not be read: " + ex.Message, "check that you can read it"));
        }

        List<HealthFinding> findings =
        [
            new HealthFinding(HealthArea.Vault, Subject, HealthStatus.Ok, named + " is a KeePass database") { Where = path },
        ];
        // A null derivation adds no note.
        var derivation = VaultKeyDerivation.Read(path);
        if (derivation is { IsWeakerThanQualelias: true })
        {
            findings.Add(new HealthFinding(HealthArea.Vault, Subject, HealthStatus.Note, named + " protects its password with older, weaker settings (" + Described(derivation) + ")")
            {
                Fix = "open it in the qualelia app and choose Strengthen in Security",
            });
        }
        // When the flag or variable overrides a different saved choice, the note points at that
        // saved choice, which AI tools still use.
        if (source != VaultSource.Choice && chosen is not null && !ChosenVault.Same(chosen, path))
        {
            findings.Add(new HealthFinding(HealthArea.Vault, Subject, HealthStatus.Note, "AI tools use the chosen vault unless their registration names one")
            {
                Where = chosen,
            });
        }
        return new VaultReading(VaultState.Ok, source, path, findings);

        HealthFinding Fixed(string says, string fix) =>
            new(HealthArea.Vault, Subject, HealthStatus.Fix, says) { Where = path, Fix = fix };
    }

    /// <summary>
    /// AES-KDF shows only its name, while other functions list their parameters; memory is
    /// converted from bytes by integer division, so 67108864 reads 64 MiB, and the invariant
    /// culture keeps the numbers the same in every locale.
    /// </summary>
    private static string Described(VaultKeyDerivation derivation) =>
        derivation.Function == KeyDerivationFunction.AesKdf
            ? derivation.Name
            : string.Create(CultureInfo.InvariantCulture,
                $"{derivation.Name}, memory {derivation.Memory / 1048576UL} MiB, iterations {derivation.Iterations}, parallelism {derivation.Parallelism}");

    private static VaultReading Found(VaultState state, VaultSource source, string? path, HealthFinding finding) =>
        new(state, source, path, [finding]);
}

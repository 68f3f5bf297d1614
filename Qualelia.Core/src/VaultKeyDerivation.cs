/*
 * Describes a vault's key derivation function and its cost. It compares these settings with the
 * ones qualelia writes new vaults under, and raises weaker settings to meet them. Qualelias builds
 * a new record on every read, so IsWeakerThanQualelias, Strengthened and the printed form all
 * compare against the targets that apply when they run. Read fills a record from a vault header
 * through KeePassInterop.Probe.
 */
using System;
using System.Text;
using Qualelia.Core.Internal;

namespace Qualelia.Core;

/// <summary>The key derivation settings a vault's header names: the function and its cost parameters.</summary>
public sealed record VaultKeyDerivation
{
    /// <summary>Initializes a vault key derivation from its function and cost parameters.</summary>
    /// <param name="Function">The key derivation function.</param>
    /// <param name="Iterations">The iteration count.</param>
    /// <param name="Memory">The memory cost in bytes.</param>
    /// <param name="Parallelism">The degree of parallelism.</param>
    public VaultKeyDerivation(KeyDerivationFunction Function, ulong Iterations, ulong Memory, uint Parallelism)
    {
        this.Function = Function;
        this.Iterations = Iterations;
        this.Memory = Memory;
        this.Parallelism = Parallelism;
    }

    /// <summary>The key derivation function.</summary>
    public KeyDerivationFunction Function { get; init; }

    /// <summary>The iteration count.</summary>
    public ulong Iterations { get; init; }

    /// <summary>The memory cost in bytes.</summary>
    public ulong Memory { get; init; }

    /// <summary>The degree of parallelism.</summary>
    public uint Parallelism { get; init; }

    /// <summary>The settings a vault qualelia itself creates is written under.</summary>
    public static VaultKeyDerivation Qualelias =>
        new(KeyDerivationFunction.Argon2d, TestKeyDerivation.Applies ? TestKeyDerivation.Iterations : KdbxFormat.Argon2Iterations,
            TestKeyDerivation.Applies ? TestKeyDerivation.Memory : KdbxFormat.Argon2Memory, KdbxFormat.Argon2Parallelism);

    /// <summary>Whether these settings are cheaper to guess against than qualelia's own.</summary>
    public bool IsWeakerThanQualelias
    {
        get
        {
            // AES-KDF counts as weaker whatever its parameters. Argon2d and Argon2id count as
            // weaker when any one parameter falls short. For example, Argon2id with 4 iterations,
            // 32 MiB and parallelism 4 fails on memory against the usual target of 64 MiB (1 << 26
            // bytes). A function that is none of these three is never reported weaker.
            VaultKeyDerivation targets = Qualelias;
            return Function == KeyDerivationFunction.AesKdf
                   || IsArgon2 && (Iterations < targets.Iterations || Memory < targets.Memory
                                                                   || Parallelism < targets.Parallelism);
        }
    }

    /// <summary>These settings raised to at least qualelia's own; nothing is ever lowered to meet the targets.</summary>
    public VaultKeyDerivation Strengthened
    {
        get
        {
            // Non-Argon2 settings are replaced wholesale by the targets, which switches the
            // function to Argon2d. Argon2 settings keep their own variant, and each parameter
            // takes the larger value. For example, Argon2id with 10 iterations, 32 MiB and
            // parallelism 1 becomes Argon2id, 10, 64 MiB, 2.
            VaultKeyDerivation targets = Qualelias;
            if (!IsArgon2)
            {
                return targets;
            }

            return new VaultKeyDerivation(Function, Math.Max(Iterations, targets.Iterations),
                Math.Max(Memory, targets.Memory), Math.Max(Parallelism, targets.Parallelism));
        }
    }

    private bool IsArgon2 => Function == KeyDerivationFunction.Argon2d || Function == KeyDerivationFunction.Argon2id;

    /// <summary>
    ///     The display name of the key derivation function.
    /// </summary>
    public string Name =>
        Function switch
        {
            KeyDerivationFunction.AesKdf => "AES-KDF",
            KeyDerivationFunction.Argon2d => "Argon2d",
            KeyDerivationFunction.Argon2id => "Argon2id",
            _ => "unknown",
        };

    /// <summary>
    ///     Reads the key derivation settings from a vault's header.
    /// </summary>
    public static VaultKeyDerivation? Read(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        // Returns null when the probe returns null. The probe's out message is discarded, so the
        // reason a header could not be read is not passed on.
        return KeePassInterop.Probe(path, out string? _)?.KeyDerivation;
    }

    public void Deconstruct(out KeyDerivationFunction Function, out ulong Iterations, out ulong Memory,
        out uint Parallelism)
    {
        Function = this.Function;
        Iterations = this.Iterations;
        Memory = this.Memory;
        Parallelism = this.Parallelism;
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Function = ").Append(Function);
        builder.Append(", Iterations = ").Append(Iterations);
        builder.Append(", Memory = ").Append(Memory);
        builder.Append(", Parallelism = ").Append(Parallelism);
        // The printed form includes the derived weakness verdict and display name, so each call to
        // ToString reads the current targets.
        builder.Append(", IsWeakerThanQualelias = ").Append(IsWeakerThanQualelias);
        builder.Append(", Name = ").Append(Name);
        return true;
    }
}

/*
 * Switches vault key derivation to one iteration and 1 MiB when Cheap is on, unless a Production
 * scope is active.
 */
using KeePassLib.Keys;

namespace Qualelia.Core.Internal;

/// <summary>
/// Cheap key-derivation parameters for tests. When <see cref="Cheap"/> is set they apply, except inside a
/// <see cref="Production"/> scope, where the production parameters are kept.
/// </summary>
internal static class TestKeyDerivation
{
    internal const ulong Iterations = 1;
    internal const ulong Memory = 1024UL * 1024; // 1 MiB, in bytes

    /// <summary>
    /// Because Production is not async, the value it sets stays in the caller's flow and follows it
    /// through awaits.
    /// </summary>
    private static readonly AsyncLocal<bool> _production = new();

    internal static bool Cheap { get; set; }
    internal static bool Applies => Cheap && !_production.Value;

    internal static IDisposable Production()
    {
        _production.Value = true;
        return new Restore();
    }

    private sealed class Restore : IDisposable
    {
        public void Dispose() => _production.Value = false;
    }
}

/*
 * Keeps per-async-flow lists of cancellation tokens. Add appends to the current list, AddOwner
 * appends to both the current and owner lists, and ByOwner reports whether any owner token has
 * been cancelled. Each list is replaced with a fresh array rather than changed in place.
 */
using System.Threading;

namespace Qualelia.Core.Approval;

/// <summary>
/// 現在の処理に伝わる中止トークン置き場。今の処理に伝わるトークンと、持ち主の対話のトークンとを分けて持つ。
/// 処理ごとに直列で動くので、共有して持たなくてよい。持ち主の居ない処理では何も無い。
/// </summary>
public static class Withdrawals
{
    private static readonly AsyncLocal<CancellationToken[]?> _current = new();
    private static readonly AsyncLocal<CancellationToken[]?> _owners = new();

    /// <summary>今の処理に伝わっているトークン。無ければ空。</summary>
    public static IReadOnlyList<CancellationToken> Current => _current.Value ?? [];

    /// <summary>今の処理の持ち主の対話が終わったか。</summary>
    public static bool ByOwner => _owners.Value is { } tokens
        && Array.Exists(tokens, static token => token.IsCancellationRequested);

    /// <summary>トークンを一つ足した新しい列を置く。親と子の処理が同じ参照を使うため、元の配列には触れない。</summary>
    public static void Add(CancellationToken token)
        => _current.Value = [.. Current, token];

    /// <summary>
    /// トークンを足し、持ち主の対話のトークンとしても覚える。
    /// </summary>
    public static void AddOwner(CancellationToken token)
    {
        Add(token);
        // An unset owner list starts as a one-element array, so ByOwner stays false until an owner
        // token exists and is cancelled.
        _owners.Value = _owners.Value is { } tokens ? [.. tokens, token] : [token];
    }
}

using Qualelia.Infrastructure;

namespace Qualelia.Core.Sharing;

/// <summary>共有の作成条件。</summary>
/// <param name="Entry">対象の項目。</param>
/// <param name="Field">渡す項目の欄。</param>
/// <param name="Ttl">送ったものの生存時間。</param>
/// <param name="Views">表示できる回数。</param>
/// <param name="Passphrase">合言葉。</param>
/// <param name="Recipient">宛先のアドレス。</param>
public sealed record ShareRequest(EntryName Entry, string Field, TimeSpan Ttl, int Views, SecretBuffer? Passphrase, string? Recipient);

/// <summary>送信の結果。</summary>
/// <param name="Ok">false なら Failure と Message に理由がある。</param>
public sealed record ShareOutcome(bool Ok, string? Link, ShareInfo? Info, ShareFailure Failure, string Message)
{
    /// <summary>リンクの中身は表示しない。</summary>
    public override string ToString() =>
        $"ShareOutcome {{ Ok = {Ok}, Link = {(Link == null ? "null" : "(redacted)")}, Info = {Info}, Failure = {Failure}, Message = {Message} }}";
}

/// <summary>失効タスクの結果。</summary>
/// <param name="Failure">null 以外なら Vault を読めなかった。件数は 0。</param>
public sealed record ExpiredShares(int Forgotten, string? Failure);

/*
 * Checks agent names. IsValid accepts the wildcard "*" outright. It rejects other names that are
 * empty, too long, changed by the sanitizer, or contain a quote or backslash. IsNamed additionally
 * rejects the empty string and the wildcard.
 */
namespace Qualelia.Core.Agents;

/// <summary>
/// 案の名の決まり。名を引数から得る経路はこれで調べる。
/// </summary>
public static class AgentNames
{
    /// <summary>「どの案でも」を指す名。</summary>
    public const string Any = "*";

    /// <summary>名の長さの上限。</summary>
    public const int MaximumLength = 64;

    /// <summary>
    /// 名の検査。「どの案でも」(<see cref="Any"/>)は通し、
    /// 違えば <paramref name="error"/> に理由を入れて偽を返す(鍵・平文・秘匿値は含めない)。
    /// </summary>
    /// <remarks>
    /// 空の名と長すぎる名は弾く。EntryNameSanitizer が手を加える字を含む名、引用符(")と逆斜線(\)を含む名も弾く。
    /// </remarks>
    public static bool IsValid(string name, out string error)
    {
        ArgumentNullException.ThrowIfNull(name);
        // The match is exact and ordinal, so " *" is not the wildcard and must pass the full
        // checks.
        if (string.Equals(name, Any, StringComparison.Ordinal))
        {
            error = string.Empty;
            return true;
        }
        // Length counts UTF-16 units, so 64 passes and 65 or 0 fails. WasAltered rejects any name
        // the sanitizer would change.
        if (name.Length is > MaximumLength or 0
            || EntryNameSanitizer.Sanitize(name, MaximumLength).WasAltered
            || name.Contains('"', StringComparison.Ordinal)
            || name.Contains('\\', StringComparison.Ordinal))
        {
            // The message is fixed and never echoes the rejected name.
            error = $"an agent's name is \"{Any}\" or 1 to {MaximumLength} characters with no quote, backslash, slash or control character";
            return false;
        }
        error = string.Empty;
        return true;
    }

    /// <summary>値が一つの案の名を指しているか。空と <see cref="Any"/> は指さない。</summary>
    public static bool IsNamed([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? label)
        => label is { Length: > 0 }
           && !string.Equals(label, Any, StringComparison.Ordinal)
           && IsValid(label, out _);
}

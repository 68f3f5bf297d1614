/*
 * Derives name-based version 5 UUIDs in the fixed Namespace. Agent hashes the name as given. Group
 * prefixes a slash, so group "a" and agent "a" hash different input. Both go through Version5,
 * which hashes the namespace bytes followed by the name's UTF-8 bytes.
 */
using System.Security.Cryptography;
using System.Text;

namespace Qualelia.Core.Agents;

/// <summary>
/// 案の名を、世界で同じ値になる目印に定める計算。姿は RFC 4122 の 版5。
/// </summary>
public static class AcafIds
{
    /// <summary>
    /// 案を指す目印を敷く場所になる、決まった地図の目印。
    /// 版5は土台の値と名だけから値を出すので、世界で同じと言うにはこの二つが世界で同じでなければならない。
    /// だからこの値は変えない。
    /// </summary>
    public static readonly Guid Namespace = new("919d7b74-6e77-5fb0-99eb-74758c119d7d");

    /// <summary>AgentName から、世界で同じ値になる目印を出す。</summary>
    public static Guid Agent(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        return Version5(name);
    }

    /// <summary>案の一組から、世界で同じ値になる一つの目印を出す。</summary>
    public static Guid Group(string groupPath)
    {
        ArgumentNullException.ThrowIfNull(groupPath);
        return Version5('/' + groupPath);
    }

    private static Guid Version5(string name)
    {
        // The buffer is the 16 namespace bytes plus the UTF-8 length of the name, so a name of
        // "ab" gives 18 bytes.
        var bytes = new byte[Namespace.ToByteArray(bigEndian: true).Length + Encoding.UTF8.GetByteCount(name)];
        var written = 0;
        // The namespace is written big-endian, so the hashed bytes match its textual form.
        Namespace.ToByteArray(bigEndian: true).CopyTo(bytes.AsSpan(written));
        written += Namespace.ToByteArray(bigEndian: true).Length;
        Encoding.UTF8.GetBytes(name, bytes.AsSpan(written));

        var hash = SHA1.HashData(bytes);                                   // 名は鍵ではなく上書きも消去も不要
        hash[6] = (byte)((hash[6] & 0x0F) | 0x50);                         // 版を5に
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);                         // 変種

        // Only the first 16 of SHA-1's 20 bytes are kept, and they are read big-endian so the set
        // bits land in the version and variant fields.
        return new Guid(hash.AsSpan(0, 16), bigEndian: true);
    }
}

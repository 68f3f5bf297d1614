/*
 * Stores a received share in the vault, or writes one shared field into an existing entry. AddItem
 * splits the payload into standard values (username, password, url, notes) and extra fields, then
 * creates a single entry tagged SharedTag. Extra fields it cannot write are returned by name
 * instead of being dropped. FreeTitle picks a top-level title that AddItem can use, and Replaces
 * tells the caller whether AddToField would overwrite a value that is already there.
 */
using Qualelia.Infrastructure;

namespace Qualelia.Core.Sharing;

/// <summary>
/// 受け取った共有を Vault へ残す。詳細は docs/item-sharing.md ## 受け取り。
/// 保存は独立した 1 件として通常と同じ書き方を通る — 既存の項目を黙って
/// 上書きしない。
/// </summary>
public static class ShareReceipt
{
    /// <summary>受け取った共有であることを示す予約タグ。表示名は利用者が付け替えられる。</summary>
    public const string SharedTag = "shared";

    /// <summary>共有を 1 件の項目として Vault へ納める。項目として書けなかった入力は捨てず持たせる。</summary>
    public static ShareReceived AddItem(Vault vault, SharePayload payload, string title, string sharedBy)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(payload);
        ArgumentNullException.ThrowIfNull(title);

        // Reads the first field whose name matches exactly, so a later duplicate is ignored; a
        // missing field becomes an empty string.
        string Standard(string name) => payload.Fields.FirstOrDefault(i => i.Name == name)?.Value ?? string.Empty;

        var extras = new List<FieldWrite>();
        var held = new List<string>();
        foreach (var field in payload.Fields.Where(f => !f.IsStandard))
        {
            // 予約・一意のどちらかに触れる名はそのまま使えないため持たせる。
            // 既に持つ値と同名のものも、先の値を残す方を選ぶ。
            if (FieldNameRules.IsWritable(field.Name, out _) && extras.All(kept => kept.Name != field.Name))
            {
                extras.Add(new FieldWrite(field.Name, field.Value, field.Protected));
            }
            else
            {
                // Names skipped here are returned in ShareReceived so the caller can report them.
                held.Add(field.Name);
            }
        }

        // A standard field missing from the payload leaves that property empty rather than null.
        var entry = new VaultEntry
        {
            Title = title.Trim(),
            Username = Standard("username"),
            Password = Standard("password"),
            Url = Standard("url"),
            Notes = WithSharedLine(Standard("notes"), sharedBy, payload.Created),
        };
        // Extra fields and the tag are passed in the same create call as the entry, so the entry
        // is never written without them.
        vault.CreateEntry(entry, extras, [SharedTag]);
        return new ShareReceived(EntryName.Of(entry), held);
    }

    /// <summary>送信者と時刻を備考の終わりへ添える。渡し方へ依らず、受け取った先で消えないようにする。</summary>
    public static string WithSharedLine(string notes, string? sharedBy, DateTimeOffset sharedAt)
    {
        ArgumentNullException.ThrowIfNull(notes);
        // Uses the invariant culture, so the month is an English abbreviation whatever the user's
        // locale, but the date is converted to local time first.
        var when = sharedAt.ToLocalTime().ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
        var line = sharedBy is null ? "Shared on " + when : "Shared by " + sharedBy + " on " + when;
        // Only truly empty notes get the bare line; whitespace-only notes trim to nothing but
        // still get the two newlines in front.
        return notes.Length == 0 ? line : notes.TrimEnd() + "\n\n" + line;
    }

    /// <summary>最上位で使われていない題名を返す。空なら既定の名を使い、同名がある限り番号を増やす。</summary>
    public static string FreeTitle(Vault vault, string title)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(title);

        // A blank or whitespace-only title falls back to "Shared item".
        var wanted = title.Trim().Length > 0 ? title.Trim() : "Shared item";
        // Only top-level entries count, with ordinal comparison, so a title that differs only in
        // case is treated as free.
        var taken = vault.ReadEntries(false).Where(entry => entry.GroupPath.Length == 0)
            .Select(entry => entry.Title).ToHashSet(StringComparer.Ordinal);
        if (!taken.Contains(wanted))
        {
            return wanted;
        }
        // If "Bank" and "Bank (2)" are taken, this returns "Bank (3)"; the loop always ends
        // because the taken set is finite.
        for (var number = 2; ; number++)
        {
            var candidate = FormattableString.Invariant($"{wanted} ({number})");
            if (!taken.Contains(candidate))
            {
                return candidate;
            }
        }
    }

    /// <summary>共有の 1 欄を選んだ項目へ書き込む。標準の欄は置き換え、それ以外は追加の欄として書く。</summary>
    /// <returns>項目が無ければ false。</returns>
    public static bool AddToField(Vault vault, EntryName item, ShareField field)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(field);

        if (!field.IsStandard)
        {
            // Non-standard fields skip the lookup; SetFields' own result reports a missing entry.
            return vault.SetFields(item, [new FieldWrite(field.Name, field.Value, field.Protected)]);
        }
        var entry = vault.Find(item);
        if (entry is null)
        {
            return false;
        }
        // Any standard name other than username, password or url is written to Notes.
        var updated = field.Name switch
        {
            "username" => entry with { Username = field.Value },
            "password" => entry with { Password = field.Value },
            "url" => entry with { Url = field.Value },
            _ => entry with { Notes = field.Value },
        };
        return vault.UpdateEntry(item, updated);
    }

    /// <summary>項目にその欄が既にあるか。あるときだけ置き換えの確認が要る。</summary>
    public static bool Replaces(Vault vault, EntryName item, ShareField field)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(field);

        if (!field.IsStandard)
        {
            // A null field list, meaning the entry was not found, counts as nothing to replace.
            var held = vault.Fields(item);
            return held is not null && held.Any(h => h.Name == field.Name);
        }
        var entry = vault.Find(item);
        var value = entry is null ? string.Empty : field.Name switch
        {
            "username" => entry.Username,
            "password" => entry.Password,
            "url" => entry.Url,
            _ => entry.Notes,
        };
        // A standard field needs confirmation only when the entry exists and the current value is
        // non-empty.
        return entry is not null && value.Length > 0;
    }
}

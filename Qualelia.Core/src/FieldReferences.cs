/*
 * Scans a value for field references, keeps those that look an entry up by a well-formed UUID, and
 * adds each UUID to the caller's set as upper-case hex.
 */
using System.Buffers;

namespace Qualelia.Core;

/// <summary>Finds the entry UUIDs that field references of the form <c>{REF:X@I:uuid}</c> in a value point at.</summary>
internal static class FieldReferences
{
    private const string _opening = "{REF:";
    private const string _wantedFields = "TUPANIOtupanio";
    private const int _uuidLength = 32;

    private static readonly SearchValues<char> _hex = SearchValues.Create("0123456789abcdefABCDEF");

    /// <summary>Adds the UUID of every reference in <paramref name="value"/> that looks an entry up by its UUID, as upper-case hex.</summary>
    internal static void Collect(ReadOnlySpan<char> value, ISet<string> uuids)
    {
        for (var at = value.IndexOf(_opening, StringComparison.OrdinalIgnoreCase); at >= 0; at = Next(value, at))
        {
            var rest = value[(at + _opening.Length)..];
            // The tail must hold the field letter, '@', 'I' or 'i', ':', 32 hex digits and '}', so
            // at least 37 characters, with the closing brace at index 36.
            if (rest.Length >= _uuidLength + 5
                && _wantedFields.AsSpan().Contains(rest[0])
                && rest[1] == '@'
                && (rest[2] is 'I' or 'i')
                && rest[3] == ':'
                && rest[_uuidLength + 4] == '}'
                && !rest.Slice(4, _uuidLength).ContainsAnyExcept(_hex))
                uuids.Add(Convert.ToHexString(Convert.FromHexString(rest.Slice(4, _uuidLength))));
        }
    }

    private static int Next(ReadOnlySpan<char> value, int start)
    {
        // The search starts one past the last match, so an opening inside a rejected reference, as
        // in "{REF:{REF:T@I:...}", is still examined.
        var found = value[(start + 1)..].IndexOf(_opening, StringComparison.OrdinalIgnoreCase);
        return found >= 0 ? start + 1 + found : -1;
    }
}

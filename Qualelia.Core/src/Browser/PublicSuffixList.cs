/*
 * Finds a name's registrable domain from rules in an embedded public suffix list file. The rules
 * are parsed once, on first use, through a Lazy that sorts them into plain, wildcard and exception
 * sets. A missing resource or a malformed rule throws InvalidOperationException on that first use.
 * RegistrableDomain lowercases and splits the name, asks SuffixLabels how many trailing labels
 * form the suffix, and keeps one label more.
 */
using System.Text;

namespace Qualelia.Core.Browser;

/// <summary>
/// Registrable-domain reading by the public suffix list embedded in the
/// assembly. A name's registrable domain is the one label below its
/// public suffix.
/// </summary>
internal static class PublicSuffixList
{
    const string _resource = "Qualelia.Core.public_suffix_list.dat";

    /// <summary>
    /// The registrable domain of an ASCII name, in lower case; null for a
    /// name that is empty, not ASCII, has an empty label, or is no longer
    /// than its public suffix.
    /// </summary>
    internal static string? RegistrableDomain(string domain)
    {
        if (string.IsNullOrEmpty(domain) || !Ascii.IsValid(domain))
        {
            return null;
        }
        var labels = domain.ToLowerInvariant().Split('.');
        if (Array.Exists(labels, label => label.Length == 0))
        {
            return null;
        }
        // For shop.example.co.uk with a plain rule co.uk, the suffix is 2 of 4 labels, so
        // labels[1..] gives example.co.uk. For a bare co.uk, a length of 2 is not above 2, so the
        // result is null.
        var suffix = SuffixLabels(labels, _rules.Value);
        return labels.Length <= suffix
            ? null
            : string.Join('.', labels[(labels.Length - suffix - 1)..]);
    }

    /// <summary>
    /// Whether <paramref name="label"/> is the name of a plain or wildcard
    /// rule.
    /// </summary>
    internal static bool Names(string label) =>
        _rules.Value.Names.Contains(label) || _rules.Value.Wildcards.Contains(label);

    /// <summary>
    /// How many labels of the name are its public suffix: a matching
    /// exception rule makes it one label shorter than the rule; otherwise
    /// the longest matching plain or wildcard rule decides; where nothing
    /// matches, it is one label.
    /// </summary>
    private static int SuffixLabels(string[] labels, Rules rules)
    {
        for (var i = 0; i < labels.Length; i++)
        {
            // Exceptions are checked first and win over any plain or wildcard rule. Subtracting
            // one drops the exception's leftmost label: with an exception rule x.y.z and the name
            // w.x.y.z, i is 1 and the suffix is y.z, 2 labels.
            if (rules.Exceptions.Contains(Suffix(labels, i)))
            {
                return labels.Length - i - 1;
            }
        }
        for (var i = 0; i < labels.Length; i++)
        {
            // Scanning from the leftmost label finds the longest match first. A wildcard rule
            // stored as y.z covers any x.y.z and counts the wildcard's label too, which is why i +
            // 1 must stay in range.
            if (rules.Names.Contains(Suffix(labels, i))
                || (i + 1 < labels.Length && rules.Wildcards.Contains(Suffix(labels, i + 1))))
            {
                return labels.Length - i;
            }
        }
        return 1;
    }

    /// <summary>
    /// The labels from <paramref name="first"/> on, joined with dots.
    /// </summary>
    private static string Suffix(string[] labels, int first) => string.Join('.', labels[first..]);

    private static Rules Load()
    {
        using var stream = typeof(PublicSuffixList).Assembly.GetManifestResourceStream(_resource)
            ?? throw new InvalidOperationException($"{_resource} is not embedded in Qualelia.Core");
        using var reader = new StreamReader(stream, Encoding.UTF8);
        var result = new Rules();
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            // Only the text before the first space or tab is a rule. A trailing carriage return is
            // trimmed, and empty lines and lines starting with // are skipped.
            var end = line.AsSpan().IndexOfAny([' ', '\t']);
            var rule = (end < 0 ? line : line[..end]).TrimEnd('\r');
            if (rule.Length > 0 && !rule.StartsWith("//", StringComparison.Ordinal))
            {
                result.Add(rule);
            }
        }
        return result;
    }

    private static readonly Lazy<Rules> _rules = new(Load);

    /// <summary>
    /// The list's plain, wildcard and exception rules, each kept by its
    /// name without its leading marker.
    /// </summary>
    private sealed class Rules
    {
        internal HashSet<string> Names { get; } = new(StringComparer.Ordinal);
        internal HashSet<string> Wildcards { get; } = new(StringComparer.Ordinal);
        internal HashSet<string> Exceptions { get; } = new(StringComparer.Ordinal);

        internal void Add(string rule)
        {
            // List patterns strip a leading ! or *. marker, and a rule with neither marker goes
            // into Names whole.
            var (into, name) = rule switch
            {
                ['!', .. var rest] => (Exceptions, rest),
                ['*', '.', .. var rest] => (Wildcards, rest),
                _ => (Names, rule),
            };
            // A rule that is not a lowercase ASCII name with non-empty
            // labels means the embedded list is malformed.
            if (!Ascii.IsValid(name) || !string.Equals(name, name.ToLowerInvariant(), StringComparison.Ordinal)
                || name.AsSpan().IndexOfAny('*', '!') >= 0 || Array.Exists(name.Split('.'), label => label.Length == 0))
            {
                throw new InvalidOperationException($"the public suffix rule '{rule}' is not a name in lowercase A-labels");
            }
            into.Add(name);
        }
    }
}

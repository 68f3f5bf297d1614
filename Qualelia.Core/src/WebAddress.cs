using System.Diagnostics.CodeAnalysis;

namespace Qualelia.Core;

/// <summary>
/// Turns the address a site form gave back into something safe to open: one http or https URL, hosted somewhere, and free of the
/// characters that draw or hide a page (<see cref="DisplayTextSanitizer"/>). White space is refused rather than trimmed so that a line
/// break inside the address cannot become part of it.
/// </summary>
public static class WebAddress
{
  /// <summary>
  /// Parses <paramref name="url"/>, a bare host being taken as https. Only a real web scheme opens: anything else that names a scheme of
  /// its own, such as mailto: or calculator:, is refused rather than given an https:// prefix.
  /// </summary>
  public static bool TryOpenable(string url, [NotNullWhen(true)] out Uri? address)
  {
    address = null;

    string text = (url ?? string.Empty).Trim();

    if (text.Length == 0 || DisplayTextSanitizer.Sanitize(text, DisplayTextSanitizer.MaximumLength).WasAltered
        || text.Any(char.IsWhiteSpace))
    {
      return false;
    }

    if (!text.Contains("://", StringComparison.Ordinal))
    {
      // A scheme that merely fails to validate must be refused, not buried under an https:// prefix.
      if (NamesAScheme(text))
      {
        return false;
      }

      text = "https://" + text;
    }

    if (!Uri.TryCreate(text, UriKind.Absolute, out Uri? parsed)
        || (parsed.Scheme != Uri.UriSchemeHttps && parsed.Scheme != Uri.UriSchemeHttp)
        || parsed.Host.Length == 0)
    {
      return false;
    }

    address = parsed;
    return true;
  }

  /// <summary>
  /// True when the text before its first path marker carries a colon that is not followed by a port (ASCII digits only), so the text
  /// could name a scheme of its own.
  /// </summary>
  private static bool NamesAScheme(string text)
  {
    int markerIndex = text.AsSpan().IndexOfAny('/', '?', '#');
    string authority = markerIndex < 0 ? text : text[..markerIndex];

    int colon = authority.IndexOf(':', StringComparison.Ordinal);
    return colon >= 0 && !authority[(colon + 1)..].All(character => char.IsAsciiDigit(character));
  }
}

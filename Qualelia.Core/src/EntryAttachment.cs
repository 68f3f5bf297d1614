/*
 * Formats an attachment's byte size as invariant-culture text in bytes, KiB or MiB.
 */
using System.Globalization;

namespace Qualelia.Core;

public sealed record EntryAttachment(string Name, long Size)
{
	public const int MaximumSize = 5 * 1024 * 1024;

	public string SizeText
	{
		get
		{
			// Thresholds are binary, so 1536 gives "1.5 KiB"; zero and negative sizes fall into
			// the bytes case.
			return Size switch
			{
				1 => "1 byte", 
				< 1024 => string.Create(CultureInfo.InvariantCulture, $"{Size} bytes"), 
				< 1048576 => string.Create(CultureInfo.InvariantCulture, $"{Size / 1024.0:0.0} KiB"), 
				_ => string.Create(CultureInfo.InvariantCulture, $"{Size / 1048576.0:0.0} MiB"), 
			};
		}
	}
}

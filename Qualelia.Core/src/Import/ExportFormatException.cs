/*
 * The refusal a reader throws for a file that breaks its format; Read in ExportImport puts its
 * message after the file name and format.
 */
namespace Qualelia.Core.Import;

/// <summary>
/// The refusal of a file that is not the export its reader reads.
/// </summary>
public sealed class ExportFormatException : Exception
{
    public ExportFormatException()
    {
    }

    public ExportFormatException(string message) : base(message)
    {
    }

    public ExportFormatException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

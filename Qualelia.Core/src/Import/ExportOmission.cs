namespace Qualelia.Core.Import;

/// <summary>
/// One part of an export qualelia did not read.
/// </summary>
/// <param name="Part">Which part, named in the form the format keeps it in.</param>
/// <param name="Reason">Why it was not read.</param>
public sealed record ExportOmission(string Part, string Reason);

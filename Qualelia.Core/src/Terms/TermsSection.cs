/*
 * One headed section of the terms of use: its heading and the paragraphs under it.
 */
namespace Qualelia.Core.Terms;

/// <summary>A section of the terms of use, as the terms window shows it.</summary>
public sealed record TermsSection(string Heading, IReadOnlyList<string> Paragraphs);

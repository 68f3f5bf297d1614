/*
 * Declares an interface that runs a program with arguments, optional input and a time limit.
 */
using System.Text;

namespace Qualelia.Core.Processes;

/// <summary>Runs a program to completion with its input, output and a time limit.</summary>
public interface IProcessRunner
{
    ProcessResult Run(string fileName, IReadOnlyList<string> arguments, string? standardInput, Encoding standardInputEncoding, TimeSpan timeout);
}

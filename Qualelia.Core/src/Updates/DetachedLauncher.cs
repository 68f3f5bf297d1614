using System.Diagnostics;

namespace Qualelia.Core.Updates;

/// <summary>Starts update finishers with System.Diagnostics.Process.</summary>
internal sealed class DetachedLauncher : IUpdateLauncher
{
  public void Start(string fileName, IReadOnlyList<string> arguments)
  {
    ProcessStartInfo start = new() { FileName = fileName, UseShellExecute = false, CreateNoWindow = true };

    foreach (string argument in arguments)
    {
      start.ArgumentList.Add(argument);
    }

    // The finisher polls until this process is gone, so holding it only wastes a handle.
    Process.Start(start)?.Dispose();
  }
}

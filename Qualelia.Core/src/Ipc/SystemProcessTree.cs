/*
 * Reads a process's facts from the system. On Linux this is /proc/<pid>/stat (parent, terminal,
 * start time) and /proc/<pid>/exe; elsewhere only what System.Diagnostics.Process tells.
 */
using System.Diagnostics;
using System.Globalization;

namespace Qualelia.Core.Ipc;

/// <summary>The process tree of this machine.</summary>
internal sealed class SystemProcessTree : IProcessTree
{
    public static SystemProcessTree Instance { get; } = new();

    private SystemProcessTree()
    {
    }

    /// <summary>The facts of <paramref name="pid"/>, or null when no such process can be read.</summary>
    public ProcessFacts Of(int pid)
    {
        if (pid <= 0)
        {
            return null;
        }

        return OperatingSystem.IsLinux() ? FromProc(pid) : FromProcess(pid);
    }

    private static ProcessFacts? FromProc(int pid)
    {
        string stat;
        try
        {
            stat = File.ReadAllText($"/proc/{pid}/stat");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }

        // The command name sits in parentheses and may itself hold spaces and parentheses, so the
        // fields are counted from the last closing one: state, ppid, pgrp, session, tty_nr, ... and
        // starttime as the 22nd field overall.
        var fields = stat[(stat.LastIndexOf(')') + 2)..].Split(' ');
        if (fields.Length < 20)
        {
            return null;
        }

        var parent = int.Parse(fields[1], CultureInfo.InvariantCulture);
        var terminal = long.Parse(fields[4], CultureInfo.InvariantCulture);
        var started = long.Parse(fields[19], CultureInfo.InvariantCulture);
        string? path = null;
        try
        {
            path = new FileInfo($"/proc/{pid}/exe").LinkTarget;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }

        return new ProcessFacts(pid, parent, path, started, terminal == 0 ? null : terminal);
    }

    private static ProcessFacts? FromProcess(int pid)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            string? path = null;
            long? started = null;
            try
            {
                path = process.MainModule?.FileName;
                started = process.StartTime.ToUniversalTime().Ticks;
            }
            catch (Exception exception) when (exception is InvalidOperationException or System.ComponentModel.Win32Exception)
            {
            }

            return new ProcessFacts(pid, 0, path, started, null);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>The command line of <paramref name="pid"/>, or empty when it cannot be read (Linux only).</summary>
    internal static IReadOnlyList<string> CommandLineOf(int pid)
    {
        try
        {
            return OperatingSystem.IsLinux()
                ? File.ReadAllText($"/proc/{pid}/cmdline").Split('\0', StringSplitOptions.RemoveEmptyEntries)
                : [];
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }
}

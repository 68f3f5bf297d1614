/*
 * Reads and writes .env and .env.qualelia files: a read refuses a file too large to be one, a
 * write goes through AtomicFile with owner-only permissions and never replaces a file unless asked.
 */
using Qualelia.Infrastructure;

namespace Qualelia.Core;

/// <summary>.env files on disk.</summary>
public static class DotEnvFile
{
    /// <summary>The largest file read as a .env file.</summary>
    public const int MaximumBytes = 1024 * 1024;

    public static bool TryRead(string path, out byte[] bytes, out DotEnvFileFailure failure, out string? problem)
    {
        bytes = [];
        try
        {
            var info = new FileInfo(path);
            if (!info.Exists)
            {
                (failure, problem) = (DotEnvFileFailure.Missing, "there is no such file");
                return false;
            }

            if (info.Length > MaximumBytes)
            {
                (failure, problem) = (DotEnvFileFailure.TooLarge, $"it is larger than {MaximumBytes / 1024} KiB");
                return false;
            }

            bytes = File.ReadAllBytes(path);
            (failure, problem) = (DotEnvFileFailure.None, null);
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            (failure, problem) = (DotEnvFileFailure.Unreadable, error.Message);
            return false;
        }
    }

    public static bool TryWrite(string path, byte[] bytes, bool replace, out string problem)
    {
        if (!replace && (File.Exists(path) || Directory.Exists(path)))
        {
            problem = $"{path} is already there";
            return false;
        }

        try
        {
            AtomicFile.Write(path, bytes, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            problem = string.Empty;
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            problem = error.Message;
            return false;
        }
    }
}

/// <summary>The names-only .env.qualelia file: each key pointing at its value in the vault.</summary>
public static class EnvReferenceFile
{
    public static string Format(string project, string profile, IReadOnlyList<string> keys, string fileName)
    {
        var text = new System.Text.StringBuilder();
        text.Append($"# {fileName}: names only; the values stay in the vault.\n");
        text.Append($"# Run a command with them: qualelia run --env {project}/{profile} -- <command>\n");
        foreach (var key in keys) text.Append(key).Append('=').Append(KpReferences.For(project, profile, key)).Append('\n');
        return text.ToString();
    }

    public static bool TryWrite(string path, string text, bool replace, out string problem) =>
        DotEnvFile.TryWrite(path, System.Text.Encoding.UTF8.GetBytes(text), replace, out problem);
}

/// <summary>Whether the names of a profile can all be written to a .env file.</summary>
public static class EnvNameRules
{
    public static bool TryCheck(IReadOnlyList<EnvVariable> variables, out string problem)
    {
        var bad = variables.FirstOrDefault(variable => !EnvConvention.IsEnvNamedField(variable.Key));
        problem = bad is null ? string.Empty : $"has a name no .env file takes: {EntryNameSanitizer.Sanitize(bad.Key, EntryNameSanitizer.MaximumLength).Text}";
        return bad is null;
    }
}

/// <summary>Whether writing a file at a target would write over a vault.</summary>
public static class VaultOverwriteRule
{
    public static VaultOverwrite Check(string vaultPath, string target)
    {
        var full = Path.GetFullPath(target);
        if (string.Equals(full, Path.GetFullPath(vaultPath), StringComparison.Ordinal)) return VaultOverwrite.TheVault;
        if (File.Exists(full) && File.Exists(vaultPath)
            && new FileInfo(full).ResolveLinkTarget(true)?.FullName is { } resolved
            && string.Equals(resolved, Path.GetFullPath(vaultPath), StringComparison.Ordinal)) return VaultOverwrite.TheVaultElsewhere;
        return full.EndsWith(".kdbx", StringComparison.OrdinalIgnoreCase) && File.Exists(full) ? VaultOverwrite.AnotherVault : VaultOverwrite.None;
    }
}

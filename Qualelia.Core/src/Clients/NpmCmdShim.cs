/*
 * Recognises the .cmd launchers npm writes by matching a shim's whole text against three fixed
 * templates. What lies between a template's fixed head and tail is taken as the launched path.
 * CRLF endings are folded to LF first, so one set of templates serves both. A match counts only
 * when the path is plainly relative, and, for the form without node, only when it names an .exe.
 */
namespace Qualelia.Core.Clients;

/// <summary>
/// What an npm CLI's .cmd shim launches. Recognising the shim is what makes an npm CLI
/// installed on Windows connectable: the shim itself means nothing, only what it points at.
/// The forms are the ones npm's cmd-shim writes, for a program run through node and for one
/// that is itself a binary, also over CRLF line endings.
/// </summary>
internal static class NpmCmdShim
{
    /// <summary>
    /// The blank last line of the raw literal keeps a trailing newline, so each form's next text
    /// begins on a fresh line.
    /// </summary>
    private const string _head = """
        @ECHO off
        GOTO start
        :find_dp0
        SET dp0=%~dp0
        EXIT /b
        :start
        SETLOCAL
        CALL :find_dp0

        """;

    private const string _chooseNode = """

        IF EXIST "%dp0%\node.exe" (
          SET "_prog=%dp0%\node.exe"
        ) ELSE (
          SET "_prog=node"

        """;

    /// <summary>
    /// Matching is ordinal and exact, so any difference in spacing or case on the launch line makes
    /// that form fail to match.
    /// </summary>
    private const string _start = "endLocal & goto #_undefined_# 2>NUL || title %COMSPEC% & ";

    private const string _clearJs = "PATHEXT=%PATHEXT:;.JS;=;%";

    // Through node with PATHEXT cleared inside the choice, through node with it cleared on
    // the launch line, and a binary run directly.
    private static readonly (string head, string tail, bool node)[] _forms =
    [
        (_head + _chooseNode + "  SET " + _clearJs + "\n)\n\n" + _start + "\"%_prog%\"  \"%dp0%\\", "\" %*\n", true),
        (_head + _chooseNode + ")\n\n" + _start + "set " + _clearJs + " & \"%_prog%\"  \"%dp0%\\", "\" %*\n", true),
        (_head + "\"%dp0%\\", "\"   %*\n", false),
    ];

    /// <summary>The target of a shim in any form npm writes it in.</summary>
    public static bool TryRead(string text, out string relativeTarget, out bool throughNode)
    {
        ArgumentNullException.ThrowIfNull(text);
        // Normalising here lets a CRLF shim compare equal to the LF-only templates.
        var body = text.Replace("\r\n", "\n", StringComparison.Ordinal);
        // The target is what lies between a form's head and its tail.
        foreach (var (head, tail, node) in _forms)
        {
            // Requiring the body to be longer than head and tail together guarantees a non-empty
            // target and keeps the slice below from overlapping them.
            if (body.Length <= head.Length + tail.Length
                || !body.StartsWith(head, StringComparison.Ordinal)
                || !body.EndsWith(tail, StringComparison.Ordinal))
            {
                continue;
            }
            // For the first form, a body ending in "%dp0%\node_modules\x\cli.js" %* yields
            // node_modules\x\cli.js.
            var target = body[head.Length..^tail.Length];
            // A colon rejects drive-qualified paths such as C:\x, and a leading slash rejects
            // rooted ones; a rejected target moves on to the next form rather than failing
            // outright.
            if (!IsPlainRelative(target))
            {
                continue;
            }
            // Through node, any file is the program's entry point, in whatever language
            // it is written — and without it, only a binary is complete on its own.
            if (node || target.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                relativeTarget = target;
                throughNode = node;
                return true;
            }
        }
        // No form matched, so the outputs are set to empty and false.
        relativeTarget = string.Empty;
        throughNode = false;
        return false;
    }

    /// <summary>
    /// Relative to the shim's own folder, with nothing in it that could either escape the
    /// quotes the shim writes around it or be taken apart as something other than one path.
    /// </summary>
    private static bool IsPlainRelative(string target) =>
        !target.Any(c => char.IsControl(c) || c is '"' or '%' or '!' or '^' or ':')
        && !target.StartsWith('\\')
        && !target.StartsWith('/');
}

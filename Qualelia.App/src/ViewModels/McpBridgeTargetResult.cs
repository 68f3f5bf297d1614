/*
 * Turns the success flag and out values of McpServerLocator.TryForDesktop into one record that
 * carries either a target or an error, never both.
 */
using Qualelia.Core.Clients;

namespace Qualelia.App.ViewModels;

/// <summary>
/// The outcome of locating the stdio MCP server binary the OS-level bridge entry launches. It is
/// never thrown, so one absent binary cannot break a registration. The disk search itself is
/// <see cref="McpServerLocator.TryForDesktop"/>; this wraps its result.
/// </summary>
internal sealed record McpBridgeTargetResult(McpBridgeTarget? Target, string? Error)
{
    /// <summary>
    /// On success Error is null; on failure Target is null and Error holds the locator's message.
    /// </summary>
    internal static McpBridgeTargetResult ForDesktop(string appDirectory, McpAppImage appImage, string pathVariable)
        => McpServerLocator.TryForDesktop(appDirectory, appImage, pathVariable, out var target, out var error)
            ? new(target, null)
            : new(null, error);
}

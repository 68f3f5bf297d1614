/*
 * Pairs an access-change outcome with an optional vault access result.
 */
namespace Qualelia.App.Session;

internal sealed record AccessChangeResult(AccessChangeOutcome Outcome, Qualelia.Core.VaultAccessResult? Result = null);

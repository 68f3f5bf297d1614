/*
 * What the program's start hands to the toolkit's loop once the app may own it: the arguments the
 * program was started with.
 */
namespace Qualelia.App;

/// <summary>The start's claim on the toolkit's loop.</summary>
internal sealed record AppClaim(string[] Args);

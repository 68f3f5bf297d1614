/*
 * One thing the vault's server said it did for an agent (gave a field, saved, changed an item,
 * paired a browser), as it narrated it, with when.
 */
namespace Qualelia.App.Session;

/// <summary>A release or change the server narrated.</summary>
internal sealed record ReleaseSeen(string Said, DateTimeOffset At);

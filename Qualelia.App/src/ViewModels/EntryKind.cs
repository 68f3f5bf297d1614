/*
 * Names the eleven kinds an entry can be, from logins to environments.
 */
namespace Qualelia.App.ViewModels;

/// <summary>What kind of item an entry is.</summary>
internal enum EntryKind
{
    Login,
    Password,
    Note,
    ApiKey,
    Database,
    Server,
    Card,
    Identity,
    SshKey,
    Wifi,
    Environment,
}

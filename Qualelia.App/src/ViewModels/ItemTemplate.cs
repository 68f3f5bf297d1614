/*
 * Lists the starting points offered for a new item: ten typed templates, plus Blank for an item
 * that starts empty.
 */
namespace Qualelia.App.ViewModels;

/// <summary>What a new item starts out as.</summary>
internal enum ItemTemplate
{
    Login,

    /// <summary>An API key.</summary>
    ApiKey,

    /// <summary>A set of environment variables.</summary>
    Environment,
    Card,
    Note,
    Identity,
    SshKey,
    Server,
    Database,
    Wifi,

    /// <summary>An empty item.</summary>
    Blank,
}

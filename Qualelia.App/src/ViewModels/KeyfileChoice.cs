/*
 * Names the three things the Database tab can do with the key file.
 */
namespace Qualelia.App.ViewModels;

/// <summary>What the Database tab does with the database's key file.</summary>
internal enum KeyfileChoice
{
    /// <summary>Changes nothing - what was attached stays attached.</summary>
    Keep,
    Attach,
    Remove,
}

/*
 * Names the eight fields that the add and edit forms expose.
 */
namespace Qualelia.App.ViewModels;

/// <summary>The add and edit forms' fields.</summary>
internal enum NewItemField
{
    Username,
    Password,
    Url,
    OneTimeCode,
    Notes,
    Tags,
    CustomField,
    ProtectedField,
}

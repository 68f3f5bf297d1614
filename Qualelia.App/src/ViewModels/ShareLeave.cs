namespace Qualelia.App.ViewModels;

/// <summary>
/// What leaving the share dialog does.
/// </summary>
internal enum ShareLeave
{
    /// <summary>Close the dialog.</summary>
    Close,

    /// <summary>Lock the database.</summary>
    Lock,

    /// <summary>Quit the app.</summary>
    Quit,
}

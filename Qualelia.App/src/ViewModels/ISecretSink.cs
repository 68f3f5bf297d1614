using System.Threading.Tasks;

namespace Qualelia.App.ViewModels;

/// <summary>
/// Where a secret is typed into.
/// </summary>
internal interface ISecretSink
{
    /// <summary>Type one character of the secret.</summary>
    void Type(char value);

    /// <summary>Delete the character last typed.</summary>
    void Backspace();

    /// <summary>Clear the buffer.</summary>
    void Clear();

    /// <summary>Paste in what is on the clipboard.</summary>
    Task Paste();
}

/// <summary>
/// A sink that can submit what was typed.
/// </summary>
internal interface ISubmittingSink : ISecretSink
{
    /// <summary>Submit what was typed.</summary>
    Task Submit();
}

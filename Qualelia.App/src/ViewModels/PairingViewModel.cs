/*
 * Builds the pairing page from a PairingPrompt: the constructor copies the prompt's code, identity
 * text and suggested name, and fixes the title and check line to the prompt's browser. Each real
 * change to Name raises notices for NameProblem and HasNameProblem, then calls Refresh. CanAllow
 * stays false while the prompt reports a problem with the current name.
 */
using Qualelia.Core.Approval;

namespace Qualelia.App.ViewModels;

// The page behind the pairing prompt. The code and the browser's name come from the prompt and can't be edited;
// the name is the only thing the person types, and its rules are the prompt's.
internal sealed class PairingViewModel : PromptViewModel
{
    private readonly PairingPrompt _prompt;

    private string _name;

    /// <summary>
    /// The base constructor runs before the null check below, so prompt?.Identity hands it a null
    /// identity instead of throwing; the ArgumentNullException comes after.
    /// </summary>
    internal PairingViewModel(PairingPrompt prompt)
        : base(Extension(prompt?.Identity))
    {
        ArgumentNullException.ThrowIfNull(prompt);

        _prompt = prompt;
        _name = prompt.SuggestedName;
        Identity = prompt.IdentityText;
        Code = prompt.Code;
        Title = $"Pair {prompt.Identity.Browser} with qualelia?";
        Check = $"Pair only if {prompt.Identity.Browser} shows the same code.";
    }

    internal string Title { get; }

    internal string Code { get; }

    internal string Check { get; }

    internal string Identity { get; }

    internal string Name
    {
        get => _name;
        // A null written by the binding is stored as empty text.
        set
        {
            // Notify only on an actual change: the binding can write the same value more than once at the end of an edit.
            if (SetProperty(ref _name, value ?? string.Empty))
            {
                OnPropertyChanged(nameof(NameProblem));
                OnPropertyChanged(nameof(HasNameProblem));

                Refresh();
            }
        }
    }

    internal override string VerificationExplained => $"qualelia can't check that " +
        $"{_prompt.Identity.Browser} is asking: any program on this computer can name qualelia's extension.";

    /// <summary>
    /// A null identity yields null; otherwise the requester is the qualelia extension in that
    /// browser, never elevated.
    /// </summary>
    private static RequesterIdentity? Extension(Core.Browser.BrowserIdentity? identity) =>
        identity is null ? null : new RequesterIdentity(identity.Browser, "qualelia extension", Verified: false);

    internal override bool AnswersReturn => false;

    protected override bool CanAllow => NameProblem is null;

    protected override string Asks => $"{_prompt.Identity.Browser} asks to pair, showing the code {Code}";

    /// <summary>
    /// Recomputed on every read from the current name; null means the name is acceptable.
    /// </summary>
    internal string? NameProblem => _prompt.NameProblem(_name);

    internal bool HasNameProblem => NameProblem is not null;
}

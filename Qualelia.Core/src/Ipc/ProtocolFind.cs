/*
 * Wraps a find request and its reply as version-2 frames that share the kind word "find", with
 * each property reading through to the wrapped domain object. The reply frame maps its found
 * entries and projects to row types lazily, so enumerating Found or Projects twice builds the rows
 * twice.
 */
namespace Qualelia.Core.Ipc;

/// <summary>The body of a find request.</summary>
internal sealed class FindRequestFrame
{
    private readonly FindRequest request;

    public FindRequestFrame(FindRequest request)
    {
        this.request = request;
        V = ApproverProtocol.Version;
        Kind = "find";
    }

    public int V { get; }
    public string Kind { get; }
    public string Vault => request.Vault;
    public string Session => request.Session;
    public IReadOnlyList<string> Exposure => request.Exposure;
    public string ClientLabel => request.ClientLabel;
    public string Text => request.Text;
    public string? Host => request.Host;
    /// <summary>
    /// A null Kind stays null; any other kind goes out as the enum's numeric value, so renumbering
    /// that enum changes what is sent.
    /// </summary>
    public int? ItemKind => request.Kind == null ? null : (int)request.Kind;
    public string? RelatedTo => request.RelatedTo;
    public string? Project => request.Project;
}

/// <summary>The body of a find reply. Method exists only beside a refusal.</summary>
internal sealed class FindReplyFrame
{
    private readonly FindReply reply;

    public FindReplyFrame(FindReply reply)
    {
        this.reply = reply;
        V = ApproverProtocol.Version;
        Kind = "find";
    }

    public int V { get; }
    public string Kind { get; }
    public bool Unlocked => reply.VaultUnlocked;
    public string Reason => reply.Reason;

    /// <summary>Whether the Found list is complete.</summary>
    public bool Complete => reply.Complete;

    public string? Session => reply.Session;
    /// <summary>
    /// Null when Refusal is null; otherwise the refusal goes out as its numeric value.
    /// </summary>
    public int? Method => reply.Refusal == null ? null : (int)reply.Refusal;
    public bool Recorded => reply.Recorded;
    public IEnumerable<FoundRow> Found => FoundRow.Of(reply.Found);
    public IEnumerable<FoundProjectRow> Projects => reply.Projects.Select(project => new FoundProjectRow(project));
}

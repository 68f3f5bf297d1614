namespace Qualelia.App.ViewModels;

/// <summary>What reading one audit file came back with.</summary>
internal enum AuditReadKind
{
    /// <summary>It is not there.</summary>
    Missing,

    /// <summary>Nothing readable came of it.</summary>
    Unreadable,

    /// <summary>It is there, and no one has asked whether it is whole.</summary>
    Unchecked,

    /// <summary>It read back clean.</summary>
    Intact,

    /// <summary>It read back, and what it holds is not what was written there.</summary>
    Broken,
}

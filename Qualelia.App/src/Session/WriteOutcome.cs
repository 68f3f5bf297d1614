namespace Qualelia.App.Session;

/// <summary>How a save came back.</summary>
internal enum WriteOutcome
{
    /// <summary>Saved.</summary>
    Saved,

    /// <summary>There was nothing to save.</summary>
    NothingToSave,

    /// <summary>The vault was locked; there was nothing to write to.</summary>
    Locked,

    /// <summary>The database changed on disk since it was opened, so the save was declined.</summary>
    ChangedOnDisk,

    /// <summary>The save failed.</summary>
    Failed,
}

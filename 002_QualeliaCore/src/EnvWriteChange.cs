namespace Qualelia.Core;

/// <summary>What writing one environment key does to the item that holds it.</summary>
public enum EnvWriteChange
{
    /// <summary>The item already holds this value.</summary>
    Unchanged,

    /// <summary>The key is new on the item.</summary>
    Created,

    /// <summary>The key's value replaces the one the item held, which stays in its history.</summary>
    Replaces,
}

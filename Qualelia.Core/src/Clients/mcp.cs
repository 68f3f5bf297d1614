/*
 * Names the states and choices for connecting assistant programs: whether a configuration entry is
 * present, the file's format, how a program is wired, what setup should do and did, and what a
 * check or a write left behind.
 */
namespace Qualelia.Core.Clients;

/// <summary>Whether the entry answered, so an unreadable file is never called absent.</summary>
public enum McpEntryPresence { Absent, Present, Unknown }

/// <summary>One configuration file's shape.</summary>
public enum McpConfigFormat { Json, Toml }

/// <summary>How a program is wired up: through its own command line or its configuration file.</summary>
public enum McpWiring { OwnCli, ConfigFile }

/// <summary>What to do about a link that exists.</summary>
public enum McpLinkChange { Create, Repoint, Replace }

/// <summary>What setup is being asked to do about a program.</summary>
public enum McpSetupAction { Connect, Remove }

/// <summary>What setup did about one program.</summary>
public enum McpSetupStatus { Done, NotConnected, Refused, NotInstalled, LinkFailed }

/// <summary>What the setup screen shows for a program's tool.</summary>
public enum McpToolState { Connected, NotConnected, CannotTell, Problem }

/// <summary>The platforms a candidate path applies to.</summary>
public enum McpClientPlatform { Windows, MacOS, Linux }

/// <summary>
/// A bit set, unlike McpClientPlatform, so one path can apply to several platforms; All is 7, all
/// three bits together.
/// </summary>
[Flags]
public enum McpClientPlatforms
{
    None = 0,
    Windows = 1,
    MacOS = 2,
    Linux = 4,
    All = Windows | MacOS | Linux,
}

public enum McpCheckOutcome { Granted, Denied, Failed }

/// <summary>What adding the server left in the file.</summary>
public enum McpConfigOutcomeKind { Written, Unchanged, Refused }

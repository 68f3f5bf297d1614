using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;
using System.Text.Json;
using Qualelia.Core.Processes;
using Qualelia.Core.Settings;

namespace Qualelia.Core.Clients;

/// <summary>Whether a program is connected.</summary>
public enum ClientStatus { Connected, Idle }

/// <summary>Which install link a program takes, if any.</summary>
public enum McpInstallLinkFormat { None, Cursor, VsCode }

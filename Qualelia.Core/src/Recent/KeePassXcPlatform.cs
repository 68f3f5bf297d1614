using Qualelia.Core.Ipc;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Qualelia.Core.Processes;
using Qualelia.Core.Settings;

namespace Qualelia.Core.Recent;

/// <summary>The platform whose KeePassXC files are consulted.</summary>
internal enum KeePassXcPlatform { Windows, MacOS, Linux }

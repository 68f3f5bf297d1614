/*
 * Holds the settings choices: how search opens, the theme, what choosing a vault came to, and the
 * window mode.
 */
using Qualelia.Core.Ipc;
using Qualelia.Core.Audit;
using Qualelia.Core.Recent;

namespace Qualelia.Core.Settings;

/// <summary>
/// What the search window opens as.
/// </summary>
public enum SearchOpens { QuickSearch, Window }

/// <summary>The app's three appearance choices.</summary>
public enum AppTheme { System, Light, Dark }

/// <summary>What choosing a vault came to.</summary>
public enum ChooseOutcome { Chosen, AlreadyChosen, Unreadable, Unrecordable, NotWritten }

public enum WindowMode { Normal, Maximized, FullScreen }

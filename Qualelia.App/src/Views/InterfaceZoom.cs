/*
 * Holds one process-wide zoom percentage; Enlarge, Reduce and ActualSize all go through Set, which
 * clamps to 100–200 and raises Changed only when the value really changes.
 */
using System;
using System.Linq;
using Qualelia.Core.Settings;

namespace Qualelia.App.Views;

/// <summary>
/// Interface zoom, in fixed steps from 100 (unscaled) to 200 percent.
/// </summary>
static class InterfaceZoom
{
	/// <summary>
	/// Must stay ascending: Enlarge takes the first larger step, Reduce the last smaller one.
	/// </summary>
	static readonly int[] _steps = { 100, 125, 150, 175, 200 };

	internal static int Percent { get; private set; } = WindowLayout.ActualSizePercent;

	/// <summary>Current scale as a fraction: 1.0 at the 100% step,
	/// 1.25/1.5/1.75/2.0 above it.</summary>
	internal static double Factor => Percent / 100.0;

	internal static bool CanEnlarge => Percent < WindowLayout.LargestZoomPercent;

	internal static bool CanReduce => Percent > WindowLayout.ActualSizePercent;

	/// <summary>Fires after a change.</summary>
	internal static event Action? Changed;

	internal static void Set(int percent)
	{
		int clamped = Math.Clamp(percent, WindowLayout.ActualSizePercent, WindowLayout.LargestZoomPercent);
		// Skipping equal values means a step at either end fires no event.
		if (clamped != Percent)
		{
			Percent = clamped;
			Changed?.Invoke();
		}
	}

	/// <summary>The next step up from the current value; no-op at 200.</summary>
	internal static void Enlarge() =>
		Set(_steps.FirstOrDefault(step => step > Percent, Percent));

	/// <summary>The next step down from the current value; no-op at 100.</summary>
	internal static void Reduce() =>
		Set(_steps.LastOrDefault(step => step < Percent, Percent));

	internal static void ActualSize() => Set(WindowLayout.ActualSizePercent);
}

/*
 * Each check finds the bookmark row and the game's bookmarks module, measures how much room the
 * bookmark list could use, and asks a SpaceRule whether to write new settings. When a value comes
 * back above the game's own SpaceAvailable for the current size, every size slot gets that space
 * and a cap of 50; otherwise the first-seen game settings are written back. Element references and
 * the module are cached in static fields. They are searched again, at most every five seconds,
 * once they leave their panel or the module loses its data handler. Tick spaces checks a second
 * apart and stops for good after five failing checks in a row.
 */
using System;
using System.Diagnostics;
using BepInEx.Bootstrap;
using BepInEx.Unity.IL2CPP;
using FM.UI;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;
using UnityEngine.UIElements;

namespace FMTweaks;

// Gives the game's bookmarks module the space the bookmark row really has, with a raised cap,
// and gives the game's own values back when that space is no more than the game's.
internal static class BarWatch
{
	private const string Tag = "[FMTweaks] bookmarks:";
	private const string StandaloneGuid = "fm.bookmarksunlocked";
	private const int UnlockedMax = 50;
	private const float CheckEvery = 1f;
	private const float SearchEvery = 5f;
	private const float SettleAfterWrite = 2f;
	private const double SlowLookMs = 4;
	private const int FailuresBeforeGivingUp = 5;

	/// <summary>
	/// Width classes that mark the bookmarks area; the nearest ancestor of the list carrying any of
	/// them becomes area.
	/// </summary>
	private static readonly string[] AreaClasses =
	{
		"bookmarks-area-small-width", "bookmarks-area-standard-width", "bookmarks-area-large-width",
	};

	private static readonly SpaceRule rule = new();

	private static float nextCheck;
	private static float nextSearch;
	private static float nextModuleSearch;
	private static int failures;
	private static bool gaveUp;
	private static string lastProblem = "";

	// Searched again when they leave the panel.
	private static VisualElement row;
	private static VisualElement tabs;
	private static VisualElement tabsList;
	private static VisualElement moreButton;
	private static VisualElement bookmarksList;
	private static VisualElement area;
	/// <summary>
	/// Null means unknown, so the first OpenArea after a new search always writes the style.
	/// </summary>
	private static bool? areaOpen;

	private static GameWorldTabsAndBookmarksModule module;
	/// <summary>
	/// Indexed by slot: 0 small, 1 standard, 2 large, matching Get and Set.
	/// </summary>
	private static GameWorldTabsAndBookmarksModule.ResolutionBookmarkSettings[] originals;
	/// <summary>
	/// Null when nothing blocks this plugin; filled once by Blocked.
	/// </summary>
	private static string blocked;
	private static bool blockedChecked;

	public static void Tick()
	{
		// unscaledTime keeps the interval in real seconds even when game time is paused or scaled.
		if (gaveUp || Time.unscaledTime < nextCheck)
		{
			return;
		}

		nextCheck = Time.unscaledTime + CheckEvery;
		try
		{
			var started = Stopwatch.GetTimestamp();
			Check();
			failures = 0;
			// Converts Stopwatch ticks to milliseconds: 40,000 ticks at a frequency of 10,000,000
			// give 4.0 ms, which is not yet over the slow limit.
			var millis = (Stopwatch.GetTimestamp() - started) * 1000.0 / Stopwatch.Frequency;
			if (millis > SlowLookMs)
			{
				FMTweaksPlugin.Logger.LogInfo($"{Tag} slow look: {millis:0.0} ms");
			}
		}
		catch (Exception ex)
		{
			// Dropping the cached elements makes the next check search again instead of reusing
			// references that may have caused the error.
			Forget();
			// A clean check resets the count, so only five failures in a row, not five in total,
			// stop the watch.
			if (++failures >= FailuresBeforeGivingUp)
			{
				gaveUp = true;
				FMTweaksPlugin.Logger.LogError($"{Tag} stopped after {failures} errors in a row: {ex}");
			}
			else
			{
				Problem($"error: {ex.Message}");
			}
		}
	}

	private static void Check()
	{
		if (!FindRow() || !FindModule())
		{
			return;
		}

		// Only the small, standard and large breakpoints have settings; any other breakpoint
		// leaves everything as it is.
		var slot = SlotOf(module);
		if (slot < 0)
		{
			return;
		}

		var measure = Measure();
		var baseline = originals[slot].SpaceAvailable;
		var current = Get(slot).SpaceAvailable;
		// offered has a value only when a write is due; null keeps the current settings.
		var offered = rule.Next(measure, baseline, current);
		if (offered.HasValue)
		{
			var space = offered.Value;
			if (space > baseline)
			{
				Write(space);
			}
			else
			{
				// No more than the game's own space: give the values back to the game.
				WriteOriginals();
			}

			// Lets the new size settle before the next look.
			nextCheck = Time.unscaledTime + SettleAfterWrite;
			FMTweaksPlugin.Logger.LogInfo($"{Tag} space {space:0} (game {baseline:0}; list {measure.ListWidth:0}, slack {measure.Slack:0}, more {measure.MoreShown}; " +
				$"tabs {tabsList.worldBound.width:0} of {NaturalWidth(tabsList):0})");
		}

		// Read after any write, so the area cap is lifted only while the module holds more than
		// the game's space.
		OpenArea(Get(slot).SpaceAvailable > baseline);
	}

	// Lifts the area's width cap while more space than the game's is written.
	private static void OpenArea(bool open)
	{
		if (area == null || areaOpen == open)
		{
			return;
		}

		// None removes the width limit inline; Null clears the inline value so the stylesheet's
		// limit applies again.
		area.style.maxWidth = open ? StyleKeyword.None : StyleKeyword.Null;
		areaOpen = open;
	}

	private static bool FindRow()
	{
		// Both still attached to a panel means the cached row is still live.
		if (bookmarksList?.panel != null && tabs?.panel != null)
		{
			return true;
		}

		// Only element references are dropped here; the module stays cached.
		Forget();
		if (Time.unscaledTime < nextSearch)
		{
			return false;
		}

		nextSearch = Time.unscaledTime + SearchEvery;
		// Every UIDocument is tried; the first whose tree holds BookmarksList with the tabs beside
		// it wins.
		foreach (var documentObject in UnityEngine.Object.FindObjectsByType(Il2CppType.Of<UIDocument>(), FindObjectsSortMode.None))
		{
			var current = documentObject.TryCast<UIDocument>()?.rootVisualElement;
			var list = current?.Q("BookmarksList");
			if (list == null)
			{
				continue;
			}

			// Walks up from the list; the first ancestor that also contains
			// SecondaryNavigationTabs is taken as the row holding both.
			for (var ancestor = list.parent; ancestor != null; ancestor = ancestor.parent)
			{
				var found = ancestor.Q("SecondaryNavigationTabs");
				if (found != null)
				{
					tabsList = found.Q("SecondaryTabsList");
					if (tabsList == null)
					{
						// A tabs block without its tabs list cannot be measured, so this document
						// is given up and a warning logged.
						break;
					}

					row = ancestor;
					tabs = found;
					moreButton = found.Q("MoreButton");
					bookmarksList = list;
					// Found by walking up from the list to the row.
					area = null;
					areaOpen = null;
					// Stops below the row, so an area class on the row itself or above it is never
					// used.
					for (var up = list.parent; up != null && up != row && area == null; up = up.parent)
					{
						foreach (var name in AreaClasses)
						{
							if (up.ClassListContains(name))
							{
								area = up;
								break;
							}
						}
					}

					if (area == null)
					{
						Problem("the bookmarks area was not found: the last bookmark may be cut");
					}

					return true;
				}
			}

			Problem("the tabs next to the bookmarks were not found");
		}

		return false;
	}

	private static bool FindModule()
	{
		// A null m_dataHandler is treated as the module being gone, so it is searched again.
		if (module != null && module.m_dataHandler != null)
		{
			return true;
		}

		module = null;
		if (Time.unscaledTime < nextModuleSearch)
		{
			return false;
		}

		nextModuleSearch = Time.unscaledTime + SearchEvery;
		// FindObjectsOfTypeAll also returns inactive objects; the first with a data handler is
		// used.
		foreach (var found in Resources.FindObjectsOfTypeAll(Il2CppType.Of<GameWorldTabsAndBookmarksModule>()))
		{
			var candidate = found.TryCast<GameWorldTabsAndBookmarksModule>();
			if (candidate != null && candidate.m_dataHandler != null)
			{
				module = candidate;
				// Only the first values are kept, so that they are the game's own.
				originals ??= new[] { module.m_minResSettings, module.m_standardResSettings, module.m_largeResSettings };
				return true;
			}
		}

		Problem("the game's bookmarks module was not found");
		return false;
	}

	private static void Forget()
	{
		area = null;
		bookmarksList = null;
		moreButton = null;
		tabsList = null;
		tabs = null;
		row = null;
	}

	// 1 small, 2 standard, 3 large. Only those sizes have a slot.
	private static int SlotOf(GameWorldTabsAndBookmarksModule game)
	{
		// Example: breakpoint 2 gives slot 1, the standard settings; 0 or 4 gives -1.
		var breakpoint = (int)game.m_cachedBreakpoint;
		return breakpoint is >= 1 and <= 3 ? breakpoint - 1 : -1;
	}

	private static RowMeasure Measure()
	{
		// The more button counts as shown only when displayed and wider than one pixel, so a
		// collapsed button is treated as absent.
		var visible = moreButton != null
			&& moreButton.resolvedStyle.display != DisplayStyle.None
			&& moreButton.worldBound.width > 1f;
		// Without the more button, where the line ends is worked out from the tabs list's own layout.
		var lineEnd = visible ? moreButton.worldBound.xMax : tabsList.worldBound.xMin + NaturalWidth(tabsList);
		// Slack is the gap from the line's end to the tabs' right edge: tabs ending at x 900 and
		// the more button at 700 give 200.
		return new RowMeasure(bookmarksList.worldBound.width, tabs.worldBound.xMax - lineEnd, visible);
	}

	private static float NaturalWidth(VisualElement list)
	{
		// A list with a single child is taken to wrap its tabs in that child, so the tabs are that
		// child's children.
		var holder = list.hierarchy.childCount == 1 ? list.hierarchy.ElementAt(0) : list;
		var sum = 0f;
		for (var i = 0; i < holder.hierarchy.childCount; i++)
		{
			var child = holder.hierarchy.ElementAt(i);
			if (child.resolvedStyle.display != DisplayStyle.None)
			{
				// Example: three visible tabs 100 wide with margins of 4 on each side sum to 324;
				// the result is never below the list's own width.
				sum += child.worldBound.width + child.resolvedStyle.marginLeft + child.resolvedStyle.marginRight;
			}
		}

		return Math.Max(list.worldBound.width, sum);
	}

	/// <summary>
	/// Any slot other than 0 or 1 reads the large settings; SlotOf only gives 0 to 2.
	/// </summary>
	private static GameWorldTabsAndBookmarksModule.ResolutionBookmarkSettings Get(int slot) =>
		slot switch
		{
			0 => module.m_minResSettings,
			1 => module.m_standardResSettings,
			_ => module.m_largeResSettings,
		};

	private static void Set(int slot, GameWorldTabsAndBookmarksModule.ResolutionBookmarkSettings value)
	{
		switch (slot)
		{
			case 0:
				module.m_minResSettings = value;
				break;
			case 1:
				module.m_standardResSettings = value;
				break;
			default:
				module.m_largeResSettings = value;
				break;
		}
	}

	// All three sizes get the same space and cap. UpdateMaxBookmarks applies it on the spot.
	private static void Write(float space, int max = UnlockedMax)
	{
		// Writing every slot keeps the space in place if the breakpoint changes before the next
		// check.
		for (var i = 0; i < 3; i++)
		{
			Set(i, new GameWorldTabsAndBookmarksModule.ResolutionBookmarkSettings { SpaceAvailable = space, MaxBookmarks = max });
		}

		module.UpdateMaxBookmarks(module.m_cachedBreakpoint);
	}

	private static void WriteOriginals()
	{
		for (var i = 0; i < 3; i++)
		{
			// Needs originals, which FindModule fills before any write can happen.
			Set(i, originals[i]);
		}

		module.UpdateMaxBookmarks(module.m_cachedBreakpoint);
	}

	private static void Problem(string text)
	{
		// Only a repeat of the last warning is dropped; a different warning in between lets it log
		// again.
		if (text == lastProblem)
		{
			return;
		}

		lastProblem = text;
		FMTweaksPlugin.Logger.LogWarning($"{Tag} {text}");
	}

	public static void RestoreOriginal()
	{
		if (module != null && originals != null)
		{
			WriteOriginals();
		}

		// Runs even without a module, so a lifted area cap is always put back.
		OpenArea(false);
	}

	// Checked on first use, not at load, so that a plugin loaded later is seen too.
	public static string Blocked()
	{
		if (!blockedChecked)
		{
			// Null means not blocked; otherwise the message to show.
			blocked = IL2CPPChainloader.Instance.Plugins.ContainsKey(StandaloneGuid)
				? "The standalone Bookmarks Unlocked is installed. Remove it to use this one."
				: null;
			blockedChecked = true;
		}

		return blocked;
	}
}

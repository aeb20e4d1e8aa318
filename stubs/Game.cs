/*
 * Stand-in for the game's own types that the plug-in touches: the match check, the bookmarks
 * module of the tabs row, the game's text element and its translation manager. The host sets what
 * the game would know (the scene, the language, the user's bookmarks).
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace FM.UI
{
    public static class FMUtilities
    {
        /// <summary>Set by the host: whether a match is being played.</summary>
        public static bool MatchScene;

        public static bool IsMatchScene() => MatchScene;
    }

    /// <summary>Keeps the tabs row's bookmarks: how many show follows the breakpoint's settings.</summary>
    public class GameWorldTabsAndBookmarksModule : MonoBehaviour
    {
        public enum Breakpoint { None, Small, Standard, Large, ExtraLarge }

        public struct ResolutionBookmarkSettings
        {
            public float SpaceAvailable;
            public int MaxBookmarks;
        }

        public object m_dataHandler;
        public Breakpoint m_cachedBreakpoint;
        public ResolutionBookmarkSettings m_minResSettings, m_standardResSettings, m_largeResSettings;

        /// <summary>The user's bookmarks and each one's width, set by the host.</summary>
        public int Bookmarks;
        public float BookmarkWidth;

        /// <summary>How many bookmarks the row shows; the host lays the list out from it.</summary>
        public int Shown;

        /// <summary>A destroyed module lets go of its data, as the game's does.</summary>
        private protected override void OnDestroy() => m_dataHandler = null;

        // Example: 400 of space, 100 a bookmark and a cap of 6 show 4 of the user's 12.
        public void UpdateMaxBookmarks(Breakpoint breakpoint)
        {
            var settings = breakpoint switch
            {
                Breakpoint.Small => m_minResSettings,
                Breakpoint.Standard => m_standardResSettings,
                _ => m_largeResSettings,
            };
            Shown = Math.Min(Bookmarks, Math.Min(settings.MaxBookmarks, (int)(settings.SpaceAvailable / BookmarkWidth)));
        }
    }
}

namespace SI.Bindable
{
    public class SIText : TextElement
    {
    }
}

namespace SI.Translation
{
    public static class TranslationManager
    {
        /// <summary>The game's language name, e.g. "English (UK)" or "Português"; set by the host.</summary>
        public static string CurrentLanguage { get; set; } = "English (UK)";
    }
}

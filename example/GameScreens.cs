/*
 * The game's side of the example, built plainly in one UI document: the tabs-and-bookmarks row with
 * the game's bookmarks module, the post-match news panel (league table and results), a player
 * profile whose unique ID shows, and the tactics overview with its three pitches. The host lays
 * every game element out with a rectangle; Layout lays the row out again from the module each
 * frame, as the game would.
 */
using FM.UI;
using SI.Bindable;
using UnityEngine;
using UnityEngine.UIElements;

namespace FMTweaks.Example;

public static class GameScreens
{
    public const float RowWidth = 1600f, TabWidth = 120f, MoreWidth = 40f, AreaCap = 400f;
    public static readonly string[] Teams = { "Northbridge", "Eastfield United", "Riverside", "Harbour City", "Westmoor", "Kingsport", "Lakeside" };

    public static (UIDocument Document, GameWorldTabsAndBookmarksModule Module) Build()
    {
        var document = new UIDocument { panelSettings = new PanelSettings { themeStyleSheet = new ThemeStyleSheet { name = "DarkSkin" } } };
        var root = document.rootVisualElement;
        root.layoutRect = new Rect(0, 0, 1920, 1080);

        var row = Add(root, "GameWorldTabsAndBookmarks", 0, 0, RowWidth, 40);
        var area = Add(row, "BookmarksArea", 0, 0, 0, 40);
        area.AddToClassList("bookmarks-area-standard-width");
        Add(area, "BookmarksList", 0, 0, 0, 40);
        var tabs = Add(Add(row, "SecondaryNavigationTabs", 0, 0, 0, 40), "SecondaryTabsList", 0, 0, 0, 40);
        foreach (var (tab, i) in new[] { "Overview", "Squad", "Tactics", "Fixtures", "Finances" }.Select((tab, i) => (tab, i)))
            Add<SIText>(tabs, "Tab" + tab, i * TabWidth, 0, TabWidth, 40).text = tab;
        Add(tabs.hierarchy.parent, "MoreButton", 0, 0, MoreWidth, 40);
        var module = new GameWorldTabsAndBookmarksModule
        {
            m_dataHandler = new object(),
            m_cachedBreakpoint = GameWorldTabsAndBookmarksModule.Breakpoint.Standard,
            m_minResSettings = new() { SpaceAvailable = 300, MaxBookmarks = 3 },
            m_standardResSettings = new() { SpaceAvailable = AreaCap, MaxBookmarks = 4 },
            m_largeResSettings = new() { SpaceAvailable = 600, MaxBookmarks = 6 },
            Bookmarks = 12,
            BookmarkWidth = 100,
        };
        module.UpdateMaxBookmarks(module.m_cachedBreakpoint);

        // The news panel: a table of place, team, played, points; the match just played and two other results.
        var news = Add(root, "PostMatchNewsPanel", 0, 60, 900, 600);
        var table = Add(news, "LeagueTable", 20, 20, 500, 280);
        for (var i = 0; i < Teams.Length; i++)
        {
            var tableRow = Add(table, "TableRow", 0, i * 40, 500, 40);
            foreach (var (cell, x, width) in new[] { ($"{i + 1}", 0, 40), (Teams[i], 40, 300), ("10", 340, 80), ($"{24 - (3 * i)}", 420, 80) })
                Add<SIText>(tableRow, "Cell", x, 0, width, 40).text = cell;
        }

        Result(Add(news, "MatchResult", 540, 20, 340, 40), "<b>Northbridge</b>", "2 - 1", "Riverside");
        var others = Add(news, "OtherResults", 540, 100, 340, 80);
        Result(Add(others, "Result", 0, 0, 340, 40), "Eastfield United", "0 - 0", "Harbour City");
        Result(Add(others, "Result", 0, 40, 340, 40), "Westmoor", "1 - 3", "Kingsport");

        var profile = Add(root, "PlayerProfile", 950, 60, 600, 120);
        Add<SIText>(profile, "PlayerName", 0, 0, 600, 30).text = "Some Name";
        var details = Add(profile, "Details", 0, 40, 600, 20);
        details.style.flexDirection = FlexDirection.Row;
        var id = Add<SIText>(details, "UniqueId", 0, 0, 260, 20);
        id.text = "<color=#aaaaaa>Some Name (ID: 2000123456)</color>";
        id.AddToClassList("body-sm");

        // The tactics overview: three pitches in one place, Combined shown; the game joins partners on two of them.
        var overview = Add(root, "TacticsOverview", 950, 200, 600, 500);
        foreach (var (pitchName, lift, partners) in new[]
        {
            ("InPossessionPitch", 60, new[] { "Player1|Player2", "Player3|Player4" }),
            ("OutOfPossessionPitch", -40, new[] { "Player2|Player1", "Player4|Player5" }),
            ("CombinedPitch", 0, new string[0]),
        })
        {
            var pitch = Add(overview, pitchName, 0, 0, 600, 500);
            pitch.style.display = pitchName == "CombinedPitch" ? DisplayStyle.Flex : DisplayStyle.None;
            for (var player = 1; player <= 5; player++)
                Add(pitch, $"Player{player}", 100 * player, 300 - lift - (30 * player), 30, 30).AddToClassList("player-token");
            foreach (var pair in partners)
                Add(pitch, pair, 0, 0, 600, 500).AddToClassList("partnership-line");
        }

        return (document, module);
    }

    /// <summary>The row as the game lays it out: the list shows the module's bookmarks, the tabs take what is left, with the more button when they do not fit.</summary>
    public static void Layout(UIDocument document, GameWorldTabsAndBookmarksModule module)
    {
        var root = document.rootVisualElement;
        var list = root.Q("BookmarksList");
        var area = list.hierarchy.parent;
        list.layoutRect = new Rect(0, 0, module.Shown * module.BookmarkWidth, 40);
        // The style sheet caps the area's width unless an inline max width lifts it.
        var lifted = area.style.maxWidth.keyword == StyleKeyword.None;
        area.layoutRect = new Rect(0, 0, lifted ? list.layout.width : Mathf.Min(list.layout.width, AreaCap), 40);
        var block = root.Q("SecondaryNavigationTabs");
        block.layoutRect = new Rect(area.layout.xMax, 0, RowWidth - area.layout.xMax, 40);
        var tabs = root.Q("SecondaryTabsList");
        var natural = tabs.hierarchy.childCount * TabWidth;
        var more = natural > block.layout.width;
        var room = more ? block.layout.width - MoreWidth : natural;
        tabs.layoutRect = new Rect(0, 0, room, 40);
        for (var i = 0; i < tabs.hierarchy.childCount; i++)
            tabs.hierarchy.ElementAt(i).style.display = (i + 1) * TabWidth <= room ? DisplayStyle.Flex : DisplayStyle.None;
        var button = root.Q("MoreButton");
        button.layoutRect = new Rect(room, 0, MoreWidth, 40);
        button.style.display = more ? DisplayStyle.Flex : DisplayStyle.None;
    }

    private static void Result(VisualElement result, string home, string score, string away)
    {
        Add<SIText>(result, "Home", 0, 0, 140, 40).text = home;
        Add<SIText>(result, "Score", 140, 0, 60, 40).text = score;
        Add<SIText>(result, "Away", 200, 0, 140, 40).text = away;
    }

    private static VisualElement Add(VisualElement parent, string name, float x, float y, float width, float height) => Add<VisualElement>(parent, name, x, y, width, height);

    private static T Add<T>(VisualElement parent, string name, float x, float y, float width, float height) where T : VisualElement, new()
    {
        var element = new T { name = name, layoutRect = new Rect(x, y, width, height) };
        parent.Add(element);
        return element;
    }
}

/*
 * The match highlight in the table: the job from the pointer, then the rules it rests on.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace FMTweaks.Tests;

public class HighlightTests
{
    [Fact]
    public void PointingAtAResultHighlightsBothTeamsRowsWithTheirPlaces()
    {
        using var game = new Game();
        game.Host.Wait(1);
        game.Host.MoveTo(game.Host.Q("MatchResult").Q("Score"));
        game.Host.Wait(0.5f);
        var layer = game.Host.Q("fmtweaks-highlight-layer");
        // Hidden children map to the default Rect, so a box left hidden fails the comparison
        // instead of matching by a stale worldBound.
        Rect Shown(int i) => layer.hierarchy.ElementAt(i).resolvedStyle.display == DisplayStyle.Flex ? layer.hierarchy.ElementAt(i).worldBound : default;
        var table = game.Host.Q("LeagueTable");
        // The first two children of the layer must cover the home row (table child 0) and the away
        // row (table child 2), in that order.
        Assert.Equal(new[] { table.hierarchy.ElementAt(0).worldBound, table.hierarchy.ElementAt(2).worldBound }, new[] { Shown(0), Shown(1) });
        // Place 1 left of the home team, place 3 right of the away team.
        Assert.Equal(("1", 494f), (((TextElement)layer.hierarchy.ElementAt(2).hierarchy.ElementAt(0)).text, Shown(2).x));
        Assert.Equal(("3", 886f), (((TextElement)layer.hierarchy.ElementAt(3).hierarchy.ElementAt(0)).text, Shown(3).x));

        // Moving the pointer away from the result hides the whole layer, not just its boxes.
        game.Host.Move(1700, 100);
        Assert.Equal(DisplayStyle.None, layer.resolvedStyle.display);
    }

    [Fact]
    public void NamesAndHoveredMatches()
    {
        // Tags are stripped, the newline and the run of spaces collapse to one space, and the ends
        // are trimmed.
        Assert.Equal("Harbour City", TeamNames.Normalize(" <color=#fff><b>Harbour</b>\n  City</color> "));
        Assert.Equal("", TeamNames.StripMarkup(null));

        var table = new HashSet<string> { "A", "B", "C", "D" };
        // Each inner array is one level of texts around the hovered element. The first level holds
        // only the score. The second holds the marked-up home name, the score and the away name,
        // so it resolves to B then A, at index 1.
        var levels = new[] { new[] { "2 - 1" }, new[] { "<b>B</b>", "2 - 1", "A" }, new[] { "B", "A", "C", "D" } };
        Assert.Equal(new[] { "B", "A" }, TeamNames.ResolveHoveredMatch(levels, table, out var index));
        Assert.Equal(1, index);
        // Starting at the third level, which holds four table names and no score, nothing resolves
        // and the index is -1.
        Assert.Empty(TeamNames.ResolveHoveredMatch(levels.Skip(2), table, out index));
        Assert.Equal(-1, index);
    }

    [Fact]
    public void RowsAndVisibility()
    {
        using var game = new Game();
        var news = game.Host.Q("PostMatchNewsPanel");
        var rows = TableScanner.FindRows(news);
        Assert.Equal(7, rows.Count);
        Assert.Equal(("Riverside", "3"), (rows[2].Name, rows[2].Position));
        var place = (TextElement)rows[2].Element.hierarchy.ElementAt(0);
        place.text = "";
        // Reading again after the place cell is blanked keeps the name but gives a null position,
        // so a row can exist without a place.
        rows[2].Read();
        Assert.Equal(("Riverside", null), (rows[2].Name, rows[2].Position));

        Assert.True(TableScanner.IsVisible(place.hierarchy.parent));
        news.style.display = DisplayStyle.None;
        // Hiding an ancestor panel makes the row invisible even though the row's own style is
        // unchanged.
        Assert.False(TableScanner.IsVisible(place.hierarchy.parent));
    }
}

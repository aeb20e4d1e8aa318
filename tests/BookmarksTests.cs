/*
 * Bookmarks Unlocked: the row's space given to the game's bookmarks module, and SpaceRule's rule.
 */
using UnityEngine.UIElements;
using Xunit;

namespace FMTweaks.Tests;

public class BookmarksTests
{
    [Fact]
    public void TheModuleGetsTheRowsSpaceUntilTheTweakIsTurnedOff()
    {
        using var game = new Game();
        game.Host.Wait(7);
        var module = game.Host.Module;
        Assert.Equal((1000f, 50), (module.m_standardResSettings.SpaceAvailable, module.m_standardResSettings.MaxBookmarks));
        Assert.Equal(1000f, module.m_largeResSettings.SpaceAvailable);
        Assert.Equal(10, module.Shown);
        Assert.Equal(StyleKeyword.None, game.Host.Q("BookmarksArea").style.maxWidth.keyword);
        Assert.Contains("bookmarks: space 1000 (game 400", game.Log.ToString());

        Tweaks.Set(Tweaks.All.Single(tweak => tweak.Name == "Bookmarks Unlocked"), false);
        Assert.Equal((400f, 4), (module.m_standardResSettings.SpaceAvailable, module.m_standardResSettings.MaxBookmarks));
        Assert.False(game.Host.Q("BookmarksArea").style.Set.ContainsKey("maxWidth"));
    }

    [Fact]
    public void SpaceRuleGrowsGivesBackAndDoesNotFlip()
    {
        var rule = new SpaceRule();
        // Grows to the list plus the slack; no write when that is what is written.
        Assert.Equal(1000f, rule.Next(new RowMeasure(400, 600, false), 400, 400));
        Assert.Null(rule.Next(new RowMeasure(1000, 0, false), 400, 1000));
        // The more button showed at 1000: the game's space comes back, and 1000 is not offered again.
        Assert.Equal(400f, rule.Next(new RowMeasure(1000, 0, true), 400, 1000));
        Assert.Null(rule.Next(new RowMeasure(400, 600, false), 400, 400));
        // At another row size it is.
        Assert.Equal(900f, rule.Next(new RowMeasure(400, 500, false), 400, 400));
    }
}

/*
 * The tweaks menu: open it, switch a tweak off and on; a blocked line ignores the click.
 */
using UnityEngine.UIElements;
using Xunit;

namespace FMTweaks.Tests;

public class MenuTests
{
    /// <summary>
    /// Panel child index is the line number. MoveTo puts the pointer on it and Click presses there.
    /// </summary>
    private static void ClickLine(Game game, int line)
    {
        game.Host.MoveTo(game.Host.Q("fmtweaks-menu-panel").hierarchy.ElementAt(line));
        game.Host.Click();
    }

    [Fact]
    public void ALineSwitchesItsTweakAndTheSwitchIsSaved()
    {
        using var game = new Game();
        // Waiting two seconds gives the plug-in's frames time to build the menu button.
        game.Host.Wait(2);
        game.Host.MoveTo(game.Host.Q("fmtweaks-menu"));
        game.Host.Click();
        var panel = game.Host.Q("fmtweaks-menu-panel");
        Assert.Equal(DisplayStyle.Flex, panel.resolvedStyle.display);
        Assert.StartsWith("Copy ID (on)", ((TextElement)panel.hierarchy.ElementAt(3)).text);

        ClickLine(game, 3);
        // Switching is written at once to fmtweaks.cfg under the key CopiarID. The icon goes at
        // once, but coming back takes later frames.
        Assert.Contains("CopiarID = false", File.ReadAllText(Path.Combine(Game.Config, "fmtweaks.cfg")));
        Assert.Null(game.Host.Q("fmtweaks-copy-id"));
        ClickLine(game, 3);
        game.Host.Wait(2);
        Assert.NotNull(game.Host.Q("fmtweaks-copy-id"));
    }

    [Fact]
    public void ABlockedLineShowsItsReasonAndIgnoresTheClick()
    {
        using var game = new Game();
        Tweaks.All[1].Blocked = () => "Remove the other one.";
        game.Host.Wait(1);
        game.Host.MoveTo(game.Host.Q("fmtweaks-menu"));
        game.Host.Click();
        ClickLine(game, 1);
        // The click on the blocked line leaves the tweak's switch on.
        Assert.True(Tweaks.All[1].Enabled.Value);
        Assert.EndsWith("\nRemove the other one.", ((TextElement)game.Host.Q("fmtweaks-menu-panel").hierarchy.ElementAt(1)).text);
    }
}

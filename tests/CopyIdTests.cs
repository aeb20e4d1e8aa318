/*
 * Copy ID: the icon beside the unique ID copies its number; then the rules of the search it rests on.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace FMTweaks.Tests;

public class CopyIdTests
{
    [Fact]
    public void ClickingTheIconCopiesTheNumber()
    {
        using var game = new Game();
        game.Host.Wait(2);
        var icon = game.Host.Q("fmtweaks-copy-id");
        game.Host.MoveTo(icon);
        game.Host.Click();
        Assert.Equal("2000123456", GUIUtility.systemCopyBuffer);
        var notice = (TextElement)icon.hierarchy.parent.hierarchy.ElementAt(2);
        Assert.Equal(("Copied", DisplayStyle.Flex), (notice.text, notice.resolvedStyle.display));
        game.Host.Wait(2);
        Assert.Equal(DisplayStyle.None, notice.resolvedStyle.display);

        ((TextElement)game.Host.Q("UniqueId")).text = "Some Name";
        // After the displayed text loses its ID, waiting 1.2 seconds is enough for the icon to be
        // removed from the tree.
        game.Host.Wait(1.2f);
        Assert.Null(game.Host.Q("fmtweaks-copy-id"));
    }

    [Fact]
    public void IdTextSearchGateAndScreenWatch()
    {
        // The number is read from an "(ID: n)" group that ends the text, even when closing markup
        // follows it; any other text after the group gives null.
        Assert.Equal("123", IdText.Number("<b>Name</b> (ID: 123)</color>"));
        Assert.Null(IdText.Number("Name (ID: 123) more"));

        // Cases: the same second argument again two units later is refused, a new second argument
        // opens at once, and the first one passes again 7.5 units after it began.
        var gate = new SearchGate();
        Assert.True(gate.Open(10, 3));
        Assert.False(gate.Open(12, 3));
        Assert.True(gate.Open(12, 4));
        Assert.True(gate.Open(17.5f, 4));

        using var game = new Game();
        game.Host.Wait(0.5f);
        var changes = ScreenWatch.Changes;
        game.Host.Wait(0.5f);
        Assert.Equal(changes, ScreenWatch.Changes);
        // While nothing on screen changes, the count holds; hiding one panel adds exactly one.
        game.Host.Q("PlayerProfile").style.display = DisplayStyle.None;
        game.Host.Wait(0.5f);
        Assert.Equal(changes + 1, ScreenWatch.Changes);
    }
}

/*
 * Partnerships in Combined: the other tabs' pairs drawn on Combined, nothing elsewhere, nothing left after TurnOff.
 */
using UnityEngine.UIElements;
using Xunit;

namespace FMTweaks.Tests;

public class PartnershipTests
{
    [Fact]
    public void CombinedShowsThePairsOfTheOtherTwoTabs()
    {
        using var game = new Game();
        game.Host.Wait(2);
        var combined = game.Host.Q("CombinedPitch");
        var layer = game.Host.Q("fmtweaks-partnership-lines");
        var context = new MeshGenerationContext();
        // Calling the drawing callback with a fresh context records the strokes in the stub
        // painter without a render pass.
        layer.generateVisualContent.Invoke(context);
        // Stroke points are relative to the layer, so adding the layer's world position makes them
        // comparable with the players' world centres.
        var centres = context.painter2D.Strokes.Select(stroke => string.Join(" ", stroke.Points.Select(point => point + layer.worldBound.position)));
        string Centre(int player) => combined.Q($"Player{player}").worldBound.center.ToString();
        // Three pairs are expected: 1–2, 3–4 and 4–5. Player 4 is in two pairs, so a shared player
        // is drawn in each pair.
        Assert.Equal(new[] { $"{Centre(1)} {Centre(2)}", $"{Centre(3)} {Centre(4)}", $"{Centre(4)} {Centre(5)}" }, centres);
    }

    [Fact]
    public void NothingOnOtherTabsAndTurnOffLeavesTheTreeAsItWas()
    {
        using var game = new Game();
        var before = new StringWriter();
        // The tree is dumped before any frame runs, so it holds nothing the plug-in added.
        game.Host.Dump(before, game.Host.Q("TacticsOverview"), 1);
        game.Host.Wait(2);
        game.Host.Q("CombinedPitch").style.display = DisplayStyle.None;
        game.Host.Q("InPossessionPitch").style.display = DisplayStyle.Flex;
        game.Host.Wait(0.5f);
        Assert.Equal(DisplayStyle.None, game.Host.Q("fmtweaks-partnership-lines").resolvedStyle.display);

        // The tabs' display is put back as it was first dumped, so the comparison only sees what
        // TurnOff leaves behind.
        game.Host.Q("CombinedPitch").style.display = DisplayStyle.Flex;
        game.Host.Q("InPossessionPitch").style.display = DisplayStyle.None;
        Tweaks.Set(Tweaks.All.Single(tweak => tweak.Name == "Partnerships in Combined"), false);
        var after = new StringWriter();
        game.Host.Dump(after, game.Host.Q("TacticsOverview"), 1);
        Assert.Equal(before.ToString(), after.ToString());
    }
}

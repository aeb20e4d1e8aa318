/*
 * Partnerships in Combined. On the tactics overview the game joins partnered players with lines on
 * the In Possession and Out of Possession pitches, not on Combined. While Combined shows, this draws
 * on a layer of its own over the Combined pitch a line for each pair that either of the other two
 * pitches joins, between those players' tokens on Combined. Nothing shows on other tabs, and TurnOff
 * takes the layer away, leaving the game's tree as it was. The game names each player token after
 * the player and each of its partnership lines after the two tokens it joins, "A|B".
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace FMTweaks;

internal static class OverviewPartnershipLines
{
    private const string OverviewName = "TacticsOverview";
    private const string CombinedName = "CombinedPitch";
    private static readonly string[] JoinedPitchNames = { "InPossessionPitch", "OutOfPossessionPitch" };
    private const string TokenClass = "player-token";
    private const string LineClass = "partnership-line";
    private const string LayerName = "fmtweaks-partnership-lines";
    private const float SearchSeconds = 1f;
    private static readonly Color LineColour = new Color32(0xf5, 0xc5, 0x18, 0xff);

    private static VisualElement overview;
    private static VisualElement layer;
    private static float nextSearch;
    /// <summary>The lines drawn, in the layer's space, from one token's centre to the other's.</summary>
    private static List<(Vector2 From, Vector2 To)> drawn = new();

    public static void Tick()
    {
        if (overview?.panel == null)
        {
            if (Time.unscaledTime < nextSearch) return;
            nextSearch = Time.unscaledTime + SearchSeconds;
            overview = TableScanner.VisibleRoots().Select(root => root.Q(OverviewName)).FirstOrDefault(found => found != null);
            if (overview == null) return;
        }

        var combined = overview.Q(CombinedName);
        if (combined == null || !TableScanner.IsVisible(combined))
        {
            if (layer != null) layer.style.display = DisplayStyle.None;
            return;
        }

        if (layer?.hierarchy.parent != combined) AddLayer(combined);
        var tokens = Under(combined).Where(element => element.ClassListContains(TokenClass)).GroupBy(token => token.name).ToDictionary(group => group.Key, group => group.First());
        // Example: "7|9" on In Possession and "9|7" on Out of Possession are one pair, drawn once.
        var lines = JoinedPitchNames.Select(overview.Q).Where(pitch => pitch != null).SelectMany(Under)
            .Where(element => element.ClassListContains(LineClass) && element.name?.Split('|').Length == 2)
            .Select(line => line.name.Split('|').OrderBy(name => name, StringComparer.Ordinal).ToArray())
            .Where(pair => tokens.ContainsKey(pair[0]) && tokens.ContainsKey(pair[1]))
            .Select(pair => (From: layer.WorldToLocal(tokens[pair[0]].worldBound).center, To: layer.WorldToLocal(tokens[pair[1]].worldBound).center))
            .Distinct().ToList();
        layer.style.display = DisplayStyle.Flex;
        if (lines.SequenceEqual(drawn)) return;
        drawn = lines;
        layer.MarkDirtyRepaint();
    }

    public static void TurnOff()
    {
        layer?.RemoveFromHierarchy();
        layer = null;
        overview = null;
        drawn = new();
    }

    // Over the whole pitch, as HighlightOverlay lays its layer, and never picked.
    private static void AddLayer(VisualElement combined)
    {
        layer?.RemoveFromHierarchy();
        layer = new VisualElement { name = LayerName, pickingMode = PickingMode.Ignore };
        layer.style.position = Position.Absolute;
        layer.style.top = 0;
        layer.style.bottom = 0;
        layer.style.left = 0;
        layer.style.right = 0;
        layer.generateVisualContent = new Action<MeshGenerationContext>(Draw);
        combined.Add(layer);
    }

    private static void Draw(MeshGenerationContext context)
    {
        var painter = context.painter2D;
        painter.strokeColor = LineColour;
        painter.lineWidth = 2f;
        foreach (var (from, to) in drawn) CopyId.Line(painter, from, to);
    }

    // Every element under root, shown or not: the other tabs' pitches are hidden while Combined shows.
    private static IEnumerable<VisualElement> Under(VisualElement root)
    {
        for (var i = 0; i < root.hierarchy.childCount; i++)
        {
            var child = root.hierarchy.ElementAt(i);
            yield return child;
            foreach (var below in Under(child)) yield return below;
        }
    }
}

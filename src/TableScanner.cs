/*
 * Finds what the tweaks read on screen: the roots of the UI documents that show, whether an element
 * can be seen, the texts under an element (document order, hidden subtrees skipped) and the league
 * table. The table is the parent with the most children that read as table rows (one team name
 * among numbers), two at least; a result ("Porto", "2 - 1", "Braga") names two teams and is none.
 */
using Il2CppInterop.Runtime;
using UnityEngine.UIElements;

namespace FMTweaks;

internal static class TableScanner
{
    public static List<VisualElement> VisibleRoots() =>
        UnityEngine.Object.FindObjectsByType(Il2CppType.Of<UIDocument>(), UnityEngine.FindObjectsSortMode.None)
            .Select(found => found.TryCast<UIDocument>()?.rootVisualElement)
            .Where(root => root?.panel != null && root.resolvedStyle.display != DisplayStyle.None)
            .ToList();

    /// <summary>On a panel, not empty, and it and every ancestor displayed and visible.</summary>
    public static bool IsVisible(VisualElement element)
    {
        if (element?.panel == null || element.worldBound.width <= 0f || element.worldBound.height <= 0f) return false;
        for (var up = element; up != null; up = up.hierarchy.parent)
            if (up.resolvedStyle.display == DisplayStyle.None || up.resolvedStyle.visibility == Visibility.Hidden)
                return false;
        return true;
    }

    public static List<TableRow> FindRows(VisualElement screen)
    {
        var best = new List<TableRow>();
        var parents = new Stack<VisualElement>();
        parents.Push(screen);
        while (parents.Count > 0)
        {
            var parent = parents.Pop();
            var rows = new List<TableRow>();
            for (var i = 0; i < parent.hierarchy.childCount; i++)
            {
                var child = parent.hierarchy.ElementAt(i);
                var row = new TableRow(child);
                if (row.Read()) rows.Add(row);
                parents.Push(child);
            }

            if (rows.Count > best.Count) best = rows;
        }

        return best.Count >= 2 ? best : new();
    }

    public static List<string> TextsUnder(VisualElement element, int depth, int count) =>
        TextElementsUnder(element, depth, count).Select(text => text.text).ToList();

    /// <summary>Example: maxDepth 0 gives the element itself when it is a text, and nothing under it.</summary>
    public static List<TextElement> TextElementsUnder(VisualElement element, int maxDepth, int maxCount)
    {
        var found = new List<TextElement>();
        Collect(element, maxDepth, maxCount, found);
        return found;
    }

    private static void Collect(VisualElement element, int depth, int count, List<TextElement> found)
    {
        if (found.Count >= count || element.resolvedStyle.display == DisplayStyle.None) return;
        if (element.TryCast<TextElement>() is { } text) found.Add(text);
        for (var i = 0; depth > 0 && i < element.hierarchy.childCount; i++) Collect(element.hierarchy.ElementAt(i), depth - 1, count, found);
    }

    /// <summary>Each name of names to the texts under screen that read as it once normalized.</summary>
    public static Dictionary<string, List<TextElement>> FindTextsByName(VisualElement screen, ISet<string> names)
    {
        var byName = new Dictionary<string, List<TextElement>>();
        foreach (var text in TextElementsUnder(screen, int.MaxValue, int.MaxValue))
        {
            var name = TeamNames.Normalize(text.text);
            if (!names.Contains(name)) continue;
            if (!byName.TryGetValue(name, out var list)) byName[name] = list = new();
            list.Add(text);
        }

        return byName;
    }
}

/*
 * Notices when the screen changes: a few times a second it takes a cheap signature of what the
 * visible roots show (the names of the displayed elements in their top levels) and counts in
 * Changes each time it differs from the last one.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace FMTweaks;

internal static class ScreenWatch
{
    private const float EverySeconds = 0.25f;
    private const int Depth = 4;

    private static float nextLook;
    private static int last;

    public static int Changes { get; private set; }

    public static void Tick()
    {
        if (Time.unscaledTime < nextLook) return;
        nextLook = Time.unscaledTime + EverySeconds;
        var signature = new HashCode();
        foreach (var root in TableScanner.VisibleRoots()) Add(ref signature, root, Depth);
        var now = signature.ToHashCode();
        if (now != last) Changes++;
        last = now;
    }

    // A hidden element adds nothing, nor does what lies under it.
    private static void Add(ref HashCode signature, VisualElement element, int depth)
    {
        if (element.resolvedStyle.display == DisplayStyle.None) return;
        signature.Add(element.name);
        for (var i = 0; depth > 0 && i < element.hierarchy.childCount; i++) Add(ref signature, element.hierarchy.ElementAt(i), depth - 1);
    }
}

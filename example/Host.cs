/*
 * The host's part of the example: what BepInEx and the game do around the plug-in. It sets the
 * config folder, builds the game's screens, loads the plug-in assembly through the chainloader,
 * runs frames of 1/60 s (moving the clock, laying out the game's row and calling each
 * MonoBehaviour's Update as Unity does), feeds the pointer, and dumps the UI tree.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using FM.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace FMTweaks.Example;

public sealed class Host : IDisposable
{
    public const float Frame = 1f / 60f;

    public readonly UIDocument Document;
    public readonly GameWorldTabsAndBookmarksModule Module;
    public readonly Mouse Mouse = new();

    public Host(string configFolder)
    {
        Paths.ConfigPath = Path.GetFullPath(configFolder);
        IL2CPPChainloader.Instance = new();
        Mouse.current = Mouse;
        FMUtilities.MatchScene = false;
        (Document, Module) = GameScreens.Build();
    }

    public VisualElement Q(string name) => Document.rootVisualElement.Q(name);

    public void LoadPlugin() => IL2CPPChainloader.Instance.LoadPlugins(Path.Combine(AppContext.BaseDirectory, "FMTweaks.dll"));

    public void Step()
    {
        Time.unscaledTime += Frame;
        GameScreens.Layout(Document, Module);
        foreach (var behaviour in UnityEngine.Object.FindObjectsByType(typeof(MonoBehaviour), FindObjectsSortMode.None))
            behaviour.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        Mouse.leftButton.wasPressedThisFrame = false;
    }

    public void Wait(float seconds)
    {
        for (var waited = 0f; waited < seconds; waited += Frame) Step();
    }

    /// <summary>Screen coordinates, y up as the Input System counts it.</summary>
    public void Move(float x, float y)
    {
        Mouse.position.value = new Vector2(x, y);
        Step();
    }

    /// <summary>Points at the middle of an element given in panel space (y down).</summary>
    public void MoveTo(VisualElement element) => Move(element.worldBound.center.x, Screen.height - element.worldBound.center.y);

    public void Press(bool down)
    {
        Mouse.leftButton.isPressed = Mouse.leftButton.wasPressedThisFrame = down;
        Step();
    }

    public void Click()
    {
        Press(true);
        Press(false);
    }

    /// <summary>Each element: name, classes, text, rectangle, inline styles; then what it draws, in screen space.</summary>
    public void Dump(TextWriter output, VisualElement element = null, int depth = 0)
    {
        element ??= Document.rootVisualElement;
        var classes = element.GetClasses().TryCast<Il2CppSystem.Collections.Generic.List<string>>();
        var line = new string(' ', depth * 2) + element.name + string.Concat(Enumerable.Range(0, classes.Count).Select(i => "." + classes[i]));
        if (element is TextElement text) line += $" \"{text.text}\"";
        line += $" {element.worldBound}";
        if (element.style.Set.Count > 0) line += " {" + string.Join("; ", element.style.Set.Select(style => $"{style.Key}={style.Value}")) + "}";
        output.WriteLine(line);
        if (element.generateVisualContent != null)
        {
            var context = new MeshGenerationContext();
            element.generateVisualContent.Invoke(context);
            foreach (var (colour, width, points) in context.painter2D.Strokes)
                output.WriteLine($"{new string(' ', depth * 2)}  ~ stroke {colour} {width:0.#}: {string.Join(" ", points.Select(point => point + element.worldBound.position))}");
        }

        for (var i = 0; i < element.hierarchy.childCount; i++) Dump(output, element.hierarchy.ElementAt(i), depth + 1);
        if (depth > 0) return;
        string Slot(GameWorldTabsAndBookmarksModule.ResolutionBookmarkSettings slot) => $"{slot.SpaceAvailable:0}/{slot.MaxBookmarks}";
        output.WriteLine($"bookmarks module: {Module.m_cachedBreakpoint}, small {Slot(Module.m_minResSettings)}, standard {Slot(Module.m_standardResSettings)}, large {Slot(Module.m_largeResSettings)}, shown {Module.Shown}");
        output.WriteLine($"clipboard: {GUIUtility.systemCopyBuffer}");
    }

    /// <summary>Ends the game's side: its objects go, and the document leaves its panel.</summary>
    public void Dispose()
    {
        foreach (var found in UnityEngine.Object.FindObjectsByType(typeof(UnityEngine.Object), FindObjectsSortMode.None))
            UnityEngine.Object.Destroy(found);
    }
}

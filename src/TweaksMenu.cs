/*
 * The tweaks menu, the one place where a user sees and switches the tweaks of Tweaks.All. A small
 * button of its own sits at the top right of the first shown UI document; a left click on it opens
 * or closes a panel below it with one line per tweak: its name and description, on or off, the
 * reason it is blocked and a note when it failed. A click on a line that is not blocked switches
 * that tweak. Drawn and hit-tested as CopyId does; Padlock moves the button, and while the padlock
 * is unlocked no click acts.
 */
using FMActionLink.Cadeado;
using SI.Bindable;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace FMTweaks;

internal static class TweaksMenu
{
    private const string ButtonName = "fmtweaks-menu";
    private const float Size = 24f;
    private const float LineWidth = 440f;
    private const float LineHeight = 56f;

    internal static readonly CadeadoDosBotoes Padlock = FMTweaksPlugin.NewPadlock();

    private static VisualElement button;
    private static VisualElement panel;
    private static readonly List<(Tweak Tweak, TextElement Line)> lines = new();

    public static void Tick()
    {
        if (button?.panel == null)
        {
            var root = TableScanner.VisibleRoots().FirstOrDefault();
            if (root == null)
            {
                Padlock.Esconder();
                return;
            }

            Build(root);
        }

        if (!TableScanner.IsVisible(button))
        {
            Padlock.Esconder();
            return;
        }

        Padlock.Dica = Texts.PadlockTexts;
        Padlock.Passo("menu", CadeadoDosBotoes.SkinCarregada, new List<(string papel, VisualElement veiculo)> { ("botao", button) }, button);
        // The lines are only worded while the panel shows.
        if (panel.resolvedStyle.display == DisplayStyle.Flex)
            foreach (var (tweak, line) in lines) line.text = Describe(tweak);

        var mouse = Mouse.current;
        if (mouse == null || !mouse.leftButton.wasPressedThisFrame || Padlock.Destrancado) return;
        var pointer = mouse.position.ReadValue();
        // Flipped as in CopyId: the Input System counts y from the bottom.
        var hit = button.panel.Pick(RuntimePanelUtils.ScreenToPanel(button.panel, new Vector2(pointer.x, Screen.height - pointer.y)));
        if (hit?.Pointer == button.Pointer)
        {
            panel.style.display = panel.resolvedStyle.display == DisplayStyle.None ? DisplayStyle.Flex : DisplayStyle.None;
            return;
        }

        foreach (var (tweak, line) in lines)
            if (hit?.Pointer == line.Pointer && tweak.Blocked() == null)
                Tweaks.Set(tweak, !tweak.Enabled.Value);
    }

    // Example: "Copy ID (on): On player and staff profiles, ..." and, when blocked, the reason below.
    private static string Describe(Tweak tweak)
    {
        var text = $"{Texts.T(tweak.Name)} ({Texts.T(tweak.Enabled.Value ? "on" : "off")}): {Texts.T(tweak.Description)}";
        if (tweak.Blocked() is { } reason) text += $"\n{Texts.T(reason)}";
        if (tweak.Failed) text += $"\n{Texts.T("Stopped after an error until the game restarts.")}";
        return text;
    }

    private static void Build(VisualElement root)
    {
        button?.RemoveFromHierarchy();
        button = new VisualElement { name = ButtonName };
        button.style.position = Position.Absolute;
        button.style.top = 8;
        button.style.right = 8;
        button.style.width = Size;
        button.style.height = Size;
        button.generateVisualContent = new Action<MeshGenerationContext>(Draw);
        panel = new VisualElement { name = ButtonName + "-panel" };
        panel.style.position = Position.Absolute;
        panel.style.top = Size + 4;
        panel.style.right = 0;
        panel.style.width = LineWidth;
        panel.style.backgroundColor = new Color(0.1f, 0.1f, 0.12f, 0.95f);
        panel.style.display = DisplayStyle.None;
        lines.Clear();
        foreach (var tweak in Tweaks.All)
        {
            var line = new SIText { name = ButtonName + "-line" };
            line.style.width = LineWidth;
            line.style.height = LineHeight;
            line.style.paddingLeft = 8;
            lines.Add((tweak, line));
            panel.Add(line);
        }

        button.Add(panel);
        root.Add(button);
    }

    // Three bars on a 24-unit grid, the menu sign.
    private static void Draw(MeshGenerationContext context)
    {
        var painter = context.painter2D;
        painter.strokeColor = Color.white;
        painter.lineWidth = 2f;
        foreach (var y in new[] { 7f, 12f, 17f }) CopyId.Line(painter, new(5f, y), new(19f, y));
    }
}

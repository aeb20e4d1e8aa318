/*
 * Keeps the post-match highlight in step with the mouse. Each Tick reads the pointer and picks the
 * UI element under it; when that element changes, Resolve chooses the match block and the table
 * rows to anchor to. While an anchor is set, Refresh recomputes the row rectangles and position
 * chips on every tick and passes them to the overlay only when they differ from what is shown. All
 * state is static and shared between ticks, and scans of roots, rows and texts are cached and
 * repeated on timers or when cached elements leave their panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Core.Logging.Interpolation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace FMTweaks;

/// <summary>
/// Destaca, no ecr&#227; p&#243;s-jogo, as linhas da tabela das equipas do jogo sob o rato.
///
/// O destaque vive fora da &#225;rvore do jogo, numa camada pr&#243;pria.
/// </summary>
internal static class MatchTableHighlight
{
    private const float RescanSeconds = 1f;

    /// <summary>
    /// Row names are re-read at most every quarter second.
    /// </summary>
    private const float RenameSeconds = 0.25f;

    private const float RootsSeconds = 1f;

    /// <summary>
    /// Upper bound on levels climbed, both when collecting match candidates and when looking for a
    /// containing row.
    /// </summary>
    private const int MaxClimb = 20;

    /// <summary>Painel de onde subimos.</summary>
    private const string ScreenName = "PostMatchNewsPanel";

    private static HighlightOverlay overlay = new();

    private static List<TableRow> rows = new();
    private static List<VisualElement> roots = new();
    private static VisualElement rowsScreen;
    /// <summary>
    /// Timestamps start at float.MinValue so the first elapsed-time check always passes.
    /// </summary>
    private static float lastScan = float.MinValue;
    private static float lastRename;
    private static float lastRoots = float.MinValue;
    /// <summary>
    /// NaN makes the first mouse reading compare unequal, so it counts as a move.
    /// </summary>
    private static Vector2 lastMouse = new(float.NaN, float.NaN);
    private static VisualElement lastHovered;

    /// <summary>
    /// Non-null while a highlight is active, and then Step keeps refreshing even with the mouse
    /// still.
    /// </summary>
    private static VisualElement anchor;
    private static VisualElement block;
    private static Rect anchorBounds;
    private static Dictionary<string, List<TextElement>> textsByName;
    private static VisualElement textsScreen;
    private static float lastTextsScan = float.MinValue;
    private static ISet<string> teams;
    /// <summary>
    /// Root where Step last threw. Resolving stays paused while the pointer is over it.
    /// </summary>
    private static VisualElement failedRoot;
    private static List<(TextElement Element, string Name)> blockNames = new();
    private static List<Rect> shownRows = new();
    private static List<PositionChip> shownChips = new();

    /// <summary>
    /// Exceptions from Step are caught here rather than passed to the caller.
    /// </summary>
    public static void Tick()
    {
        try
        {
            Step();
        }
        catch (Exception ex)
        {
            // Regista-se cada tipo no m&#225;ximo uma vez.
            if (loggedErrors.Add(ex.GetType().FullName))
                FMTweaksPlugin.Logger.LogError(
                    $"[FMTweaks] destaque do jogo na tabela: {ex}"
                );

            // Clear drops any half-set highlight state, so the next tick starts idle.
            Clear();

            // A raiz que falhou fica em pausa at&#233; o rato sair dela.
            failedRoot = RootOf(lastHovered) ?? roots.FirstOrDefault();
        }
    }

    /// <summary>No in&#237;cio de uma sess&#227;o, para n&#227;o herdar o estado da anterior.</summary>
    public static void Reset()
    {
        overlay.Dispose();
        overlay = new();
        rows = new();
        roots = new();
        lastScan = lastRoots = float.MinValue;
        textsScreen = null;
        rowsScreen = null;
        failedRoot = null;
        block = null;
        anchor = null;
        lastHovered = null;
        textsByName = null;
        lastTextsScan = float.MinValue;
        teams = null;
        blockNames = new();
        shownRows = null;
    }

    /// <summary>
    /// Acompanha o rato: resolve de novo o destaque quando o rato ou a tabela se mexem.
    /// </summary>
    private static void Step()
    {
        var mouse = Mouse.current;

        if (mouse == null)
            return;

        var screen = mouse.position.ReadValue();

        // Com o rato parado e nada destacado n&#227;o h&#225; nada a fazer.
        var moved = screen != lastMouse;
        lastMouse = screen;

        if (!moved && anchor == null)
            return;

        // Comparing worldBound with the bounds saved on the last tick detects the anchored element
        // moving or resizing.
        var anchorMoved = anchor != null && anchor.worldBound != anchorBounds;

        // Se a tabela se mexeu, o destaque &#233; resolvido de novo.
        if (anchorMoved)
            lastHovered = null;

        // Picking happens only on a move, and Resolve runs only when the picked element differs.
        // Clearing lastHovered above forces Resolve after an anchor move, even over the same
        // element.
        if (moved || anchorMoved)
        {
            var hovered = PickAt(screen);

            // Enquanto o rato est&#225; na raiz que falhou, nada se resolve.
            if (failedRoot != null && RootOf(hovered) == failedRoot)
                return;

            failedRoot = null;

            if (hovered != lastHovered)
            {
                lastHovered = hovered;

                Resolve(hovered);
            }
        }

        if (anchor != null)
        {
            anchorBounds = anchor.worldBound;

            Refresh();
        }
    }

    /// <summary>
    /// Each cached root is tried in turn, and the first element its panel reports at the pointer is
    /// returned, so earlier roots win where panels overlap. Returns null when none hits.
    /// </summary>
    private static VisualElement PickAt(Vector2 screen)
    {
        // As ra&#237;zes renovam-se a cada segundo, ou logo que alguma saiu do painel.
        if (Time.unscaledTime - lastRoots > RootsSeconds || roots.Any(r => r.panel == null))
        {
            roots = TableScanner.VisibleRoots();
            lastRoots = Time.unscaledTime;
        }

        foreach (var root in roots)
        {
            var panel = root.panel;

            if (panel == null)
                continue;

            // O rato conta o y de baixo para cima; o painel, de cima para baixo.
            var point = RuntimePanelUtils.ScreenToPanel(
                panel,
                new Vector2(screen.x, Screen.height - screen.y)
            );

            var hit = panel.Pick(point);

            if (hit != null)
                return hit;
        }

        return null;
    }

    /// <summary>
    /// Do elemento sob o rato chega ao jogo, ou &#224; linha da tabela, a destacar.
    /// </summary>
    private static void Resolve(VisualElement hovered)
    {
        // Hovering outside the panel named ScreenName ends any highlight.
        var screen = hovered;

        while (screen != null && screen.name != ScreenName)
            screen = screen.hierarchy.parent;

        if (screen == null)
        {
            Clear();
            return;
        }

        // Rows are rescanned whenever the hovered screen changes. On the same screen they are
        // rescanned only when the list is empty or holds detached elements, and then at most once
        // per RescanSeconds.
        if (
            rowsScreen != screen
            || (
                (rows.Count == 0 || rows.Any(r => r.Element.panel == null))
                && Time.unscaledTime - lastScan > RescanSeconds
            )
        )
        {
            rows = TableScanner.FindRows(screen);
            rowsScreen = screen;
            lastScan = lastRename = Time.unscaledTime;
        }

        if (rows.Count == 0)
        {
            Clear();
            return;
        }

        var tableNames = rows.Select(r => r.Name).ToHashSet();

        // Primeiro o jogo sob o rato.
        if (MatchFrom(hovered, tableNames, out var match, out var names))
        {
            Show(match, match, names);
            return;
        }

        // With no match above the pointer, the table row the pointer is in is used instead.
        var row = RowContaining(hovered);

        if (row == null)
        {
            Clear();
            return;
        }

        // Depois um jogo no ecr&#227; em que entre a equipa da linha.
        foreach (var text in ListTexts(screen, tableNames, row.Name))
            if (MatchFrom(text, tableNames, out match, out names) && names.Count == 2)
            {
                // The row stays the anchor, so the highlight follows the table, while the match
                // found elsewhere on screen supplies the chips.
                Show(row.Element, match, names);
                return;
            }

        // Sem jogo: s&#243; a linha.
        Show(row.Element, null, new[] { row.Name });
    }

    /// <summary>
    /// Sobe do alvo ao jogo mais pr&#243;ximo, at&#233; <see cref="MaxClimb"/> n&#237;veis.
    /// </summary>
    private static bool MatchFrom(
        VisualElement start,
        ISet<string> tableNames,
        out VisualElement match,
        out IReadOnlyList<string> names
    )
    {
        // The chain starts at start itself, so index 0 means the hovered element is the match and
        // index 2 selects its grandparent.
        var chain = new List<VisualElement>();

        for (var element = start; element != null && chain.Count < MaxClimb; element = element.hierarchy.parent)
            chain.Add(element);

        names = TeamNames.ResolveHoveredMatch(chain.Select(e => TableScanner.TextsUnder(e, 14, 40)), tableNames, out var index);
        match = names.Count > 0 ? chain[index] : null;

        return match != null;
    }

    /// <param name="newAnchor">O que &#233; destacado e acompanha a tabela.</param>
    /// <param name="match">O jogo, ou <c>null</c> se n&#227;o h&#225;.</param>
    private static void Show(VisualElement newAnchor, VisualElement match, IReadOnlyList<string> names)
    {
        anchor = newAnchor;
        anchorBounds = anchor.worldBound;
        block = match;
        teams = names.ToHashSet();

        // Only texts under the block whose normalized text is one of the match's teams receive
        // chips.
        blockNames =
            block == null
                ? new()
                : TableScanner
                    .TextElementsUnder(block, maxDepth: 14, maxCount: 40)
                    .Select(t => (Element: t, Name: TeamNames.Normalize(t.text)))
                    .Where(t => teams.Contains(t.Name))
                    .ToList();

        // Null forces the next Refresh to update the overlay even if the boxes equal the last
        // ones.
        shownRows = null;
    }

    private static TableRow RowContaining(VisualElement element)
    {
        // Each ancestor, up to MaxClimb of them, is checked against every scanned row, so the
        // innermost row element wins.
        for (var i = 0; element != null && i < MaxClimb; element = element.hierarchy.parent, i++)
            foreach (var row in rows)
                if (row.Element == element)
                    return row;

        return null;
    }

    private static List<TextElement> ListTexts(
        VisualElement screen,
        ISet<string> tableNames,
        string name
    )
    {
        // Cached texts are stale when any of them has left its panel or its normalized text no
        // longer equals the name.
        var stale =
            textsScreen == screen
            && textsByName != null
            && textsByName.TryGetValue(name, out var cached)
            && cached.Any(t => t.panel == null || TeamNames.Normalize(t.text) != name);

        // A name missing from the cache triggers a rescan at most once a second, so hovering a row
        // with no matching texts does not rescan on every resolve.
        var neverSeen =
            textsScreen == screen
            && textsByName != null
            && !textsByName.ContainsKey(name)
            && Time.unscaledTime - lastTextsScan > RescanSeconds;

        if (textsScreen != screen || textsByName == null || stale || neverSeen)
        {
            textsByName = TableScanner.FindTextsByName(screen, tableNames);
            textsScreen = screen;
            lastTextsScan = Time.unscaledTime;
        }

        return textsByName.TryGetValue(name, out var list) ? list : new();
    }

    private static void Refresh()
    {
        // &#194;ncora invis&#237;vel: esconde o destaque.
        if (!TableScanner.IsVisible(anchor))
        {
            Clear();

            return;
        }

        // Rel&#234; os nomes das linhas no m&#225;ximo a cada RenameSeconds.
        if (Time.unscaledTime - lastRename > RenameSeconds)
        {
            foreach (var row in rows)
                row.Read();

            lastRename = Time.unscaledTime;
        }

        // Only visible rows of the highlighted teams get boxes, which also limits chips to teams
        // whose row can be seen.
        var visible = rows.Where(r => teams.Contains(r.Name) && TableScanner.IsVisible(r.Element)).ToList();

        var boxes = visible.Select(r => r.Element.worldBound).ToList();

        // Chips need a visible match block, so a row-only highlight shows boxes alone.
        var chips =
            block == null || !TableScanner.IsVisible(block) ? new() : Chips(visible);

        // Rect and the record struct compare by value, so an unchanged layout skips the overlay
        // update.
        if (shownRows != null && boxes.SequenceEqual(shownRows) && chips.SequenceEqual(shownChips))
            return;

        overlay.Show(anchor, boxes, chips);

        shownRows = boxes;
        shownChips = chips;
    }

    /// <summary>
    /// Uma etiqueta com a posi&#231;&#227;o na tabela ao lado de cada nome de equipa no jogo, do lado
    /// de fora em rela&#231;&#227;o ao centro do jogo.
    /// </summary>
    private static List<PositionChip> Chips(List<TableRow> visible)
    {
        // Before is true for names left of the block's centre. With a centre at x 500, a name
        // centred at 420 gets its chip on the left and one at 580 on the right.
        float blockCenter = block.worldBound.center.x;

        // Each name takes the first visible row with the same name. Names without such a row, or
        // whose row has no Position, are dropped.
        return blockNames
            .Select(n => (
                Name: n.Element.worldBound,
                Row: visible.FirstOrDefault(r => r.Name == n.Name)))
            .Where(n => n.Row?.Position != null)
            .Select(n => new PositionChip(n.Name, n.Row.Position, n.Name.center.x < blockCenter))
            .ToList();
    }

    private static void Clear()
    {
        // Hide keeps the pooled elements for reuse, and nulling anchor lets Step go idle while the
        // mouse is still.
        overlay.Hide();

        block = null;
        anchor = null;
        teams = null;
        blockNames = new();
        shownRows = null;
    }

    private static VisualElement RootOf(VisualElement element)
    {
        var root = element;

        // Walks to the topmost ancestor; a null element gives null.
        while (root?.hierarchy.parent != null)
            root = root.hierarchy.parent;

        return root;
    }

    /// <summary>
    /// Reset does not clear this set, so an exception type that has been logged once stays silent
    /// afterwards.
    /// </summary>
    private static readonly HashSet<string> loggedErrors = new();
}

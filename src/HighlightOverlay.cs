/*
 * Draws the highlight as its own UI Toolkit elements on a layer attached to the document-root
 * element above the given anchor. Show takes rectangles in world coordinates, converts each into
 * the layer's local space and positions pooled absolute boxes over rows and pooled labels beside
 * names. The pools only grow: entries beyond the current count are hidden, not removed, so
 * repeated Show calls reuse the same elements. Hide keeps everything for the next Show, while
 * Dispose detaches the layer and empties both pools.
 */
using System;
using System.Collections.Generic;
using SI.Bindable;
using UnityEngine;
using UnityEngine.UIElements;

namespace FMTweaks;

/// <summary>
/// Uma camada absoluta por cima do ecr&#227;: uma caixa por linha do destaque e uma etiqueta
/// ao lado de cada nome.
/// </summary>
internal sealed class HighlightOverlay : IDisposable
{
    private static readonly Color Accent = new Color32(229, 15, 81, 255);
    /// <summary>
    /// Same hue as Accent at 20% opacity, so the row's content shows through its box.
    /// </summary>
    private static readonly Color Tint = new Color(Accent.r, Accent.g, Accent.b, 0.2f);

    private const float ChipGap = 6f;

    /// <summary>Largura fixa, independente da palavra.</summary>
    private const float ChipSlot = 40f;

    /// <summary>A mesma altura em todas as etiquetas.</summary>
    private const float ChipHeight = 16f;

    /// <summary>Classe do elemento que cobre o documento UI todo, no topo da &#225;rvore.</summary>
    private const string DocumentRootClass = "unity-ui-document__root";

    /// <summary>
    /// Null before the first successful Show and after Dispose, until EnsureLayer builds it again.
    /// </summary>
    private VisualElement layer;
    private readonly List<VisualElement> rowBoxes = new();
    private readonly List<(VisualElement Root, TextElement Text)> chips = new();

    public void Show(
        VisualElement anchor,
        IReadOnlyList<Rect> rows,
        IReadOnlyList<PositionChip> positionChips
    )
    {
        // Without a document root above the anchor, nothing is drawn and the pools are left as
        // they are.
        if (!this.EnsureLayer(anchor))
            return;

        this.layer.style.display = DisplayStyle.Flex;

        // For example, three rows after a call with one row adds two boxes.
        while (this.rowBoxes.Count < rows.Count)
            this.rowBoxes.Add(this.Add(Box(Tint)));

        for (var i = 0; i < this.rowBoxes.Count; i++)
            if (i < rows.Count)
                Place(this.rowBoxes[i], rows[i]);
            else
                this.rowBoxes[i].style.display = DisplayStyle.None;

        while (this.chips.Count < positionChips.Count)
            this.chips.Add(this.NewChip());

        for (var i = 0; i < this.chips.Count; i++)
        {
            var (root, text) = this.chips[i];

            if (i >= positionChips.Count)
            {
                root.style.display = DisplayStyle.None;
                continue;
            }

            var chip = positionChips[i];

            // Fica fora da palavra, do lado indicado.
            var x = chip.Before ? chip.Name.xMin - ChipGap - ChipSlot : chip.Name.xMax + ChipGap;

            // With a name spanning x 200 to 260 and Before set, x is 200 - 6 - 40 = 154, so the
            // 40-wide slot ends 6 short of the name. The y offset of 8 is half of ChipHeight,
            // which centres the chip on the name's middle.
            Place(root, new Rect(x, chip.Name.center.y - 8f, ChipSlot, ChipHeight));

            // Encosta a etiqueta ao lado da palavra.
            root.style.justifyContent = chip.Before ? Justify.FlexEnd : Justify.FlexStart;

            text.text = chip.Position;
        }
    }

    public void Hide()
    {
        if (this.layer != null)
            this.layer.style.display = DisplayStyle.None;
    }

    public void Dispose()
    {
        // Removing the layer takes every pooled element with it, which is why both pools are
        // emptied as well.
        this.layer?.RemoveFromHierarchy();
        this.layer = null;
        this.rowBoxes.Clear();
        this.chips.Clear();
    }

    /// <summary>
    /// Anexa ao elemento que cobre o documento UI todo: as dimens&#245;es da janela s&#227;o de l&#225;.
    /// </summary>
    private bool EnsureLayer(VisualElement anchor)
    {
        VisualElement root = anchor;

        while (root != null && !root.ClassListContains(DocumentRootClass))
            root = root.hierarchy.parent;

        if (root == null)
            return false;

        // The layer is reused only while it is still in a panel and sits directly under this same
        // root. Otherwise Dispose drops it and its pooled children before a new one is built.
        if (this.layer != null && this.layer.panel != null && this.layer.hierarchy.parent == root)
            return true;

        this.Dispose();

        this.layer = Box(Color.clear);
        this.layer.name = "fmtweaks-highlight-layer";
        // Together with the absolute position from Box, zero insets stretch the layer over the
        // whole root.
        this.layer.style.top = 0;
        this.layer.style.bottom = 0;
        this.layer.style.left = 0;
        this.layer.style.right = 0;
        root.Add(this.layer);

        return true;
    }

    private VisualElement Add(VisualElement element)
    {
        this.layer.Add(element);
        return element;
    }

    private (VisualElement Root, TextElement Text) NewChip()
    {
        var root = this.Add(Box(Color.clear));
        root.style.flexDirection = FlexDirection.Row;
        root.style.alignItems = Align.Center;

        // The chip root is a fixed 40-wide slot, while the text shrinks to its content, never
        // narrower than ChipHeight. The root's justifyContent decides which edge the text hugs.
        var text = new SIText { pickingMode = PickingMode.Ignore };
        text.AddToClassList("sitext");
        text.AddToClassList("body-sm-strong");
        text.style.color = Color.white;
        text.style.backgroundColor = Accent;
        text.style.height = ChipHeight;
        text.style.minWidth = ChipHeight;
        text.style.paddingLeft = 4f;
        text.style.paddingRight = 4f;
        text.style.borderTopLeftRadius = 3f;
        text.style.borderTopRightRadius = 3f;
        text.style.borderBottomLeftRadius = 3f;
        text.style.borderBottomRightRadius = 3f;
        text.style.unityTextAlign = TextAnchor.MiddleCenter;

        // Numa s&#243; linha.
        text.style.whiteSpace = WhiteSpace.NoWrap;

        root.Add(text);

        return (root, text);
    }

    /// <summary>
    /// Needs the layer that EnsureLayer sets. Setting display back to Flex also re-shows a box that
    /// an earlier Show hid.
    /// </summary>
    private void Place(VisualElement box, Rect world)
    {
        // Coordenadas do mundo para as da camada.
        var local = this.layer.WorldToLocal(world);

        box.style.left = local.x;
        box.style.top = local.y;
        box.style.width = local.width;
        box.style.height = local.height;
        box.style.display = DisplayStyle.Flex;
    }

    /// <summary>
    /// PickingMode.Ignore keeps every overlay element out of panel picking, so hovering over the
    /// highlight still reaches the game's own elements beneath it.
    /// </summary>
    private static VisualElement Box(Color color) =>
        new()
        {
            pickingMode = PickingMode.Ignore,
            style = { position = Position.Absolute, backgroundColor = color },
        };
}

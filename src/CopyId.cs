/*
 * Each tick runs about a millisecond of depth-first search over the visible UI trees, resuming
 * where it stopped, until it finds a visible text element that IdText.Number reads as an ID. Place
 * then inserts a drawn copy icon and a hidden notice right after that text. While the icon is on a
 * panel, the mouse is hit-tested against it each frame: a left click copies the number and shows a
 * check mark and the notice for 1.5 seconds. A once-a-second check removes everything through
 * TurnOff when the ID disappears or stops reading as one, after which the search starts again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using FMActionLink.Cadeado;
using SI.Bindable;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace FMTweaks;

// A copy control beside a visible ID: clicking it puts the ID's number on the clipboard.
internal static class CopyId
{
	private const string IconName = "fmtweaks-copy-id";
	private const float CheckSeconds = 1f;
	private const float CopiedSeconds = 1.5f;
	private const double SearchMsPerFrame = 1;
	private static readonly Color CheckColour = new Color32(0x4e, 0xeb, 0x3d, 0xff);
	private static readonly Color HoverBackground = new(1f, 1f, 1f, 0.13f); // white at 13%

	private static TextElement idText;
	private static VisualElement icon;
	private static TextElement copied;
	/// <summary>
	/// Holds the delegate given to icon.generateVisualContent; TurnOff clears both.
	/// </summary>
	private static Il2CppSystem.Action<MeshGenerationContext> draw;
	private static float nextCheck;
	private static float copiedUntil;
	/// <summary>
	/// hover and showingCopied record what was last drawn; Tick compares against them to skip
	/// needless repaints.
	/// </summary>
	private static bool hover;
	private static bool showingCopied;

	internal static readonly CadeadoDosBotoes Padlock = FMTweaksPlugin.NewPadlock();

	public static void Tick()
	{
		// One check a second: the control goes when its ID is no longer visible or no longer an ID.
		if (icon != null && Time.unscaledTime >= nextCheck)
		{
			nextCheck = Time.unscaledTime + CheckSeconds;
			if (!TableScanner.IsVisible(idText) || IdText.Number(idText.text) == null)
			{
				TurnOff();
			}
		}

		if (icon == null)
		{
			var found = Search(SearchMsPerFrame);
			if (found != null)
			{
				Place(found);
			}
		}

		// Also true when the icon exists but its container has left the panel; the padlock is
		// hidden then.
		if (icon?.panel == null)
		{
			Padlock.Esconder();
			return;
		}

		Padlock.Dica = Texts.PadlockTexts;
		Padlock.Passo("copiar-id", CadeadoDosBotoes.SkinCarregada, new List<(string papel, VisualElement veiculo)> { ("icone", icon) }, idText);
		var mouse = Mouse.current;
		var over = false;
		if (mouse != null)
		{
			var pointer = mouse.position.ReadValue();
			// The Input System counts y from the bottom of the screen and panels count from the
			// top, hence the flip before converting.
			var pointerOnPanel = RuntimePanelUtils.ScreenToPanel(icon.panel, new Vector2(pointer.x, Screen.height - pointer.y));
			// Pick gives the topmost element at that point; comparing Pointer values, the native
			// objects behind the wrappers, makes a click count only when nothing covers the icon.
			over = icon.worldBound.Contains(pointerOnPanel) && icon.panel.Pick(pointerOnPanel)?.Pointer == icon.Pointer;
			// wasPressedThisFrame makes one press copy once, not on every frame the button is
			// held.
			if (over && mouse.leftButton.wasPressedThisFrame && !Padlock.Destrancado)
			{
				Copy();
			}
		}

		// Only written when the painter would draw it differently.
		var copiedNow = Time.unscaledTime < copiedUntil;
		if (over == hover && copiedNow == showingCopied)
		{
			return;
		}

		hover = over;
		showingCopied = copiedNow;
		icon.style.backgroundColor = hover ? HoverBackground : Color.clear;
		copied.style.display = showingCopied ? DisplayStyle.Flex : DisplayStyle.None;
		// Makes Draw run again with the new hover and copied state.
		icon.MarkDirtyRepaint();
	}

	// The painter is switched off first, so that a dangling one cannot draw.
	public static void TurnOff()
	{
		Padlock.Esconder();
		if (icon != null)
		{
			icon.generateVisualContent = null;
		}

		icon?.RemoveFromHierarchy();
		copied?.RemoveFromHierarchy();
		copied = null;
		icon = null;
		idText = null;
		draw = null;
		hover = showingCopied = false;
		copiedUntil = 0f;
		// A half-finished search would hold elements from the old screen; clearing it makes the
		// next one start from fresh roots.
		pending.Clear();
	}

	private static void Copy()
	{
		// Read again at click time, so the text as it stands now is copied.
		var number = IdText.Number(idText.text);
		if (number == null)
		{
			return;
		}

		GUIUtility.systemCopyBuffer = number;
		copiedUntil = Time.unscaledTime + CopiedSeconds;
	}

	// Right after the ID text, sized at 1.4 times its font, with a notice that wears the ID text's classes.
	private static void Place(TextElement found)
	{
		var container = found.hierarchy.parent;
		if (container == null)
		{
			return;
		}

		idText = found;
		// Example: a 14-point font gives 19.6, rounded to a 20-unit square.
		var size = Mathf.Round(idText.resolvedStyle.fontSize * 1.4f);
		icon = new VisualElement
		{
			name = IconName,
		};
		icon.style.width = size;
		icon.style.height = size;
		icon.style.flexShrink = 0;
		icon.style.alignSelf = Align.Center;
		icon.style.borderTopLeftRadius = 3;
		icon.style.borderTopRightRadius = 3;
		icon.style.borderBottomLeftRadius = 3;
		icon.style.borderBottomRightRadius = 3;
		draw = new Action<MeshGenerationContext>(Draw);
		icon.generateVisualContent = draw;
		copied = new SIText { pickingMode = PickingMode.Ignore };
		copied.text = Texts.T("Copied");
		// Copying the classes lets the same stylesheet rules that style the ID text style the
		// notice.
		var classList = idText.GetClasses().TryCast<Il2CppSystem.Collections.Generic.List<string>>();
		if (classList != null)
		{
			for (var i = 0; i < classList.Count; i++)
			{
				copied.AddToClassList(classList[i]);
			}
		}

		copied.style.alignSelf = Align.Center;
		copied.style.marginLeft = 4;
		copied.style.whiteSpace = WhiteSpace.NoWrap;
		copied.style.display = DisplayStyle.None;

		// Inserted through hierarchy next to the ID text, giving the order text, icon, notice.
		var at = container.hierarchy.IndexOf(idText);
		container.hierarchy.Insert(at + 1, icon);
		container.hierarchy.Insert(at + 2, copied);
	}

	// A depth-first search within a time budget, carried across frames.
	private static TextElement Search(double budgetMs)
	{
		if (pending.Count == 0)
		{
			// A new search starts only when searchGate allows it, given the time and
			// ScreenWatch.Changes.
			if (!searchGate.Open(Time.unscaledTime, ScreenWatch.Changes))
			{
				return null;
			}

			foreach (var root in TableScanner.VisibleRoots())
			{
				pending.Push(root);
			}
		}

		var timer = Stopwatch.StartNew();
		// The budget is checked before each element, so a frame can overrun it by one element's
		// work.
		while (pending.Count > 0 && timer.Elapsed.TotalMilliseconds < budgetMs)
		{
			var element = pending.Pop();
			// A hidden element is skipped together with its whole subtree.
			if (element.resolvedStyle.display == DisplayStyle.None)
			{
				continue;
			}

			var text = element.TryCast<TextElement>();
			if (text != null && IdText.Number(text.text) != null && TableScanner.IsVisible(text))
			{
				// What is left of the search is stale by now.
				pending.Clear();
				return text;
			}

			var hierarchy = element.hierarchy;
			// Children are pushed last to first, so the first child is popped next and document
			// order is kept.
			for (var i = hierarchy.childCount - 1; i >= 0; i--)
			{
				pending.Push(hierarchy.ElementAt(i));
			}
		}

		return null;
	}

	private static void Draw(MeshGenerationContext context)
	{
		if (icon == null || idText == null)
		{
			return;
		}

		// Drawn on a 24-unit grid scaled to the element.
		var box = icon.contentRect;
		// Example: a 20-unit box gives a scale of 0.83, so grid point (12, 12) lands at its
		// centre.
		var scale = Mathf.Min(box.width, box.height) / 24f;
		Vector2 At(float x, float y) => new(box.x + (x * scale), box.y + (y * scale));
		var painter = context.painter2D;
		// The ID's own colour, dimmed unless hovered.
		var resting = idText.resolvedStyle.color;
		resting.a *= hover ? 1f : 0.75f;
		painter.strokeColor = showingCopied ? CheckColour : resting;
		painter.lineWidth = (showingCopied ? 2f : 1.5f) * scale;
		painter.lineJoin = LineJoin.Round;
		painter.lineCap = LineCap.Round;
		// A check mark once copied; two overlapping squares otherwise.
		if (showingCopied)
		{
			Line(painter, [At(7, 12.5f), At(10.2f, 15.5f), At(17, 8.5f)]);
			return;
		}

		Line(painter, [At(9.25f, 9.25f), At(17.75f, 9.25f), At(17.75f, 17.75f), At(9.25f, 17.75f), At(9.25f, 9.25f)]);
		Line(painter, [At(14.75f, 9.25f), At(14.75f, 6.25f), At(6.25f, 6.25f), At(6.25f, 14.75f), At(9.25f, 14.75f)]);
	}

	internal static void Line(Painter2D painter, params Vector2[] points)
	{
		painter.BeginPath();
		// Needs at least one point; each later point is joined to the one before.
		painter.MoveTo(points[0]);
		for (var i = 1; i < points.Length; i++)
		{
			painter.LineTo(points[i]);
		}

		painter.Stroke();
	}

	private static SearchGate searchGate = new();
	private static readonly Stack<VisualElement> pending = new();
}

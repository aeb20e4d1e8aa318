/*
 * Stand-in for Unity's UI Toolkit (UnityEngine.UIElements). It keeps the element tree, classes,
 * inline styles and a panel that picks the topmost pickable, displayed element under a point.
 * There is no layout engine and no renderer: the host sets each game element's layoutRect (its
 * place in its parent); an element the plug-in adds takes its place from its inline style alone
 * (absolute at left/top/right/bottom, else after its previous sibling, side by side when the parent
 * is a Row), moved by its translate. generateVisualContent runs when the host dumps the tree.
 */
using System.Runtime.CompilerServices;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }
    public enum Visibility { Visible, Hidden }
    public enum Position { Relative, Absolute }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum WhiteSpace { Normal, NoWrap }
    public enum PickingMode { Position, Ignore }
    public enum LineJoin { Miter, Bevel, Round }
    public enum LineCap { Butt, Round }
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }

    /// <summary>Unity's StyleLength, StyleFloat, StyleColor and StyleEnum in one: a value or a keyword.</summary>
    public readonly record struct StyleValue<T>(T value, StyleKeyword keyword = StyleKeyword.Undefined)
    {
        public static implicit operator StyleValue<T>(T value) => new(value);
        public static implicit operator StyleValue<T>(StyleKeyword keyword) => new(default, keyword);
        public override string ToString() => keyword == StyleKeyword.Undefined ? $"{value}" : $"{keyword}";
    }

    public readonly record struct Translate(float x, float y)
    {
        public override string ToString() => $"({x:0.#}, {y:0.#})";
    }

    /// <summary>The inline style; Set holds what was set, by property name, as the host's dump prints it.</summary>
    public sealed class InlineStyle
    {
        public readonly SortedDictionary<string, object> Set = new();

        /// <summary>The value set under key, unless unset or a keyword; e.g. Value("width", 0f) is 20 after width = 20.</summary>
        internal T Value<T>(string key, T fallback) => Set.TryGetValue(key, out var set) && set is StyleValue<T> { keyword: StyleKeyword.Undefined } style ? style.value : fallback;

        internal float? Length(string key) => Set.ContainsKey(key) ? Value(key, float.NaN) is var length && !float.IsNaN(length) ? length : null : null;

        private StyleValue<T> Get<T>([CallerMemberName] string key = "") => Set.TryGetValue(key, out var set) ? (StyleValue<T>)set : default;

        private void Put<T>(StyleValue<T> value, [CallerMemberName] string key = "")
        {
            // Null clears the inline value, as in Unity.
            if (value.keyword == StyleKeyword.Null) Set.Remove(key);
            else Set[key] = value;
        }

        public StyleValue<float> width { get => Get<float>(); set => Put(value); }
        public StyleValue<float> height { get => Get<float>(); set => Put(value); }
        public StyleValue<float> minWidth { get => Get<float>(); set => Put(value); }
        public StyleValue<float> maxWidth { get => Get<float>(); set => Put(value); }
        public StyleValue<float> left { get => Get<float>(); set => Put(value); }
        public StyleValue<float> top { get => Get<float>(); set => Put(value); }
        public StyleValue<float> right { get => Get<float>(); set => Put(value); }
        public StyleValue<float> bottom { get => Get<float>(); set => Put(value); }
        public StyleValue<float> marginLeft { get => Get<float>(); set => Put(value); }
        public StyleValue<float> paddingLeft { get => Get<float>(); set => Put(value); }
        public StyleValue<float> paddingRight { get => Get<float>(); set => Put(value); }
        public StyleValue<float> borderTopLeftRadius { get => Get<float>(); set => Put(value); }
        public StyleValue<float> borderTopRightRadius { get => Get<float>(); set => Put(value); }
        public StyleValue<float> borderBottomLeftRadius { get => Get<float>(); set => Put(value); }
        public StyleValue<float> borderBottomRightRadius { get => Get<float>(); set => Put(value); }
        public StyleValue<float> flexShrink { get => Get<float>(); set => Put(value); }
        public StyleValue<Align> alignSelf { get => Get<Align>(); set => Put(value); }
        public StyleValue<Align> alignItems { get => Get<Align>(); set => Put(value); }
        public StyleValue<Justify> justifyContent { get => Get<Justify>(); set => Put(value); }
        public StyleValue<FlexDirection> flexDirection { get => Get<FlexDirection>(); set => Put(value); }
        public StyleValue<Position> position { get => Get<Position>(); set => Put(value); }
        public StyleValue<DisplayStyle> display { get => Get<DisplayStyle>(); set => Put(value); }
        public StyleValue<Visibility> visibility { get => Get<Visibility>(); set => Put(value); }
        public StyleValue<WhiteSpace> whiteSpace { get => Get<WhiteSpace>(); set => Put(value); }
        public StyleValue<Color> backgroundColor { get => Get<Color>(); set => Put(value); }
        public StyleValue<Color> color { get => Get<Color>(); set => Put(value); }
        public StyleValue<TextAnchor> unityTextAlign { get => Get<TextAnchor>(); set => Put(value); }
        public StyleValue<Translate> translate { get => Get<Translate>(); set => Put(value); }
    }

    /// <summary>The inline style read back with Unity's defaults (no style sheets here).</summary>
    public sealed class ResolvedStyle
    {
        private readonly InlineStyle style;
        internal ResolvedStyle(InlineStyle style) => this.style = style;
        public DisplayStyle display => style.Value("display", DisplayStyle.Flex);
        /// <summary>
        /// Unity's USS visibility is inherited, so a child of a hidden element resolves as Hidden
        /// there; here only the element's own inline value counts, and a child of a hidden parent
        /// reads Visible.
        /// </summary>
        public Visibility visibility => style.Value("visibility", Visibility.Visible);
        public float marginLeft => style.Value("marginLeft", 0f);
        /// <summary>
        /// InlineStyle sets neither marginRight nor fontSize, so these two always give their
        /// fallbacks (0 and 14) in this stub, while Unity resolves them from style sheets,
        /// inheritance and the font.
        /// </summary>
        public float marginRight => style.Value("marginRight", 0f);
        public float fontSize => style.Value("fontSize", 14f);
        public Color color => style.Value("color", Color.white);
    }

    public interface IPanel
    {
        VisualElement Pick(Vector2 point);
    }

    public class VisualElement : Il2CppSystem.Object
    {
        private readonly List<VisualElement> children = new();
        private readonly Il2CppSystem.Collections.Generic.List<string> classes = new();
        internal IPanel ownPanel;

        public VisualElement() => resolvedStyle = new ResolvedStyle(style);

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public Hierarchy hierarchy => new(this);
        public InlineStyle style { get; } = new();
        public ResolvedStyle resolvedStyle { get; }
        public PickingMode pickingMode { get; set; }
        public Il2CppSystem.Action<MeshGenerationContext> generateVisualContent { get; set; }
        public IPanel panel => ownPanel ?? parent?.panel;

        /// <summary>Set by the host: where the game lays this element out in its parent.</summary>
        public Rect? layoutRect { get; set; }

        public Rect layout
        {
            get
            {
                if (layoutRect is Rect set) return set;
                var outer = parent?.layout ?? default;
                float? left = style.Length("left"), top = style.Length("top"), right = style.Length("right"), bottom = style.Length("bottom");
                var width = style.Length("width") ?? (left + right is float across ? outer.width - across : 0f);
                var height = style.Length("height") ?? (top + bottom is float down ? outer.height - down : 0f);
                if (style.Value("position", Position.Relative) == Position.Absolute)
                    return new Rect(left ?? outer.width - right - width ?? 0f, top ?? outer.height - bottom - height ?? 0f, width, height);
                // Example: an icon after a text at [100, 0, 80x20] in a Row goes to x 180 + its margin.
                var before = parent == null ? -1 : parent.children.IndexOf(this) - 1;
                var previous = before >= 0 ? parent.children[before].layout : default;
                var row = parent?.style.Value("flexDirection", FlexDirection.Column) == FlexDirection.Row;
                return new Rect((row ? previous.xMax : 0f) + resolvedStyle.marginLeft + (left ?? 0f), (row ? previous.y : previous.yMax) + (top ?? 0f), width, height);
            }
        }

        public Rect worldBound
        {
            get
            {
                var origin = parent?.worldBound.position ?? Vector2.zero;
                var moved = style.Value("translate", default(Translate));
                var place = layout;
                return new Rect(origin.x + place.x + moved.x, origin.y + place.y + moved.y, place.width, place.height);
            }
        }

        /// <summary>
        /// This stub gives the full layout size from 0,0; Unity's contentRect leaves out padding
        /// and border.
        /// </summary>
        public Rect contentRect => new(0f, 0f, layout.width, layout.height);

        public Rect WorldToLocal(Rect world) => new(world.x - worldBound.x, world.y - worldBound.y, world.width, world.height);

        public void Add(VisualElement child) => hierarchy.Insert(children.Count, child);

        public void RemoveFromHierarchy()
        {
            parent?.children.Remove(this);
            parent = null;
        }

        public VisualElement Q(string name)
        {
            foreach (var child in children)
                if ((child.name == name ? child : child.Q(name)) is { } found)
                    return found;
            return null;
        }

        public void AddToClassList(string className)
        {
            if (!ClassListContains(className)) classes.Items.Add(className);
        }

        public bool ClassListContains(string className) => classes.Items.Contains(className);

        public Il2CppSystem.Object GetClasses() => classes;

        /// <summary>No renderer here: the host runs generateVisualContent when it dumps.</summary>
        public void MarkDirtyRepaint()
        {
        }

        public readonly struct Hierarchy
        {
            private readonly VisualElement owner;
            internal Hierarchy(VisualElement owner) => this.owner = owner;
            public VisualElement parent => owner.parent;
            public int childCount => owner.children.Count;
            public VisualElement ElementAt(int index) => owner.children[index];
            public int IndexOf(VisualElement child) => owner.children.IndexOf(child);

            public void Insert(int index, VisualElement child)
            {
                child.RemoveFromHierarchy();
                owner.children.Insert(index, child);
                child.parent = owner;
            }
        }
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    /// <summary>The panel of one UI document: Pick walks it top-down, later siblings drawn on top.</summary>
    public class Panel : IPanel
    {
        private readonly VisualElement visualTree;
        public Panel(VisualElement visualTree) => this.visualTree = visualTree;
        public VisualElement Pick(Vector2 point) => Pick(visualTree, point);

        private static VisualElement Pick(VisualElement element, Vector2 point)
        {
            if (element.resolvedStyle.display == DisplayStyle.None) return null;
            for (var i = element.hierarchy.childCount - 1; i >= 0; i--)
                if (Pick(element.hierarchy.ElementAt(i), point) is { } hit)
                    return hit;
            // A child of a hidden parent can still be hit here, since visibility is not inherited
            // in this stub (see resolvedStyle.visibility).
            return element.pickingMode == PickingMode.Position && element.resolvedStyle.visibility == Visibility.Visible && element.worldBound.Contains(point) ? element : null;
        }
    }

    public static class RuntimePanelUtils
    {
        /// <summary>The stand-in's panels are at scale 1 from the screen's top-left.</summary>
        public static Vector2 ScreenToPanel(IPanel panel, Vector2 screenPosition) => screenPosition;
    }

    public class ThemeStyleSheet : Object
    {
    }

    public class PanelSettings : Object
    {
        public ThemeStyleSheet themeStyleSheet { get; set; }
    }

    public class UIDocument : MonoBehaviour
    {
        public UIDocument()
        {
            rootVisualElement.AddToClassList("unity-ui-document__root");
            rootVisualElement.ownPanel = new Panel(rootVisualElement);
        }

        public VisualElement rootVisualElement { get; } = new() { name = "root" };
        public PanelSettings panelSettings { get; set; }

        /// <summary>A destroyed document takes its tree off the panel.</summary>
        private protected override void OnDestroy() => rootVisualElement.ownPanel = null;
    }

    public class MeshGenerationContext
    {
        public Painter2D painter2D { get; } = new();
    }

    /// <summary>Records each stroked path (colour, width, points) instead of drawing it.</summary>
    public class Painter2D
    {
        private List<Vector2> path = new();
        public readonly List<(Color Color, float Width, List<Vector2> Points)> Strokes = new();
        public Color strokeColor { get; set; }
        public float lineWidth { get; set; }
        public LineJoin lineJoin { get; set; }
        public LineCap lineCap { get; set; }
        public void BeginPath() => path = new();
        public void MoveTo(Vector2 point) => path.Add(point);
        public void LineTo(Vector2 point) => path.Add(point);
        public void Stroke() => Strokes.Add((strokeColor, lineWidth, path));
    }
}

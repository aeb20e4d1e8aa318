/*
 * Stand-in for UnityEngine's core: the objects the host makes and the game finds, MonoBehaviour
 * (the host calls each one's Update every frame, as Unity's player loop does), the clock, the
 * screen, the clipboard and the value types the plug-in uses.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Object : Il2CppSystem.Object
    {
        private static readonly List<Object> live = new();

        public Object() => live.Add(this);

        public string name { get; set; }

        public static Il2CppReferenceArray<Object> FindObjectsByType(Type type, FindObjectsSortMode sortMode) =>
            new(live.Where(type.IsInstanceOfType).ToArray());

        public static void Destroy(Object obj)
        {
            live.Remove(obj);
            obj.OnDestroy();
        }

        private protected virtual void OnDestroy()
        {
        }
    }

    public static class Resources
    {
        /// <summary>The stand-in has no inactive objects, so this finds what FindObjectsByType finds.</summary>
        public static Il2CppReferenceArray<Object> FindObjectsOfTypeAll(Type type) => Object.FindObjectsByType(type, FindObjectsSortMode.None);
    }

    public class MonoBehaviour : Object
    {
        public MonoBehaviour()
        {
        }

        /// <summary>How Il2CppInterop builds an injected component.</summary>
        public MonoBehaviour(IntPtr pointer)
        {
        }
    }

    /// <summary>Moved on by the host, a frame at a time.</summary>
    public static class Time
    {
        public static float unscaledTime { get; set; }
    }

    public static class Screen
    {
        public static int height { get; set; } = 1080;
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard; the host's dump prints it.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Mathf
    {
        public static float Round(float f) => MathF.Round(f);
        public static float Min(float a, float b) => MathF.Min(a, b);
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => default;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public override string ToString() => $"({x:0.#}, {y:0.#})";
    }

    public record struct Rect(float x, float y, float width, float height)
    {
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 position => new(x, y);
        public Vector2 center => new(x + (width / 2), y + (height / 2));
        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;
        public override string ToString() => $"[{x:0.#}, {y:0.#}, {width:0.#}x{height:0.#}]";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color clear => new(0f, 0f, 0f, 0f);
        public static Color white => new(1f, 1f, 1f);

        public override string ToString() => $"#{(int)MathF.Round(r * 255):x2}{(int)MathF.Round(g * 255):x2}{(int)MathF.Round(b * 255):x2}{(int)MathF.Round(a * 255):x2}";
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    /// <summary>The pointer, as the host sets it each frame: position in screen pixels, y up.</summary>
    public class Mouse
    {
        public static Mouse current { get; set; }
        public Vector2Control position { get; } = new();
        public ButtonControl leftButton { get; } = new();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }

    public class ButtonControl
    {
        public bool isPressed, wasPressedThisFrame;
    }
}

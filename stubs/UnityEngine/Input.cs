// Stand-in for the Unity engine: input fed by the host each frame, IMGUI, UI and the plain components.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine;

public enum KeyCode { None, A, D, S, T, W, Space, Return, Escape, LeftShift, F11, Mouse0 }

public static class Input
{
    static readonly HashSet<KeyCode> held = new(), before = new();
    static float mouseX, mouseY;

    public static string inputString { get; private set; } = "";

    /// <summary>Host side: the state of a key or mouse button from this frame on.</summary>
    public static void SetKey(KeyCode key, bool down)
    {
        if (down)
            held.Add(key);
        else
            held.Remove(key);
    }

    /// <summary>Host side: mouse movement and typed characters for this frame only.</summary>
    public static void Feed(float x, float y, string typed)
    {
        mouseX = x;
        mouseY = y;
        inputString = typed;
    }

    internal static void EndFrame()
    {
        before.Clear();
        before.UnionWith(held);
        Feed(0, 0, "");
    }

    internal static KeyCode Pressed => held.Except(before).FirstOrDefault();

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
    public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && before.Contains(key);
    public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
    public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

    public static float GetAxisRaw(string axisName) => axisName switch
    {
        "Horizontal" => (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0),
        "Vertical" => (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0),
        "Mouse X" => mouseX,
        "Mouse Y" => mouseY,
        _ => 0f,
    };
}

public enum EventType { KeyDown, Repaint }

public class Event
{
    public EventType type;
    public KeyCode keyCode;

    public static Event current { get; internal set; } = new Event();
}

public enum TextAnchor { MiddleLeft }

public class GUIStyle
{
    public int fontSize;
    public TextAnchor alignment;
}

public class GUISkin
{
    readonly GUIStyle style = new();
    public GUIStyle GetStyle(string styleName) => style;
}

public static class GUI
{
    static string nextName, focused;
    static readonly List<string> drawn = new();

    public static GUISkin skin { get; } = new GUISkin();
    /// <summary>What OnGUI drew last frame, for the host's screen.</summary>
    public static IReadOnlyList<string> Drawn => drawn;

    internal static void BeginFrame()
    {
        drawn.Clear();
        var key = Input.Pressed;
        Event.current = new Event { type = key == KeyCode.None ? EventType.Repaint : EventType.KeyDown, keyCode = key };
    }

    public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(text);

    public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
    {
        if (nextName != null && nextName == focused)
            text = (text + Input.inputString).Substring(0, Math.Min(maxLength, text.Length + Input.inputString.Length));
        nextName = null;
        drawn.Add("[" + text + "]");
        return text;
    }

    public static void SetNextControlName(string name) => nextName = name;
    public static void FocusControl(string name) => focused = name;
}

public class Animator : Component
{
    public void SetTrigger(string name) { }
}

public class ParticleSystem : Component
{
    public float duration = 1f;
    public Color color = Color.white;
    float age;

    public MainModule main => new MainModule { system = this };

    void Update()
    {
        age += Time.deltaTime;
        if (age >= duration)
            Destroy(gameObject);
    }

    public struct MainModule
    {
        internal ParticleSystem system;
        public MinMaxGradient startColor { set => system.color = value.color; }
    }

    public struct MinMaxGradient
    {
        public Color color;
        public MinMaxGradient(Color color) => this.color = color;
    }
}

public class TextMesh : Component
{
    public string text = "";
}

public class Camera : Component { }

public class Canvas : Component { }

// Stand-in for the Unity engine: only the members the project calls. It runs the engine's frame
// (RunFrame), and its GUI draws nothing: it records each Repaint's labels and slider tracks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
	internal static readonly List<Object> Loaded = new();
	public string name;

	/// <summary>
	/// Destruction here happens at once and OnDestroy runs during the call, unlike Unity, which
	/// destroys the object at the end of the current frame.
	/// </summary>
	public static void Destroy(Object o)
	{
		if (o is GameObject go)
			go.Components.ForEach(Destroy);
		else if (MonoBehaviour.Live.Remove(o as MonoBehaviour))
			MonoBehaviour.Call(o, "OnDestroy");
	}
}

public class GameObject : Object
{
	internal readonly List<Component> Components = new();
	public GameObject(string name) => this.name = name;
	public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

	public Component AddComponent(Type type)
	{
		var c = (Component)Activator.CreateInstance(type, true);
		c.gameObject = this;
		Components.Add(c);
		if (c is MonoBehaviour b)
			MonoBehaviour.Live.Add(b);
		MonoBehaviour.Call(c, "Awake");
		return c;
	}
}

public class Component : Object
{
	public GameObject gameObject { get; internal set; }
}

public class MonoBehaviour : Component
{
	internal static readonly List<MonoBehaviour> Live = new();

	internal static void Call(object o, string method) =>
		o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(o, null);

	/// <summary> One frame: time, every Update, then OnGUI with the input event and with Repaint. </summary>
	public static void RunFrame(float seconds, Event input = null)
	{
		Time.deltaTime = seconds;
		Time.unscaledTime += seconds;
		foreach (var b in Live.ToArray())
			Call(b, "Update");
		if (input != null)
			Gui(input);
		GUI.Labels.Clear();
		GUI.Sliders.Clear();
		Gui(new Event { type = EventType.Repaint, mousePosition = input?.mousePosition ?? default });
	}

	private static void Gui(Event e)
	{
		Event.current = e;
		foreach (var b in Live.ToArray())
			Call(b, "OnGUI");
	}
}

public static class Time
{
	public static float deltaTime, unscaledTime;
}

public static class Screen
{
	public static int width = 1920, height = 1080;
}

public static class Mathf
{
	public static float Max(float a, float b) => Math.Max(a, b);
	public static float Min(float a, float b) => Math.Min(a, b);
	/// <summary>
	/// This compares against a fixed 1e-6, while Unity scales the tolerance with the larger
	/// magnitude of the two values.
	/// </summary>
	public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f;
	public static float Clamp01(float v) => Math.Clamp(v, 0f, 1f);
	public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
	public static float InverseLerp(float a, float b, float v) => a == b ? 0f : Clamp01((v - a) / (b - a));
	public static int RoundToInt(float v) => (int)Math.Round(v);
}

public struct Vector2
{
	public float x, y;
	public Vector2(float x, float y) => (this.x, this.y) = (x, y);
	public float magnitude => MathF.Sqrt(x * x + y * y);
}

public struct Rect
{
	public float x, y, width, height;
	public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
	public float xMax => x + width;
	public Vector2 center => new(x + width / 2f, y + height / 2f);
	public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < y + height;
}

public struct Color
{
	public float r, g, b, a;
	public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
	public static Color clear => new(0f, 0f, 0f, 0f);
	public static Color Lerp(Color p, Color q, float t) =>
		new(Mathf.Lerp(p.r, q.r, t), Mathf.Lerp(p.g, q.g, t), Mathf.Lerp(p.b, q.b, t), Mathf.Lerp(p.a, q.a, t));
}

public enum TextureFormat { RGBA32 }
public enum FilterMode { Bilinear }
public enum TextureWrapMode { Clamp }
public enum ScaleMode { StretchToFill }
public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }
public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
public enum TextClipping { Overflow }
public enum CursorLockMode { None, Locked }
public enum EventType { MouseDown, KeyDown, Repaint, Used }
public enum KeyCode { None, Escape }

/// <summary> A loaded font, found by Resources.FindObjectsOfTypeAll. </summary>
public class Font : Object
{
	public Font(string name)
	{
		this.name = name;
		Loaded.Add(this);
	}
}

public static class Resources
{
	public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Loaded.OfType<T>().ToArray();
}

public class Texture2D : Object
{
	public static Texture2D whiteTexture { get; } = new(1, 1, TextureFormat.RGBA32, false);
	public int width, height;
	public FilterMode filterMode;
	public TextureWrapMode wrapMode;
	public Texture2D(int width, int height, TextureFormat format, bool mipChain) => (this.width, this.height) = (width, height);
	public void SetPixel(int x, int y, Color color) { }
	public void Apply() { }
}

public static class ImageConversion
{
	/// <summary> Takes the size from the PNG header (big-endian width and height at byte 16). </summary>
	public static bool LoadImage(Texture2D tex, byte[] data)
	{
		int At(int i) => data[i] << 24 | data[i + 1] << 16 | data[i + 2] << 8 | data[i + 3];
		(tex.width, tex.height) = (At(16), At(20));
		return true;
	}
}

public class Sprite : Object
{
	public Texture2D texture;
	public Rect rect;
	public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect };
}

public static class Cursor
{
	public static CursorLockMode lockState;
	public static bool visible;
}

public class Event
{
	public static Event current;
	public EventType type;
	public Vector2 mousePosition;
	public KeyCode keyCode;
}

public class GUIStyleState
{
	public Texture2D background;
	public Color textColor;
}

public class GUIStyle
{
	public static GUIStyle none { get; } = new();
	public Font font;
	public int fontSize;
	public TextAnchor alignment;
	public FontStyle fontStyle;
	public bool wordWrap;
	public TextClipping clipping;
	public float fixedWidth, fixedHeight;
	public GUIStyleState normal = new(), hover = new(), active = new();
	public GUIStyle() { }
	/// <summary>
	/// Unity's copy constructor copies every setting of the style, while this one copies four
	/// fields and shares the other style's normal state object.
	/// </summary>
	public GUIStyle(GUIStyle other) => (font, fontSize, fontStyle, normal) = (other.font, other.fontSize, other.fontStyle, other.normal);
}

public class GUIContent
{
	public static GUIContent none { get; } = new();
}

public class GUISkin
{
	public Font font = new("Arial");
}

public static class GUI
{
	public static readonly List<(Rect rect, string text)> Labels = new();
	/// <summary> The range the thumb's centre travels on each slider. </summary>
	public static readonly List<Rect> Sliders = new();
	public static bool enabled = true;
	public static GUISkin skin { get; } = new();

	public static void DrawTexture(Rect r, Texture2D t, ScaleMode m, bool alphaBlend, float aspect, Color color, float borderWidth, float borderRadius) { }

	public static void Label(Rect r, string text, GUIStyle style)
	{
		if (Event.current.type == EventType.Repaint)
			Labels.Add((r, text));
	}

	/// <summary> True for a click inside the rect; the click is used up. </summary>
	public static bool Button(Rect r, GUIContent content, GUIStyle style) => Click(r);

	public static float HorizontalSlider(Rect r, float value, float min, float max, GUIStyle slider, GUIStyle thumb)
	{
		var track = new Rect(r.x + thumb.fixedWidth / 2f, r.y, r.width - thumb.fixedWidth, r.height);
		if (Event.current.type == EventType.Repaint)
			Sliders.Add(track);
		var x = Event.current.mousePosition.x;
		return Click(r) ? Mathf.Lerp(min, max, Mathf.InverseLerp(track.x, track.xMax, x)) : value;
	}

	/// <summary>
	/// Unity's button reports a click on the mouse release that follows a press inside it, but here
	/// a single MouseDown is enough.
	/// </summary>
	private static bool Click(Rect r)
	{
		var e = Event.current;
		if (!enabled || e.type != EventType.MouseDown || !r.Contains(e.mousePosition))
			return false;
		e.type = EventType.Used;
		return true;
	}
}

/// <summary>
/// Values here live only in memory for the process, unlike Unity, which keeps them between runs.
/// </summary>
public static class PlayerPrefs
{
	private static readonly Dictionary<string, string> Strings = new();
	public static string GetString(string key, string defaultValue) => Strings.GetValueOrDefault(key, defaultValue);
	public static void SetString(string key, string value) => Strings[key] = value;
}

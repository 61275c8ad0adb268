// The host's part: the loader at the main menu, the engine's frames, a world with one root and one
// extractor, Mod Hub's button, and the player's mouse and keys.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using BepInEx.Bootstrap;
using ModHub;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SapTweaks.Example;

public static class Player
{
	public static GameObject Plugin;
	public static ResourceRoot Root;
	public static SapCollector Extractor;

	/// <summary> Loads the plug-in at the main menu; "host PORT" or "join PORT" then enter a world. </summary>
	public static void Start(string[] args)
	{
		new Font("AveriaSerifLibre-Regular");
		new Font("AveriaSerifLibre-Bold");
		Plugin = Chainloader.Load(typeof(SapTweaksPlugin).Assembly)[0].gameObject;
		Frame();
		if (args.Length == 2)
			EnterWorld(args[0] == "host", int.Parse(args[1]));
	}

	public static void EnterWorld(bool host, int port)
	{
		(ZNet.server, ZNet.port) = (host, port);
		new GameObject("ZNet").AddComponent<ZNet>();
		Root = new GameObject("Root").AddComponent<ResourceRoot>();
		Extractor = new GameObject("Extractor").AddComponent<SapCollector>();
		Extractor.root = Root;
		Frame();
	}

	/// <summary> Leaves the world and unloads the plug-in. </summary>
	public static void Quit()
	{
		foreach (var o in new Object[] { ZNet.instance?.gameObject, Root?.gameObject, Extractor?.gameObject, Plugin })
			if (o != null)
				Object.Destroy(o);
		Root = null;
		Extractor = null;
	}

	/// <summary> hub, click TEXT, slide TEXT FRACTION, esc, wait SECONDS. </summary>
	public static void Do(string line)
	{
		var words = line.Trim().Split(' ');
		var text = string.Join(' ', words.Skip(1));
		switch (words[0])
		{
			case "hub":
				ModHubAPI.Press("Sap");
				Frame();
				break;
			case "click" when Find(text) is { } r:
				Frame(new Event { type = EventType.MouseDown, mousePosition = r.center });
				break;
			case "slide" when Find(string.Join(' ', words[1..^1])) is { } label:
				var track = GUI.Sliders.First(s => Math.Abs(s.center.y - label.center.y) < 1f);
				var f = float.Parse(words[^1], CultureInfo.InvariantCulture);
				Frame(new Event { type = EventType.MouseDown, mousePosition = new(track.x + f * track.width, track.center.y) });
				break;
			case "esc":
				Frame(new Event { type = EventType.KeyDown, keyCode = KeyCode.Escape });
				break;
			case "wait":
				// Ten frames a game second; a millisecond each lets the other player's messages arrive.
				for (var i = 0; i < float.Parse(text, CultureInfo.InvariantCulture) * 10f; i++)
				{
					Frame();
					Thread.Sleep(1);
				}
				break;
			default:
				Console.WriteLine("? " + line);
				break;
		}
	}

	public static void Frame(Event input = null) => MonoBehaviour.RunFrame(0.1f, input);

	/// <summary> The window's text, row by row, then the world. </summary>
	public static string Show()
	{
		var s = new StringBuilder();
		foreach (var row in GUI.Labels.GroupBy(l => Mathf.RoundToInt(l.rect.center.y / 4f)).OrderBy(g => g.Key))
			s.AppendLine(string.Join("   ", row.OrderBy(l => l.rect.x).Select(l => l.text)));
		if (ModHubAPI.Blocked.Count > 0)
			s.AppendLine("(game input blocked)");
		if (Root != null)
			s.AppendLine(FormattableString.Invariant(
				$"root {Root.level:0.#}/{Root.GetMaxLevel():0.#}, extractor {Extractor.level}/{Extractor.GetMaxLevel()}"));
		return s.AppendLine("--").ToString();
	}

	private static Rect? Find(string text) => GUI.Labels.Where(l => l.text == text).Select(l => (Rect?)l.rect).FirstOrDefault();
}

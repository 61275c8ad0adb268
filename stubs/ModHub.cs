// Stand-in for the Mod Hub plug-in: it keeps the registered buttons and the ids that block the
// game's input; Press is its button.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ModHub;

public static class ModHubAPI
{
	public record Entry(string Id, string Label, Action Open, Sprite Icon, string Tooltip, int Priority, Action Close, Func<bool> IsOpen);

	public static readonly List<Entry> Entries = new();
	public static readonly HashSet<string> Blocked = new();

	public static void Register(string id, string label, Action open, Sprite icon = null, string tooltip = null,
		int priority = 0, Action close = null, Func<bool> isOpen = null)
	{
		Entries.RemoveAll(e => e.Id == id);
		Entries.Add(new Entry(id, label, open, icon, tooltip, priority, close, isOpen));
	}

	public static void SetInputBlock(string id, bool blocked)
	{
		if (blocked)
			Blocked.Add(id);
		else
			Blocked.Remove(id);
	}

	/// <summary> The hub's button: it closes the window when it is open, else opens it. </summary>
	public static void Press(string label)
	{
		var e = Entries.First(x => x.Label == label);
		if (e.IsOpen?.Invoke() == true)
			e.Close();
		else
			e.Open();
	}
}

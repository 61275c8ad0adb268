/*
 * Shows a settings window whose six values live in a draft and reach the config only through
 * Apply. Open seeds the draft from Sync.InForce and blocks game input, and Close lifts the block.
 * Each OnGUI pass lays out the rows from top to bottom. It stores the edited copy back only while
 * Sync.Editable holds, so a viewer keeps seeing the host's values.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;
using static SapTweaks.SapTweaksPlugin;

namespace SapTweaks;

/// <summary>
/// Окно настроек: черновик шести настроек; «Применить» — в конфиг, «Отменить» — сброс черновика,
/// «Ванилла» — значения по умолчанию. Язык применяется сразу.
/// </summary>
internal class SapMenu : MonoBehaviour
{
	// Макет в опорных пикселях: окно 760×862 по центру, поля 60/50.
	private const float W = 760f, H = 862f, RowH = 46f;

	public static bool Visible { get; private set; }
	private static Sync.Values _draft;

	public static void Open()
	{
		// A second Open while the window is shown returns here, so edits already in the draft are
		// kept.
		if (Visible)
			return;
		_draft = Sync.InForce;
		Visible = true;
		ModHubBridge.SetInputBlock(true);
	}

	public static void Close()
	{
		if (!Visible)
			return;
		Visible = false;
		ModHubBridge.SetInputBlock(false);
	}

	private void OnGUI()
	{
		if (!Visible)
			return;
		var e = Event.current;
		if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
		{
			Close();
			return;
		}
		var editable = Sync.Editable;
		// Клиент только смотрит: показываются значения хоста.
		if (!editable)
			_draft = Sync.InForce;
		HubUi.Begin();
		var x = (HubUi.VirtualWidth - W) / 2f;
		var y = (HubUi.RefHeight - H) / 2f;
		HubUi.Window(new Rect(x, y, W, H));
		x += 60f;
		y += 50f;
		var w = W - 120f;
		// Each call gives the next strip of width w at the current y and moves y down by its
		// height, so rows stack in the order the calls are made.
		Rect Row(float h)
		{
			var r = new Rect(x, y, w, h);
			y += h;
			return r;
		}

		var d = _draft;
		HubUi.Label(Row(70f), NAME, HubUi.TitleStyle);
		HubUi.Label(Row(34f), Loc.T(Sync.Status), HubUi.StatusStyle);
		d.Enabled = HubUi.Toggle(Row(56f), d.Enabled, Loc.T("enabled"), editable);
		HubUi.Label(Row(50f), Loc.T("roots"), HubUi.HeaderStyle);
		d.Infinite = HubUi.Toggle(Row(56f), d.Infinite, Loc.T("infinite"), editable);
		// Arguments are evaluated left to right, so the slider row is taken before the 28-unit
		// hint row and the hint sits below the slider.
		d.RootCapacity = Capacity(Row(RowH), Row(28f), "capacity", d.RootCapacity, CfgRootCapacity,
			RootPatches.VanillaCapacity, editable);
		d.RegenMultiplier = Multiplier(Row(RowH), "regen", d.RegenMultiplier, CfgRegenMultiplier, editable);
		HubUi.Label(Row(50f), Loc.T("extractor"), HubUi.HeaderStyle);
		d.ExtractorSpeed = Multiplier(Row(RowH), "speed", d.ExtractorSpeed, CfgExtractorSpeed, editable);
		d.ExtractorCapacity = Capacity(Row(RowH), Row(28f), "ext_capacity", d.ExtractorCapacity,
			CfgExtractorCapacity, ExtractorCapacityPatch.Vanilla, editable);
		y += 16f;

		// Язык — личная настройка: сохраняется сразу, без «Применить».
		var step = HubUi.Choice(Row(50f), Loc.T("language"), Loc.OptionName(CfgLanguage.Value));
		if (step != 0)
		{
			var n = Loc.Options.Length;
			// Adding n before the modulo keeps a step of −1 from index 0 non-negative: with n = 3,
			// (0 − 1 + 3) % 3 = 2, the last option.
			CfgLanguage.Value = Loc.Options[(Array.IndexOf(Loc.Options, CfgLanguage.Value) + step + n) % n];
		}
		y += 30f;

		// Three buttons share the content width with two 20-unit gaps: w = 760 − 120 = 640, so bw
		// = (640 − 40) / 3 = 200, and the buttons start at x, x + 220 and x + 440.
		var bw = (w - 40f) / 3f;
		if (HubUi.Button(new Rect(x, y, bw, 60f), Loc.T("btn_vanilla"), editable))
			d = Sync.FromConfig(defaults: true);
		if (HubUi.Button(new Rect(x + bw + 20f, y, bw, 60f), Loc.T("btn_cancel"), editable))
			d = Sync.FromConfig();
		if (HubUi.Button(new Rect(x + 2f * (bw + 20f), y, bw, 60f), Loc.T("btn_apply"), editable))
			Apply(d);
		y += 80f;
		HubUi.Label(Row(30f), Loc.T("footer"), HubUi.FooterStyle);
		// Vanilla and Cancel replace only this local copy, so their values, like the widget edits,
		// reach _draft here and reach the config only through Apply; a viewer's copy is dropped.
		if (editable)
			_draft = d;
	}

	/// <summary> Запас: целое число, 0 = «ваниль»; подсказка — игровое значение. </summary>
	private static int Capacity(Rect row, Rect hintRow, string key, int value, ConfigEntry<int> entry, float vanilla, bool editable)
	{
		// The entry must have been bound with an AcceptableValueRange<int>, whose bounds become
		// the ends of the slider.
		var range = (AcceptableValueRange<int>)entry.Description.AcceptableValues;
		if (vanilla > 0f)
			HubUi.Label(hintRow, Loc.T("vanilla_hint", vanilla), HubUi.HintStyle);
		return Mathf.RoundToInt(HubUi.Slider(row, Loc.T(key), value, range.MinValue, range.MaxValue,
			value == 0 ? Loc.T("vanilla") : value.ToString(), editable));
	}

	private static float Multiplier(Rect row, string key, float value, ConfigEntry<float> entry, bool editable)
	{
		var range = (AcceptableValueRange<float>)entry.Description.AcceptableValues;
		return HubUi.Slider(row, Loc.T(key), value, range.MinValue, range.MaxValue, HubUi.Mult(value), editable);
	}

	/// <summary> Черновик — в конфиг: файл сохраняется, синхронизация — через дебаунс плагина. </summary>
	private static void Apply(Sync.Values d)
	{
		CfgEnabled.Value = d.Enabled;
		CfgInfinite.Value = d.Infinite;
		CfgRootCapacity.Value = d.RootCapacity;
		CfgRegenMultiplier.Value = d.RegenMultiplier;
		CfgExtractorSpeed.Value = d.ExtractorSpeed;
		CfgExtractorCapacity.Value = d.ExtractorCapacity;
	}
}

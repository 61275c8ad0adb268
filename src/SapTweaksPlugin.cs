/*
 * Serves as the BepInEx entry point. Awake binds the config entries that the rest of the mod reads
 * through these static fields, initialises sync state, applies the Harmony patches, adds the
 * SapMenu component and registers with ModHub. A change to any setting except the language
 * schedules a sync 0.4 seconds later, and Update fires it once that time passes, so a burst of
 * edits such as a slider drag produces one Sync call. OnDestroy removes this plugin's patches.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace SapTweaks;

[BepInPlugin(GUID, NAME, VERSION)]
[BepInDependency(ModHubBridge.ModHubGUID, BepInDependency.DependencyFlags.SoftDependency)]
public class SapTweaksPlugin : BaseUnityPlugin
{
	public const string GUID = "brat.saptweaks";
	public const string NAME = "SapTweaks";
	public const string VERSION = "1.2.1";

	internal static SapTweaksPlugin Instance;
	internal static ManualLogSource Log;

	internal static ConfigEntry<string> CfgLanguage;
	internal static ConfigEntry<bool> CfgEnabled;
	internal static ConfigEntry<bool> CfgInfinite;
	internal static ConfigEntry<int> CfgRootCapacity;
	internal static ConfigEntry<float> CfgRegenMultiplier;
	internal static ConfigEntry<float> CfgExtractorSpeed;
	internal static ConfigEntry<int> CfgExtractorCapacity;

	private Harmony _harmony;
	/// <summary>
	/// Unscaled time at which the pending sync is due; -1 means nothing is pending.
	/// </summary>
	private static float _pendingSyncAt = -1f;

	private void Awake()
	{
		Instance = this;
		Log = Logger;

		// Язык окна — личная настройка: только в конфиге, вне состояния/синхронизации.
		CfgLanguage = Config.Bind("Общее", "Язык", "Auto",
			new ConfigDescription("Язык окна (личная настройка, не синхронизируется).",
				new AcceptableValueList<string>(Loc.Options)));

		CfgEnabled = Config.Bind("Общее", "Мод включён", true,
			"Выключено = всё как в ванили.");
		CfgInfinite = Config.Bind("Корни", "Бесконечные корни", false,
			"Корни Иггдрасиля никогда не истощаются.");
		CfgRootCapacity = Config.Bind("Корни", "Запас живицы в корне", 0,
			new ConfigDescription("Максимальный запас каждого корня. 0 = ванильное значение.",
				new AcceptableValueRange<int>(0, 100000)));
		CfgRegenMultiplier = Config.Bind("Корни", "Множитель восстановления", 1f,
			new ConfigDescription("Скорость восстановления запаса корня (1 = ваниль).",
				new AcceptableValueRange<float>(0f, 100f)));
		CfgExtractorSpeed = Config.Bind("Экстрактор", "Множитель скорости", 1f,
			new ConfigDescription("Как быстро экстрактор качает живицу (2 = в два раза быстрее).",
				new AcceptableValueRange<float>(0.1f, 100f)));
		CfgExtractorCapacity = Config.Bind("Экстрактор", "Вместимость", 0,
			new ConfigDescription("Сколько живицы помещается в экстрактор. 0 = ваниль.",
				new AcceptableValueRange<int>(0, 1000)));

		Config.SettingChanged += (_, e) =>
		{
			if (e.ChangedSetting == CfgLanguage)
				return;                        // язык — локальный, без синхронизации
			// Each change pushes the deadline forward, so the sync runs 0.4 s after the last
			// change in a burst.
			_pendingSyncAt = Time.unscaledTime + 0.4f;  // не дёргаем синхронизацию каждым изменением
		};

		Sync.ResetToLocal();

		_harmony = new Harmony(GUID);
		_harmony.PatchAll(typeof(SapTweaksPlugin).Assembly);
		RootPatches.Apply(_harmony);

		gameObject.AddComponent<SapMenu>();
		ModHubBridge.Register();

		Log.LogInfo($"{NAME} {VERSION} загружен");
	}

	private void Update()
	{
		// Unscaled time keeps the delay running even when the game's time scale is zero.
		if (_pendingSyncAt > 0f && Time.unscaledTime >= _pendingSyncAt)
		{
			// Cleared before the call, so each deadline triggers exactly one sync.
			_pendingSyncAt = -1f;
			Sync.OnLocalConfigChanged();
		}
	}

	private void OnDestroy()
	{
		// Removes only the patches registered under this plugin's GUID.
		_harmony?.UnpatchAll(GUID);
	}
}

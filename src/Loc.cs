/*
 * Resolves window text in English, Russian or Ukrainian. T looks up a key in Texts and indexes its
 * array by Current, which reads the language option from config on every call and, for Auto, asks
 * the game through GameLanguage. GameLanguage finds the game's Localization type by reflection
 * once and caches a delegate to it. When that fails or yields nothing, it falls back to the
 * "language" PlayerPrefs key, defaulting to English. A missing key returns the key itself, and the
 * overload with an argument substitutes it for {0}.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace SapTweaks;

/// <summary>
/// Локализация окна: по умолчанию — как в игре (Localization.GetSelectedLanguage),
/// вручную — параметр «Язык» в конфигурации (Auto / English / Русский / Українська).
/// </summary>
internal static class Loc
{
	/// <summary>
	/// The order matches the array index in each Texts entry: 0 English, 1 Russian, 2 Ukrainian.
	/// </summary>
	private enum Lang { En, Ru, Uk }
	/// <summary>
	/// Also the acceptable values of the language config entry, so stored settings are exactly
	/// these strings.
	/// </summary>
	public static readonly string[] Options = { "Auto", "English", "Russian", "Ukrainian" };
	/// <summary>
	/// Cached accessor for the game's selected language; it stays null when the lookup fails.
	/// </summary>
	private static Func<string> _getGameLang;
	private static bool _searched;

	/// <summary> Подпись варианта языка (названия языков не переводятся). </summary>
	public static string OptionName(string opt) => opt switch
	{
		"English" => "English",
		"Russian" => "Русский",
		"Ukrainian" => "Українська",
		_ => T("lang_auto"),
	};

	private static Lang Current
	{
		get
		{
			// If the config entry is not bound yet, Auto is used.
			var opt = SapTweaksPlugin.CfgLanguage?.Value ?? "Auto";
			if (opt == "Auto")
				opt = GameLanguage();
			// Only the exact strings "Russian" and "Ukrainian" select those languages; any other
			// value gives English.
			return opt switch
			{
				"Russian" => Lang.Ru,
				"Ukrainian" => Lang.Uk,
				_ => Lang.En,
			};
		}
	}

	private static string GameLanguage()
	{
		if (!_searched)
		{
			// Set before searching, so a failed lookup is logged once and not retried.
			_searched = true;
			// Доступ к игровым сборкам — через рефлексию по имени.
			try
			{
				// Takes the first loaded assembly that defines a type named Localization, skipping
				// assemblies whose GetType throws.
				var locType = AppDomain.CurrentDomain.GetAssemblies()
					.Select(a => { try { return a.GetType("Localization", false); } catch { return null; } })
					.FirstOrDefault(t => t != null);
				// The instance comes from a public static property or, if that is absent, a
				// private static field.
				var inst = locType?.GetProperty("instance", BindingFlags.Public | BindingFlags.Static);
				var instField = locType?.GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
				var method = locType?.GetMethod("GetSelectedLanguage", BindingFlags.Public | BindingFlags.Instance);
				// The delegate is built only when the method and an instance accessor both exist;
				// otherwise every call falls through to PlayerPrefs.
				if (method != null && (inst != null || instField != null))
					_getGameLang = () =>
					{
						// The instance is read on each call, so a singleton created after the
						// search is still found; a null instance yields null.
						var obj = inst != null ? inst.GetValue(null) : instField.GetValue(null);
						return obj != null ? method.Invoke(obj, null) as string : null;
					};
				else
					SapTweaksPlugin.Log.LogWarning("Localization.GetSelectedLanguage не найден, язык берётся из PlayerPrefs");
			}
			catch (Exception e)
			{
				SapTweaksPlugin.Log.LogWarning("Не удалось определить язык игры: " + e.Message);
			}
		}

		string lang = null;
		// Errors from the game call are swallowed and treated like an empty result.
		try { lang = _getGameLang?.Invoke(); } catch { }
		if (string.IsNullOrEmpty(lang))
			lang = PlayerPrefs.GetString("language", "English");
		return lang;
	}

	/// <summary> Локализованный текст по ключу; нет ключа — сам ключ. </summary>
	public static string T(string key) => Texts.TryGetValue(key, out var t) ? t[(int)Current] : key;

	/// <summary> Текст с подстановкой параметра: строка может содержать «{0}». </summary>
	public static string T(string key, object arg) => string.Format(T(key), arg);

	// { en, ru, uk }
	private static readonly Dictionary<string, string[]> Texts = new()
	{
		["status_menu"] = new[] { "Main menu — settings will be saved to the config.",
			"Главное меню — настройки сохранятся в конфиг.",
			"Головне меню — налаштування збережуться в конфіг." },
		["status_host"] = new[] { "You are the host — settings apply to all players.",
			"Ты хост — настройки применяются ко всем игрокам.",
			"Ти хост — налаштування застосовуються до всіх гравців." },
		["status_client"] = new[] { "Settings are set by the host — view only.",
			"Настройки задаёт хост — только просмотр.",
			"Налаштування задає хост — лише перегляд." },
		["status_wait"] = new[] { "Waiting for settings from the host…",
			"Ожидание настроек от хоста…",
			"Очікування налаштувань від хоста…" },
		["enabled"] = new[] { "Mod enabled", "Мод включён", "Мод увімкнено" },
		["roots"] = new[] { "Yggdrasil roots", "Корни Иггдрасиля", "Коріння Іґґдрасиля" },
		["infinite"] = new[] { "Infinite roots", "Бесконечные корни", "Нескінченне коріння" },
		["capacity"] = new[] { "Root capacity", "Запас в корне", "Запас у корені" },
		["regen"] = new[] { "Regeneration", "Восстановление", "Відновлення" },
		["extractor"] = new[] { "Sap extractor", "Экстрактор живицы", "Екстрактор живиці" },
		["speed"] = new[] { "Extraction speed", "Скорость добычи", "Швидкість видобутку" },
		["ext_capacity"] = new[] { "Capacity", "Вместимость", "Місткість" },
		["vanilla"] = new[] { "vanilla", "ваниль", "ваніль" },
		["vanilla_hint"] = new[] { "(vanilla: {0})", "(ваниль: {0})", "(ваніль: {0})" },
		["btn_vanilla"] = new[] { "Vanilla", "Ванилла", "Ваніла" },
		["btn_cancel"] = new[] { "Cancel", "Отменить", "Скасувати" },
		["btn_apply"] = new[] { "Apply", "Применить", "Застосувати" },
		["footer"] = new[] { "Esc — close", "Esc — закрыть", "Esc — закрити" },
		["language"] = new[] { "Language", "Язык", "Мова" },
		["lang_auto"] = new[] { "Auto (game)", "Авто (как в игре)", "Авто (як у грі)" },
		["hub_desc"] = new[] { "Sap: root capacity, infinite roots, extractor",
			"Живица: запас корней, бесконечные корни, экстрактор",
			"Живиця: запас коріння, нескінченне коріння, екстрактор" },
	};
}

/*
 * Registers the mod with the ModHub API, passing SapMenu's open and close methods, a visibility
 * check, a translated tooltip and an icon, and forwards input blocking under the same id. LoadIcon
 * reads an embedded PNG into a texture and caches the resulting sprite. A missing resource only
 * logs a warning, and the mod registers without an icon.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using ModHub;
using UnityEngine;

namespace SapTweaks;

/// <summary>
/// Регистрация в Mod Hub: кнопка открытия окна с иконкой и описанием.
/// </summary>
internal static class ModHubBridge
{
	public const string ModHubGUID = "fentafen.modhub";
	private const string HubId = "saptweaks";
	private static Sprite _icon;

	/// <summary>
	/// The tooltip is translated once here, so it uses the language in effect at registration.
	/// </summary>
	internal static void Register() =>
		ModHubAPI.Register(HubId, "Sap", SapMenu.Open,
			icon: LoadIcon(), tooltip: Loc.T("hub_desc"), priority: 60,
			close: SapMenu.Close, isOpen: () => SapMenu.Visible);

	/// <summary> Блокировка ввода игры через ModHub. </summary>
	internal static void SetInputBlock(bool blocked) => ModHubAPI.SetInputBlock(HubId, blocked);

	private static Sprite LoadIcon()
	{
		if (_icon != null) return _icon;
		using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SapTweaks.icon.png");
		if (stream == null)
		{
			SapTweaksPlugin.Log.LogWarning("icon.png не найден в ресурсах");
			return null;
		}
		var ms = new MemoryStream();
		stream.CopyTo(ms);
		var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = "SapTweaksIcon" };
		ImageConversion.LoadImage(tex, ms.ToArray());
		_icon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
		return _icon;
	}
}

using BepInEx.Configuration;
using HarmonyLib;
using static SapTweaks.SapTweaksPlugin;

namespace SapTweaks;

/// <summary>
/// Настройки в силе и их синхронизация: хост рассылает свои значения клиентам (язык — нет).
/// </summary>
internal static class Sync
{
	private const string Rpc = "SapTweaks_Settings";

	internal record struct Values(bool Enabled, bool Infinite, int RootCapacity, float RegenMultiplier,
		float ExtractorSpeed, int ExtractorCapacity);

	/// <summary> What the patches and the window read; on a client, the host's values. </summary>
	internal static Values InForce { get; private set; }
	private static bool _received;

	/// <summary> Main menu and host edit their own config; a client only views. </summary>
	internal static bool Editable => ZNet.instance == null || ZNet.instance.IsServer();

	/// <summary> Loc key of the window's status line. </summary>
	internal static string Status => ZNet.instance == null ? "status_menu"
		: ZNet.instance.IsServer() ? "status_host" : _received ? "status_client" : "status_wait";

	/// <summary> The config's values, or its defaults (the vanilla values). </summary>
	internal static Values FromConfig(bool defaults = false)
	{
		T V<T>(ConfigEntry<T> e) => defaults ? (T)e.DefaultValue : e.Value;
		return new(V(CfgEnabled), V(CfgInfinite), V(CfgRootCapacity), V(CfgRegenMultiplier),
			V(CfgExtractorSpeed), V(CfgExtractorCapacity));
	}

	internal static void ResetToLocal()
	{
		_received = false;
		InForce = FromConfig();
	}

	internal static void OnLocalConfigChanged()
	{
		// На клиенте действуют значения хоста.
		if (!Editable)
			return;
		InForce = FromConfig();
		Send(ZRoutedRpc.Everybody);
	}

	private static void Send(long target)
	{
		if (ZNet.instance == null)
			return;
		var p = new ZPackage();
		p.Write(InForce.Enabled);
		p.Write(InForce.Infinite);
		p.Write(InForce.RootCapacity);
		p.Write(InForce.RegenMultiplier);
		p.Write(InForce.ExtractorSpeed);
		p.Write(InForce.ExtractorCapacity);
		ZRoutedRpc.instance.InvokeRoutedRPC(target, Rpc, p);
	}

	private static void Receive(long sender, ZPackage p)
	{
		if (ZNet.instance.IsServer())
			return;
		InForce = new(p.ReadBool(), p.ReadBool(), p.ReadInt(), p.ReadSingle(), p.ReadSingle(), p.ReadInt());
		_received = true;
	}

	[HarmonyPatch(typeof(ZNet), "Awake")]
	private static class NetworkStart
	{
		private static void Postfix()
		{
			ZRoutedRpc.instance.Register(Rpc, Receive);
			// Каждый подключившийся клиент сразу получает настройки хоста.
			ZRoutedRpc.instance.OnNewPeer += Send;
		}
	}

	[HarmonyPatch(typeof(ZNet), "OnDestroy")]
	private static class NetworkEnd
	{
		private static void Postfix() => ResetToLocal();
	}
}

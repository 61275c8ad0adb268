using HarmonyLib;

namespace SapTweaks;

/// <summary> Экстрактор живицы: время на единицу ÷ скорость. </summary>
[HarmonyPatch(typeof(SapCollector), nameof(SapCollector.GetSecondsPerUnit))]
internal static class ExtractorSpeedPatch
{
	private static void Postfix(ref float __result)
	{
		if (Sync.InForce.Enabled)
			__result /= Sync.InForce.ExtractorSpeed;
	}
}

/// <summary> Вместимость экстрактора; 0 = ваниль. </summary>
[HarmonyPatch(typeof(SapCollector), nameof(SapCollector.GetMaxLevel))]
internal static class ExtractorCapacityPatch
{
	/// <summary> The game's own capacity, for the window's hint; 0 until an extractor has been seen. </summary>
	internal static int Vanilla;

	private static void Postfix(ref int __result)
	{
		Vanilla = __result;
		if (Sync.InForce.Enabled && Sync.InForce.ExtractorCapacity > 0)
			__result = Sync.InForce.ExtractorCapacity;
	}
}

using HarmonyLib;

namespace SapTweaks;

/// <summary>
/// Корни Иггдрасиля: бесконечный запас, максимум и скорость восстановления из настроек в силе.
/// </summary>
internal static class RootPatches
{
	/// <summary> The game's own maximum, for the window's hint; 0 until a root has been seen. </summary>
	internal static float VanillaCapacity;

	internal static void Apply(Harmony harmony)
	{
		var root = typeof(ResourceRoot);
		harmony.Patch(AccessTools.Method(root, nameof(ResourceRoot.RemoveResource)),
			prefix: new HarmonyMethod(typeof(RootPatches), nameof(Remove)));
		harmony.Patch(AccessTools.Method(root, nameof(ResourceRoot.GetMaxLevel)),
			postfix: new HarmonyMethod(typeof(RootPatches), nameof(MaxLevel)));
		harmony.Patch(AccessTools.Method(root, nameof(ResourceRoot.GetRegenPerSecond)),
			postfix: new HarmonyMethod(typeof(RootPatches), nameof(Regen)));
	}

	// Бесконечный корень: забор удаётся, запас не уменьшается.
	private static bool Remove(ref bool __result)
	{
		if (!Sync.InForce.Enabled || !Sync.InForce.Infinite)
			return true;
		__result = true;
		return false;
	}

	private static void MaxLevel(ref float __result)
	{
		VanillaCapacity = __result;
		if (Sync.InForce.Enabled && Sync.InForce.RootCapacity > 0)
			__result = Sync.InForce.RootCapacity;
	}

	private static void Regen(ref float __result)
	{
		if (Sync.InForce.Enabled)
			__result *= Sync.InForce.RegenMultiplier;
	}
}

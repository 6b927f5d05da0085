using HarmonyLib;
using LevelGeneration;

namespace MeltdownReactor;

[HarmonyPatch(typeof(LG_WardenObjective_Reactor), nameof(LG_WardenObjective_Reactor.OnBuildDone))]
internal static class Patch_LG_WardenObjective_Reactor
{
    /// <summary>
    /// A reactor whose layer objective has override data gets the component. OnDrop checks the
    /// objective's type itself.
    /// </summary>
    [HarmonyPostfix]
    private static void Post_OnBuildDone(LG_WardenObjective_Reactor __instance)
    {
        var objective = WardenObjectiveManager.ActiveWardenObjective(__instance.SpawnNode.LayerType);
        if (objective == null || !EntryPoint.ReactorOverrideDatas.TryGetValue(objective.persistentID, out var data))
        {
            return;
        }
        var meltdownReactor = __instance.gameObject.AddComponent<MeltdownReactor>();
        meltdownReactor.ChainedReactor = __instance;
        meltdownReactor.overrideData = data;
        meltdownReactor.Init();
    }
}

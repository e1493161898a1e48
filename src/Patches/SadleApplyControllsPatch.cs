/*
 * Rewrites the saddle's control input through ref parameters before the game's ApplyControlls
 * runs, so the game's method acts on the modified values, then runs a follow-up step after it.
 */
using HarmonyLib;
using Galtezo.TameRidingOverhaul.Config;
using Galtezo.TameRidingOverhaul.Runtime;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Patches;

[HarmonyPatch(typeof(Sadle), nameof(Sadle.ApplyControlls))]
internal static class SadleApplyControllsPatch
{
    [HarmonyPrefix]
    private static void Prefix(
        Sadle __instance,
        ref Vector3 moveDir,
        ref Vector3 lookDir,
        ref bool run,
        ref bool autoRun,
        ref bool block)
    {
        if (!ModConfig.Enabled.Value)
        {
            return;
        }

        // Direct input runs first, so steering sees the move direction and block flag it has
        // already changed.
        MountDirectInput.ApplyBeforeVanilla(__instance, ref moveDir, ref run, ref autoRun, ref block);
        MountSteering.Apply(__instance, ref moveDir, ref lookDir, ref block);
    }

    [HarmonyPostfix]
    private static void Postfix(Sadle __instance)
    {
        MountDirectInput.ApplyAfterVanilla(__instance);
    }
}

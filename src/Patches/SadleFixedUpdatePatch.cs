/*
 * Wraps each saddle physics step: stamina is captured before the game's FixedUpdate and applied
 * after it, and the creature's movement is updated. Trampling, level monitoring and the airborne
 * state run only while the mod is enabled and the creature is ridden; otherwise their state and the
 * jump state are cleared.
 */
using HarmonyLib;
using Galtezo.TameRidingOverhaul.Config;
using Galtezo.TameRidingOverhaul.Runtime;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Patches;

[HarmonyPatch(typeof(Sadle), "FixedUpdate")]
internal static class SadleFixedUpdatePatch
{
    [HarmonyPrefix]
    private static void Prefix(Sadle __instance)
    {
        MountStamina.CaptureBeforeVanilla(__instance);
    }

    [HarmonyPostfix]
    private static void Postfix(Sadle __instance)
    {
        MountStamina.ApplyAfterVanilla(__instance);

        var character = __instance.GetCharacter();
        if (!character)
        {
            return;
        }

        // Called even when the mod is disabled or the creature has no rider, unlike the calls
        // below.
        MountMovement.Update(character);

        if (ModConfig.Enabled.Value && character.HaveRider())
        {
            TrampleSystem.Update(character);
            MountLevelMonitor.Update(character);
            MountAirborneState.Update(character);
        }
        else
        {
            TrampleSystem.ClearFor(character);
            MountJump.Clear(character);
            MountLevelMonitor.ClearFor(character);
            MountAirborneState.ClearFor(character);
        }
    }
}

/*
 * Runs after each player frame and, for the local player while mounted, turns per-frame input into
 * mount actions: pickup and combat ticks, a jump on the Jump button, and creature attacks on the
 * attack buttons.
 */
using HarmonyLib;
using Galtezo.TameRidingOverhaul.Config;
using Galtezo.TameRidingOverhaul.Runtime;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Patches;

[HarmonyPatch(typeof(Player), "Update")]
internal static class PlayerUpdateMountedActionsPatch
{
    [HarmonyPostfix]
    private static void Postfix(Player __instance)
    {
        if (!ModConfig.Enabled.Value ||
            __instance != Player.m_localPlayer ||
            !MountRuntime.TryGetLocal(out _, out var sadle, out var creature))
        {
            return;
        }

        MountedAutoPickup.Tick(__instance, creature);
        MountCombat.Update(creature);

        if (ModConfig.JumpEnabled.Value && ZInput.GetButtonDown("Jump") && MountJump.TryJump(creature))
        {
            MountAirborneState.OnJump(creature);
        }

        // MountCombat.Update above runs even with combat off; only the button-driven attacks are
        // gated here.
        if (!ModConfig.CombatEnabled.Value)
        {
            return;
        }

        // At most one attack starts per frame; Attack takes precedence, then Block, then
        // SecondaryAttack.
        if (ZInput.GetButtonDown("Attack"))
        {
            MountCombat.TryAttack(creature, sadle, MountAttackKind.Primary);
        }
        else if (ZInput.GetButtonDown("Block"))
        {
            MountCombat.TryAttack(creature, sadle, MountAttackKind.Secondary);
        }
        else if (ZInput.GetButtonDown("SecondaryAttack"))
        {
            MountCombat.TryAttack(creature, sadle, MountAttackKind.Special);
        }
    }
}

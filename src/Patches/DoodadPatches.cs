/*
 * Harmony patches that connect the riding runtime to the player's control flow. Starting doodad
 * control begins mount tracking, and stopping it ends tracking before the game's own stop method
 * runs. Each SetControls call clears attack, block and jump inputs for the local rider before the
 * game reads them.
 */
using Galtezo.TameRidingOverhaul.Config;
using Galtezo.TameRidingOverhaul.Runtime;
using HarmonyLib;

namespace Galtezo.TameRidingOverhaul.Patches
{
    [HarmonyPatch(typeof(Player), nameof(Player.StartDoodadControl))]
    internal static class PlayerStartDoodadControlPatch
    {
        /// <summary>
        /// Runs after the game has started control, and passes the controller on for saddle
        /// detection.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(Player __instance, IDoodadController shipControl)
        {
            MountRuntime.Begin(__instance, shipControl);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.StopDoodadControl))]
    internal static class PlayerStopDoodadControlPatch
    {
        /// <summary>
        /// A prefix, so End runs before the game's own stop logic.
        /// </summary>
        [HarmonyPrefix]
        private static void Prefix(Player __instance)
        {
            MountRuntime.End(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    internal static class PlayerSetControlsPatch
    {
        [HarmonyPrefix]
        private static void Prefix(
            Player __instance,
            ref bool attack,
            ref bool attackHold,
            ref bool secondaryAttack,
            ref bool secondaryAttackHold,
            ref bool block,
            ref bool blockHold,
            ref bool jump)
        {
            // Inputs pass through unchanged unless the local player is riding a tracked Humanoid
            // mount with the mod enabled.
            if (!ModConfig.Enabled.Value || __instance != Player.m_localPlayer ||
                !__instance.IsRiding() || !MountRuntime.TryGetLocal(out _, out _, out _))
            {
                return;
            }

            // Attack and block are cleared only when mounted combat is on. Jump depends on its own
            // separate setting.
            if (ModConfig.CombatEnabled.Value)
            {
                attack = false;
                attackHold = false;
                secondaryAttack = false;
                secondaryAttackHold = false;
                block = false;
                blockHold = false;
            }

            if (ModConfig.JumpEnabled.Value)
            {
                jump = false;
            }
        }
    }
}

/*
 * Replaces the game's own stamina change on the local rider's saddle with a custom model that
 * includes sprint drain, a regen delay and regen. CaptureBeforeVanilla must run before the game's
 * stamina update and ApplyAfterVanilla after it. The second call starts again from the captured
 * value, so the game's own change in between is discarded. The saddle's stamina methods are
 * reached by reflection, and when they cannot be read, sprinting and attacks are allowed rather
 * than blocked. Attack costs are checked with CanAffordAttack and charged with SpendAttack, which
 * also restarts the regen delay.
 */
using Galtezo.TameRidingOverhaul.Config;
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Runtime
{
    internal static class MountStamina
    {
        private sealed class State
        {
            /// <summary>
            /// Stamina read before the game's update. HasBeforeVanilla makes sure each capture is
            /// consumed by only one apply.
            /// </summary>
            internal float BeforeVanilla;
            internal bool HasBeforeVanilla;
            /// <summary>
            /// Starts at negative infinity, so regen is not delayed on a fresh state.
            /// </summary>
            internal float LastSpendTime = float.NegativeInfinity;
        }

        private static readonly Dictionary<int, State> States = new Dictionary<int, State>();
        private static bool _reportedMissingAccess;
        private static readonly MethodInfo GetStaminaMethod = AccessTools.Method(
            typeof(Sadle), "GetStamina", Type.EmptyTypes);
        private static readonly MethodInfo SetStaminaMethod = AccessTools.Method(
            typeof(Sadle), "SetStamina", new[] { typeof(float) });
        private static readonly MethodInfo GetMaxStaminaMethod = AccessTools.Method(
            typeof(Sadle), "GetMaxStamina", Type.EmptyTypes);

        internal static void CaptureBeforeVanilla(Sadle sadle)
        {
            if (!IsActive(sadle) || !TryGetStamina(sadle, out float stamina, out _))
            {
                return;
            }

            State state = GetState(sadle);
            state.BeforeVanilla = stamina;
            state.HasBeforeVanilla = true;
        }

        /// <summary>
        /// For example, starting from a captured 50 with a drain of 10 per second and a
        /// fixedDeltaTime of 0.02 gives 49.8, whatever the game's own update produced.
        /// </summary>
        internal static void ApplyAfterVanilla(Sadle sadle)
        {
            // Once the ride is no longer local and active, the leftover state is dropped.
            if (!IsActive(sadle))
            {
                ClearFor(sadle);
                return;
            }

            State state = GetState(sadle);
            if (!state.HasBeforeVanilla || !TryGetStamina(sadle, out float after, out float maximum))
            {
                return;
            }

            float result = state.BeforeVanilla;
            state.HasBeforeVanilla = false;

            float delta = Mathf.Max(0f, Time.fixedDeltaTime);
            // Drain applies only while forward is held without backward and the sprint flag is
            // set.
            bool sprinting = MountDirectInput.ForwardHeld && !MountDirectInput.BackwardHeld &&
                MountDirectInput.SprintingActive;
            float sprintDrain = sprinting
                ? Mathf.Max(0f, ModConfig.SprintStaminaDrainPerSecond.Value)
                : 0f;

            if (sprintDrain > 0f)
            {
                result -= sprintDrain * delta;
                state.LastSpendTime = Time.time;
            }
            else
            {
                // Regen waits until the delay has passed since the last spend. For example, with a
                // delay of 2 and a spend at t=10, there is no regen at t=11.5 and regen resumes at
                // t=12.
                float delay = Mathf.Max(0f, ModConfig.StaminaRegenDelaySeconds.Value);
                if (Time.time - state.LastSpendTime >= delay)
                {
                    result += Mathf.Max(0f, ModConfig.StaminaRegenPerSecond.Value) * delta;
                }
            }

            // The result is clamped to the range 0 to the maximum, so neither drain nor regen can
            // leave that range.
            SetStamina(sadle, Mathf.Clamp(result, 0f, maximum));
        }

        /// <summary>
        /// Strictly greater than the minimum. With a minimum of 10, a stamina of exactly 10 cannot
        /// sprint. Unreadable stamina allows sprinting.
        /// </summary>
        internal static bool CanSprint(Sadle sadle)
        {
            if (!ModConfig.StaminaEnabled.Value)
            {
                return true;
            }
            if (!TryGetStamina(sadle, out float stamina, out _))
            {
                return true;
            }
            return stamina > Mathf.Max(0f, ModConfig.MinimumSprintStamina.Value);
        }

        /// <summary>
        /// The out cost is filled in before the checks, so callers can pass it to SpendAttack even
        /// when stamina is disabled.
        /// </summary>
        internal static bool CanAffordAttack(Sadle sadle, int slot, out float cost)
        {
            cost = GetAttackCost(slot);
            if (!ModConfig.StaminaEnabled.Value || cost <= 0f)
            {
                return true;
            }
            if (!TryGetStamina(sadle, out float stamina, out _))
            {
                return true;
            }
            // Unlike CanSprint, this check is inclusive: 20 stamina affords a cost of 20.
            return stamina >= cost;
        }

        internal static void SpendAttack(Sadle sadle, float cost)
        {
            if (!ModConfig.StaminaEnabled.Value || cost <= 0f)
            {
                return;
            }
            if (!TryGetStamina(sadle, out float stamina, out float maximum))
            {
                return;
            }
            SetStamina(sadle, Mathf.Clamp(stamina - cost, 0f, maximum));
            GetState(sadle).LastSpendTime = Time.time;
        }

        /// <summary>
        /// Slots 0 to 2 map to the configured costs, floored at 0. Any other slot costs nothing.
        /// </summary>
        internal static float GetAttackCost(int slot)
        {
            switch (slot)
            {
                case MountAttackKind.Primary: return Mathf.Max(0f, ModConfig.PrimaryAttackStaminaCost.Value);
                case MountAttackKind.Secondary: return Mathf.Max(0f, ModConfig.SecondaryAttackStaminaCost.Value);
                case MountAttackKind.Special: return Mathf.Max(0f, ModConfig.SpecialAttackStaminaCost.Value);
                default: return 0f;
            }
        }

        internal static void ClearFor(Sadle sadle)
        {
            if (sadle)
            {
                States.Remove(sadle.GetInstanceID());
            }
        }

        internal static void ClearAll()
        {
            States.Clear();
        }

        private static bool IsActive(Sadle sadle)
        {
            return ModConfig.Enabled.Value && ModConfig.StaminaEnabled.Value && sadle &&
                MountRuntime.IsLocalSadle(sadle);
        }

        private static State GetState(Sadle sadle)
        {
            int id = sadle.GetInstanceID();
            if (!States.TryGetValue(id, out State state))
            {
                state = new State();
                States[id] = state;
            }
            return state;
        }

        /// <summary>
        /// Falls back to a maximum of 100. If the maximum getter is missing, the current value
        /// raises it, so a stamina of 150 gives a maximum of 150.
        /// </summary>
        private static bool TryGetStamina(Sadle sadle, out float stamina, out float maxStamina)
        {
            stamina = 0f;
            maxStamina = 100f;

            try
            {
                object value = GetStaminaMethod?.Invoke(sadle, null);
                object max = GetMaxStaminaMethod?.Invoke(sadle, null);

                // Also taken when the getter could not be resolved, because the null-conditional
                // call then yields null.
                if (value == null)
                {
                    ReportMissingAccessOnce();
                    return false;
                }

                stamina = Convert.ToSingle(value);
                maxStamina = max != null
                    ? Mathf.Max(1f, Convert.ToSingle(max))
                    : Mathf.Max(100f, stamina);
                return true;
            }
            catch (Exception exception)
            {
                if (ModConfig.DebugLogging.Value)
                {
                    TameRidingOverhaulPlugin.Log.LogWarning($"Could not read mount stamina: {exception.Message}");
                }
                return false;
            }
        }

        private static void SetStamina(Sadle sadle, float stamina)
        {
            try
            {
                if (SetStaminaMethod != null)
                {
                    SetStaminaMethod.Invoke(sadle, new object[] { stamina });
                    return;
                }
                ReportMissingAccessOnce();
            }
            catch (Exception exception)
            {
                if (ModConfig.DebugLogging.Value)
                {
                    TameRidingOverhaulPlugin.Log.LogWarning($"Could not set mount stamina: {exception.Message}");
                }
            }
        }

        /// <summary>
        /// The warning is logged at most once per session, because the flag is never reset.
        /// </summary>
        private static void ReportMissingAccessOnce()
        {
            if (_reportedMissingAccess)
            {
                return;
            }

            _reportedMissingAccess = true;
            TameRidingOverhaulPlugin.Log.LogWarning(
                "Could not access Sadle stamina methods. Custom stamina handling is disabled for " +
                "this game build; riding remains functional.");
        }
    }
}

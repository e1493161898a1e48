/*
 * Replaces mount turning with keyboard-driven yaw for the local rider. A desired yaw is stored per
 * saddle and advanced by horizontal input at a configured number of degrees per second. Reset
 * seeds the yaw when a ride begins, Apply rewrites the movement and look vectors passed in each
 * time it is called, TurnAround flips the yaw by 180 degrees, and Clear drops everything when the
 * ride ends. When the mount turns in place, it is rotated immediately, either through the game's
 * FaceLookDirection found by reflection or by setting the transform.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Galtezo.TameRidingOverhaul.Config;

namespace Galtezo.TameRidingOverhaul.Runtime
{
    internal static class MountSteering
    {
        /// <summary>
        /// Desired heading in degrees, from 0 up to 360, keyed by saddle instance id.
        /// </summary>
        private static readonly Dictionary<int, float> DesiredYaw = new Dictionary<int, float>();
        private static readonly MethodInfo FaceLookDirectionMethod =
            AccessTools.Method(typeof(Character), "FaceLookDirection", Type.EmptyTypes);
        private static bool _warnedMissingFaceLookDirection;

        internal static void Reset(Sadle sadle)
        {
            if (!sadle)
            {
                return;
            }
            Character mount = sadle.GetCharacter();
            if (!mount)
            {
                return;
            }
            DesiredYaw[sadle.GetInstanceID()] = mount.transform.eulerAngles.y;
        }

        /// <summary>
        /// The vectors and the block flag are changed in place for the caller. Horizontal input
        /// becomes turning rather than sideways movement.
        /// </summary>
        internal static void Apply(Sadle sadle, ref Vector3 moveDir, ref Vector3 lookDir, ref bool block)
        {
            if (!ModConfig.DirectSteering.Value || !MountRuntime.IsLocalSadle(sadle))
            {
                return;
            }
            Character mount = sadle.GetCharacter();
            if (!mount)
            {
                return;
            }

            int key = sadle.GetInstanceID();
            // Without a stored yaw, the mount's current facing is used.
            if (!DesiredYaw.TryGetValue(key, out float yaw))
            {
                yaw = mount.transform.eulerAngles.y;
            }

            float horizontal = moveDir.x;
            bool turning = Mathf.Abs(horizontal) > 0.01f;
            bool translating = MountDirectInput.ForwardHeld || MountDirectInput.BackwardHeld;

            if (turning)
            {
                float degrees = Mathf.Max(0f, ModConfig.SteeringDegreesPerSecond.Value);
                // The yaw wraps into the range 0 to 360. For example, 350 plus 1 × 90 °/s × 0.2 s
                // gives 368, which wraps to 8.
                yaw = Mathf.Repeat(yaw + horizontal * degrees * Time.deltaTime, 360f);
            }

            DesiredYaw[key] = yaw;
            lookDir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;

            // Keep lateral strafing disabled.
            moveDir.x = 0f;
            // Only when turning on the spot is the rotation forced at once and block cleared.
            // While moving forward or backward, the look direction alone steers.
            if (turning && !translating)
            {
                mount.SetLookDir(lookDir, 0f);
                ApplyFaceLookDirection(mount, yaw);
                block = false;
            }
        }

        /// <summary>
        /// Flips the heading. For example, 270 becomes 90 and 300 wraps to 120.
        /// </summary>
        internal static void TurnAround(Sadle sadle)
        {
            if (!ModConfig.DirectSteering.Value || !MountRuntime.IsLocalSadle(sadle))
            {
                return;
            }
            Character mount = sadle.GetCharacter();
            if (!mount)
            {
                return;
            }

            int key = sadle.GetInstanceID();
            float current = DesiredYaw.TryGetValue(key, out float value)
                ? value
                : mount.transform.eulerAngles.y;
            float yaw = Mathf.Repeat(current + 180f, 360f);
            Vector3 lookDir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            DesiredYaw[key] = yaw;
            mount.SetLookDir(lookDir, 0f);
            // Stationary mounts do not rotate immediately through SetLookDir alone.
            mount.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            if (ModConfig.DebugLogging.Value)
            {
                TameRidingOverhaulPlugin.Log.LogDebug($"Mount turn-around: yaw={yaw:F1}");
            }
        }

        /// <summary>
        /// On an invoke failure it falls back to setting the transform directly. The missing-method
        /// warning is logged only when the method could not be resolved at all.
        /// </summary>
        private static void ApplyFaceLookDirection(Character character, float yaw)
        {
            if (FaceLookDirectionMethod != null)
            {
                try
                {
                    FaceLookDirectionMethod.Invoke(character, null);
                    return;
                }
                catch (Exception exception)
                {
                    if (ModConfig.DebugLogging.Value)
                    {
                        string reason = exception.GetBaseException().Message;
                        TameRidingOverhaulPlugin.Log.LogWarning(
                            $"FaceLookDirection invocation failed: {reason}");
                    }
                }
            }

            character.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            if (!_warnedMissingFaceLookDirection && FaceLookDirectionMethod == null)
            {
                _warnedMissingFaceLookDirection = true;
                TameRidingOverhaulPlugin.Log.LogWarning(
                    "Character.FaceLookDirection could not be resolved. " +
                    "Using direct stationary rotation fallback.");
            }
        }

        internal static void Clear()
        {
            DesiredYaw.Clear();
            // The warning flag is reset here, so a missing method can be reported again on a later
            // ride.
            _warnedMissingFaceLookDirection = false;
        }
    }
}

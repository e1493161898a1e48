/*
 * Replaces the saddle's movement input for the local rider with direct forward and stop control.
 * ApplyBeforeVanilla reads the Forward, Backward and Run buttons into static flags and turns the
 * mount around when Backward is first pressed. It then rewrites the ref movement arguments:
 * Forward alone means move, sprinting only if stamina allows, and anything else means stop.
 * ApplyAfterVanilla reuses those flags, so it must follow ApplyBeforeVanilla in the same frame. It
 * forces the stop again and applies the idle state. Stopping sets the saddle's speed by
 * reflection, through a one-parameter SetSpeed method if one exists, otherwise through the m_speed
 * field.
 */
using HarmonyLib;
using UnityEngine;
using Galtezo.TameRidingOverhaul.Config;

namespace Galtezo.TameRidingOverhaul.Runtime;

internal static class MountDirectInput
{
    /// <summary>
    /// Null if the field does not exist. ForceStop then relies on the method alone or does nothing.
    /// </summary>
    private static readonly System.Reflection.FieldInfo SaddleSpeedField = AccessTools.Field(typeof(Sadle), "m_speed");
    /// <summary>
    /// Resolved once, when the type is initialised.
    /// </summary>
    private static readonly System.Reflection.MethodInfo SaddleSetSpeedMethod = ResolveSetSpeedMethod();

    /// <summary>
    /// Backward state from the previous call, used to detect a new press.
    /// </summary>
    private static bool _previousBackwardHeld;
    /// <summary>
    /// Limits the stop-value warning to once until ResetInputState clears it.
    /// </summary>
    private static bool _warnedStopResolution;

    internal static bool ForwardHeld { get; private set; }
    internal static bool BackwardHeld { get; private set; }
    internal static bool RunHeld { get; private set; }
    internal static bool SprintingActive { get; private set; }

    internal static void ApplyBeforeVanilla(Sadle sadle, ref Vector3 moveDir, ref bool run, ref bool autoRun, ref bool block)
    {
        if (!ModConfig.Enabled.Value || !MountRuntime.IsLocalSadle(sadle))
        {
            // Resetting here also clears the edge state, so the first Backward press after control
            // returns counts as a new press.
            ResetInputState();
            return;
        }

        ForwardHeld = ZInput.GetButton("Forward");
        BackwardHeld = ZInput.GetButton("Backward");
        RunHeld = ZInput.GetButton("Run");
        autoRun = false;

        // Only the transition from released to pressed turns the mount around. Holding Backward
        // for many frames turns it once.
        if (BackwardHeld && !_previousBackwardHeld)
        {
            MountSteering.TurnAround(sadle);
        }

        _previousBackwardHeld = BackwardHeld;

        // Forward and Backward held together is treated as a stop.
        if (ForwardHeld && !BackwardHeld)
        {
            // SprintingActive is kept as a public flag as well as driving run, so other code can
            // read whether this frame is a sprint.
            SprintingActive = RunHeld && MountStamina.CanSprint(sadle);
            moveDir.z = 1f;
            run = SprintingActive;
        }
        else
        {
            SprintingActive = false;
            moveDir.z = 0f;
            run = false;
            ForceStop(sadle);
        }

        // Block is cleared only when Forward is released. While Forward is held, the incoming
        // block value passes through unchanged.
        if (!ForwardHeld)
        {
            block = false;
        }
    }

    internal static void ApplyAfterVanilla(Sadle sadle)
    {
        if (!ModConfig.Enabled.Value || !MountRuntime.IsLocalSadle(sadle))
        {
            return;
        }

        // This is the same stop condition as the else branch in ApplyBeforeVanilla.
        if (!ForwardHeld || BackwardHeld)
        {
            ForceStop(sadle);
            MountIdleState.ApplyStoppedState(sadle);
        }
    }

    internal static void Reset()
    {
        ResetInputState();
    }

    private static void ForceStop(Sadle sadle)
    {
        if (!sadle)
        {
            return;
        }

        try
        {
            // The SetSpeed parameter type takes precedence over the field type. If neither
            // resolved, nothing is changed.
            System.Type speedType = SaddleSetSpeedMethod?.GetParameters()[0].ParameterType
                ?? SaddleSpeedField?.FieldType;
            if (speedType == null)
            {
                return;
            }

            object stopValue = ResolveStopValue(speedType);

            if (SaddleSetSpeedMethod != null)
            {
                SaddleSetSpeedMethod.Invoke(sadle, new[] { stopValue });
            }
            else if (SaddleSpeedField != null)
            {
                SaddleSpeedField.SetValue(sadle, stopValue);
            }
        }
        catch (System.Exception ex)
        {
            if (ModConfig.DebugLogging.Value)
            {
                TameRidingOverhaulPlugin.Log.LogWarning($"Could not force saddle speed to stop: {ex.GetBaseException().Message}");
            }
        }
    }

    private static System.Reflection.MethodInfo ResolveSetSpeedMethod()
    {
        foreach (System.Reflection.MethodInfo method in AccessTools.GetDeclaredMethods(typeof(Sadle)))
        {
            // The first declared SetSpeed overload with exactly one parameter wins.
            if (string.Equals(method.Name, "SetSpeed", System.StringComparison.Ordinal) && method.GetParameters().Length == 1)
            {
                return method;
            }
        }

        return null;
    }

    private static object ResolveStopValue(System.Type speedType)
    {
        if (!speedType.IsEnum)
        {
            // A numeric speed type gets zero converted to that type. For example, a float type
            // gives 0f.
            return System.Convert.ChangeType(0, speedType);
        }

        // Prefer an explicit stop-like value when the game has one.
        foreach (string candidate in new[] { "Stop", "Stopped", "None", "Idle" })
        {
            if (System.Enum.IsDefined(speedType, candidate))
            {
                return System.Enum.Parse(speedType, candidate);
            }
        }

        // With no stop-like name, the value falls back to the first entry Enum.GetValues returns.
        System.Array values = System.Enum.GetValues(speedType);
        if (values.Length > 0)
        {
            if (!_warnedStopResolution && ModConfig.DebugLogging.Value)
            {
                _warnedStopResolution = true;
                TameRidingOverhaulPlugin.Log.LogWarning(
                    $"Could not resolve a named Sadle stop speed for {speedType.FullName}; " +
                    $"falling back to the first enum value ({values.GetValue(0)}). Values: " +
                    string.Join(", ", System.Enum.GetNames(speedType)));
            }

            return values.GetValue(0);
        }

        // An enum with no members gets a raw zero of that type.
        return System.Enum.ToObject(speedType, 0);
    }

    private static void ResetInputState()
    {
        ForwardHeld = false;
        BackwardHeld = false;
        RunHeld = false;
        SprintingActive = false;
        _previousBackwardHeld = false;
        // Clearing the flag lets the stop-value warning be logged again after a reset.
        _warnedStopResolution = false;
    }
}

/*
 * Makes a grounded mount jump with configurable strength and a per-mount cooldown. It scales the
 * creature's vertical and forward jump forces, calls Jump, and restores both fields in finally, so
 * the change lasts for this one call even if Jump throws. The next allowed jump time is stored per
 * instance ID, and Clear removes it.
 */
using System.Collections.Generic;
using UnityEngine;
using Galtezo.TameRidingOverhaul.Config;

namespace Galtezo.TameRidingOverhaul.Runtime;

internal static class MountJump
{
    private static readonly Dictionary<int, float> NextJumpTime = new();

    internal static bool TryJump(Character mount)
    {
        if (!ModConfig.JumpEnabled.Value || !mount || !mount.IsOnGround())
        {
            return false;
        }

        int id = mount.GetInstanceID();
        if (NextJumpTime.TryGetValue(id, out float nextTime) && Time.time < nextTime)
        {
            return false;
        }

        float vanillaVertical = mount.m_jumpForce;
        float vanillaForward = mount.m_jumpForceForward;

        // Example: a jump force of 10 with a multiplier of 1.5 gives 15 for this jump only. A
        // negative multiplier is clamped to 0.
        mount.m_jumpForce = vanillaVertical * Mathf.Max(0f, ModConfig.JumpForceMultiplier.Value);
        mount.m_jumpForceForward = vanillaForward * Mathf.Max(0f, ModConfig.JumpForwardMultiplier.Value);

        try
        {
            mount.Jump(false);
            // The cooldown starts whenever Jump returns without throwing. Its result is not
            // checked.
            NextJumpTime[id] = Time.time + Mathf.Max(0f, ModConfig.JumpCooldownSeconds.Value);
            return true;
        }
        finally
        {
            mount.m_jumpForce = vanillaVertical;
            mount.m_jumpForceForward = vanillaForward;
        }
    }

    internal static void Clear(Character mount)
    {
        if (mount)
        {
            NextJumpTime.Remove(mount.GetInstanceID());
        }
    }
}

/*
 * Settles the local rider's mount into idle when it is stopped. Each ApplyStoppedState call clears
 * the creature's move direction and run flag. Once horizontal speed falls below a small threshold,
 * it also sets whichever of the forward_speed and sideway_speed animator floats exist to zero.
 * Animator lookups are cached per instance ID until ClearFor or Clear drops them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Runtime;

internal static class MountIdleState
{
    private sealed class AnimatorInfo
    {
        internal Animator Animator;
        internal bool HasForwardSpeed;
        internal bool HasSidewaySpeed;
    }

    /// <summary>
    /// Compared squared, against 0.0144. A velocity of (0.1, -5, 0.05) has y ignored and gives
    /// 0.0125, so the floats are cleared even while the mount is falling.
    /// </summary>
    private const float IdleVelocityThreshold = 0.12f;

    private static readonly int ForwardSpeedHash = Animator.StringToHash("forward_speed");
    private static readonly int SidewaySpeedHash = Animator.StringToHash("sideway_speed");
    private static readonly Dictionary<int, AnimatorInfo> Animators = new();

    internal static void ApplyStoppedState(Sadle sadle)
    {
        // Only a saddle ridden by the local player is affected.
        if (!sadle || !MountRuntime.IsLocalSadle(sadle))
        {
            return;
        }

        Character character = sadle.GetCharacter();
        if (!character)
        {
            return;
        }

        // Move input is cleared on every call, even while the mount is still sliding to a halt.
        character.SetMoveDir(Vector3.zero);
        character.SetRun(false);

        // Only clear the locomotion animation floats once horizontal movement has nearly stopped.
        Vector3 velocity = character.GetVelocity();
        velocity.y = 0f;
        if (velocity.sqrMagnitude > IdleVelocityThreshold * IdleVelocityThreshold)
        {
            return;
        }

        AnimatorInfo info = GetAnimatorInfo(character);
        if (info == null || !info.Animator)
        {
            return;
        }

        if (info.HasForwardSpeed)
        {
            info.Animator.SetFloat(ForwardSpeedHash, 0f);
        }

        if (info.HasSidewaySpeed)
        {
            info.Animator.SetFloat(SidewaySpeedHash, 0f);
        }
    }

    internal static void ClearFor(Character character)
    {
        if (character)
        {
            Animators.Remove(character.GetInstanceID());
        }
    }

    internal static void Clear()
    {
        Animators.Clear();
    }

    private static AnimatorInfo GetAnimatorInfo(Character character)
    {
        int id = character.GetInstanceID();
        // A destroyed Animator fails Unity's bool test, so it is looked up again and the entry is
        // overwritten.
        if (Animators.TryGetValue(id, out AnimatorInfo cached) && cached.Animator)
        {
            return cached;
        }

        Animator animator = character.GetComponentInChildren<Animator>();
        if (!animator)
        {
            return null;
        }

        bool hasForwardSpeed = false;
        bool hasSidewaySpeed = false;
        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            // Only Float parameters with a matching name hash set a flag. Missing floats are then
            // never written.
            if (parameter.type != AnimatorControllerParameterType.Float)
            {
                continue;
            }

            if (parameter.nameHash == ForwardSpeedHash)
            {
                hasForwardSpeed = true;
            }
            else if (parameter.nameHash == SidewaySpeedHash)
            {
                hasSidewaySpeed = true;
            }
        }

        AnimatorInfo info = new()
        {
            Animator = animator,
            HasForwardSpeed = hasForwardSpeed,
            HasSidewaySpeed = hasSidewaySpeed
        };
        Animators[id] = info;
        return info;
    }
}

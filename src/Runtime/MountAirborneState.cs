/*
 * Keeps a ridden creature from playing ground-running animation while it is in the air. Update,
 * called per creature, acts only when the creature has a rider and is not on the ground. In that
 * case it turns off running and sets the forward_speed and sideway_speed animator floats to zero.
 * OnJump does the same thing at takeoff without those checks. The Animator, and which of the two
 * floats its controller defines, are cached per Unity instance ID and kept until ClearFor or Clear
 * drops them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Runtime;

internal static class MountAirborneState
{
    private sealed class AnimatorInfo
    {
        internal Animator Animator;
        internal bool HasForwardSpeed;
        internal bool HasSidewaySpeed;
    }

    private static readonly int ForwardSpeedHash = Animator.StringToHash("forward_speed");
    private static readonly int SidewaySpeedHash = Animator.StringToHash("sideway_speed");
    /// <summary>
    /// Keyed by GetInstanceID. An entry whose Animator has been destroyed is replaced on its next
    /// lookup.
    /// </summary>
    private static readonly Dictionary<int, AnimatorInfo> Animators = new();

    internal static void Update(Character character)
    {
        if (!character || !character.HaveRider() || character.IsOnGround())
        {
            return;
        }

        SuppressGroundLocomotion(character);
    }

    internal static void OnJump(Character character)
    {
        if (!character)
        {
            return;
        }

        // OnJump skips the rider and ground checks, so locomotion is cleared at takeoff even while
        // the creature still counts as grounded.
        SuppressGroundLocomotion(character);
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

    private static void SuppressGroundLocomotion(Character character)
    {
        character.SetRun(false);

        AnimatorInfo info = GetAnimatorInfo(character);
        if (info == null || !info.Animator)
        {
            return;
        }

        // Floats are written only when the controller defines them, which avoids Unity's
        // missing-parameter warnings on creatures whose controllers lack them.
        if (info.HasForwardSpeed)
        {
            info.Animator.SetFloat(ForwardSpeedHash, 0f);
        }

        if (info.HasSidewaySpeed)
        {
            info.Animator.SetFloat(SidewaySpeedHash, 0f);
        }
    }

    private static AnimatorInfo GetAnimatorInfo(Character character)
    {
        int id = character.GetInstanceID();
        // Unity's overloaded bool test fails for a destroyed Animator, so a stale cache entry
        // falls through to a fresh lookup.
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

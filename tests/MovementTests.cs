/*
 * Tests of the ridden creature's movement: direct input, steering, speed multipliers, stamina,
 * jumping, the airborne state and the idle state.
 */
using UnityEngine;
using Xunit;

namespace TameRidingOverhaul.Tests;

public sealed class MovementTests : RideFixture
{
    [Fact]
    public void ForwardDrivesReleaseStopsAndBackwardTurnsAroundOnce()
    {
        Ride();
        Frames(10, "Forward");
        Assert.Equal(Sadle.Speed.Walk, Saddle.m_speed);
        Assert.True(Creature.GetVelocity().z > 0f);
        Frames(1, "Forward", "Run");
        Assert.True(Creature.IsRunning());

        Frames(2);
        Assert.Equal(Sadle.Speed.Stop, Saddle.m_speed);
        Assert.Equal(Vector3.zero, Creature.GetVelocity());

        Frames(10, "Backward");
        Assert.Equal(180f, Yaw, 0.01f);
        Assert.Equal(Vector3.zero, Creature.GetVelocity());
    }

    [Fact]
    public void SteeringTurnsAtTheSetRateWrapsAndDoesNotStrafe()
    {
        Creature.transform.rotation = Quaternion.Euler(0f, 350f, 0f);
        Ride();
        Frames(10, "Right");
        Assert.Equal(22f, Yaw, 0.01f);

        Frames(5, "Forward", "Left");
        Assert.Equal(Creature.transform.forward, Creature.GetMoveDir());
    }

    [Fact]
    public void MultipliersScaleOnceARideAndAreRestoredAtItsEnd()
    {
        Ride();
        Frames(20, "Forward");
        Assert.Equal(4f * 1.35f, Creature.m_speed, 0.001f);
        Assert.Equal(8f * 1.7f, Creature.m_runSpeed, 0.001f);
        Assert.Equal(2f, Creature.m_acceleration, 0.001f);
        Assert.Equal(120f * 2.5f, Creature.m_turnSpeed, 0.001f);
        Assert.Equal(2f * 1.35f, Creature.m_swimSpeed, 0.001f);

        Player.StopDoodadControl();
        Assert.Equal(4f, Creature.m_speed);
        Assert.Equal(8f, Creature.m_runSpeed);
        Assert.Equal(1f, Creature.m_acceleration);
        Assert.Equal(120f, Creature.m_turnSpeed);
        Assert.Equal(2f, Creature.m_swimSpeed);
    }

    [Fact]
    public void SprintDrainsAndRegenerationWaitsForItsDelay()
    {
        Ride();
        Frames(1, "Forward", "Run");
        Assert.Equal(100f - 8f * 0.02f, Saddle.GetStamina(), 0.0001f);

        Frames(36, "Forward");
        Assert.Equal(100f - 8f * 0.02f, Saddle.GetStamina(), 0.0001f);
        Frames(2, "Forward");
        Assert.True(Saddle.GetStamina() > 100f - 8f * 0.02f);
        Frames(20, "Forward");
        Assert.Equal(100f, Saddle.GetStamina());
    }

    [Fact]
    public void SprintIsRefusedAtTheMinimumAndAnAttackAllowedAtItsCost()
    {
        Ride();
        Saddle.SetStamina(1f);
        Frames(1, "Forward", "Run");
        Assert.False(Creature.IsRunning());

        Saddle.SetStamina(10f);
        Frames(1, "Forward", "Attack");
        Assert.True(Creature.InAttack());
        Assert.Equal(0f, Saddle.GetStamina(), 0.0001f);
    }

    [Fact]
    public void JumpUsesScaledForcesRestoresThemAndKeepsItsCooldown()
    {
        Setting<float>("Jump", "JumpForceMultiplier").Value = 1.5f;
        Setting<float>("Jump", "JumpForwardMultiplier").Value = 2f;
        Setting<float>("Jump", "CooldownSeconds").Value = 5f;
        Creature.m_jumpForceForward = 2f;
        Ride();
        Frames(1);
        Press("Jump");
        Player.Update();
        Assert.Equal(new Vector3(0f, 15f, 4f), Creature.GetVelocity());
        Assert.Equal(10f, Creature.m_jumpForce);
        Assert.Equal(2f, Creature.m_jumpForceForward);

        Frames(100);
        Assert.True(Creature.IsOnGround());
        Frames(1, "Jump");
        Assert.True(Creature.IsOnGround());
    }

    [Fact]
    public void InTheAirTheCreatureIsNotRunningAndItsLocomotionFloatsAreZero()
    {
        Ride();
        Frames(20, "Forward", "Run");
        Assert.True(Animator.GetFloat("forward_speed") > 1f);

        Press("Forward", "Run", "Jump");
        Player.Update();
        Assert.False(Creature.IsRunning());
        Assert.Equal(0f, Animator.GetFloat("forward_speed"));
        ZInput.Update();
        Frames(10, "Forward", "Run");
        Assert.False(Creature.IsOnGround());
        Assert.False(Creature.IsRunning());
        Assert.Equal(0f, Animator.GetFloat("forward_speed"));
        Assert.Equal(0f, Animator.GetFloat("sideway_speed"));
    }

    [Fact]
    public void AStoppedCreatureIdles()
    {
        Ride();
        Frames(20, "Forward", "Run");
        Frames(2);
        Assert.Equal(Vector3.zero, Creature.GetMoveDir());
        Assert.False(Creature.IsRunning());
        Assert.Equal(0f, Animator.GetFloat("forward_speed"));
        Assert.Equal(0f, Animator.GetFloat("sideway_speed"));
    }
}

/*
 * Tests of the plugin's load and unload, the config file, ride tracking and the input it takes
 * from the player while riding.
 */
using System.IO;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace TameRidingOverhaul.Tests;

public sealed class PluginTests : RideFixture
{
    [Fact]
    public void LoadWritesDefaultsReadsSavedValuesAndRefreshesOnEdit()
    {
        string text = File.ReadAllText(ConfigPath);
        Assert.Contains("## Multiplier applied to normal mounted movement speed.", text);
        Assert.Contains("MoveSpeedMultiplier = 1.35", text);

        Ride();
        Frames(1);
        Assert.Equal(4f * 1.35f, Creature.m_speed, 0.001f);

        Setting<float>("Movement", "MoveSpeedMultiplier").Value = 2f;
        Assert.Equal(4f, Creature.m_speed);
        Frames(1);
        Assert.Equal(8f, Creature.m_speed);

        Object.Destroy(Host);
        Load();
        Assert.Equal(2f, Setting<float>("Movement", "MoveSpeedMultiplier").Value);
    }

    private sealed class Cart : MonoBehaviour, IDoodadController
    {
        public Component GetControlledComponent() => this;
        public void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block) { }
        public void OnUseStart(Player player) { }
        public void OnUseStop(Player player) { }
    }

    [Fact]
    public void OnlyTheLocalPlayerOnASaddleBeginsARide()
    {
        Setting<bool>("General", "DebugLogging").Value = true;
        Player other = Make("Other").AddComponent<Player>();
        other.StartDoodadControl(Saddle);
        Player.StartDoodadControl(Make("Cart").AddComponent<Cart>());
        Assert.DoesNotContain("Started mount control", Log.ToString());
        other.StopDoodadControl();

        Ride();
        Assert.Contains("Started mount control: Wolf", Log.ToString());
        Frames(1);
        Player.StopDoodadControl();
        Assert.Equal(4f, Creature.m_speed);
        Assert.Equal(120f, Creature.m_turnSpeed);
    }

    [Fact]
    public void RidingKeepsAttackBlockAndJumpFromThePlayer()
    {
        Player.m_unarmedWeapon = Weapon("Unarmed", "punch", "kick").GetComponent<ItemDrop>();
        Ride();
        Frames(1, "Attack", "Block", "Jump");
        Assert.False(Player.InAttack());
        Assert.False(Player.m_blocking);
        Assert.Equal(0f, Player.GetVelocity().y);

        Setting<bool>("Combat", "Enabled").Value = false;
        Frames(1);
        Frames(1, "Attack", "Block");
        Assert.True(Player.InAttack());
        Assert.True(Player.m_blocking);
    }

    [Fact]
    public void DisablingTheModRestoresTheCreatureAndHandsInputBack()
    {
        Ride();
        Frames(1, "Forward");
        Setting<bool>("General", "Enabled").Value = false;
        Assert.Equal(4f, Creature.m_speed);

        Frames(1);
        Assert.Equal(Sadle.Speed.Walk, Saddle.m_speed);
        Assert.Equal(4f, Creature.m_speed);
    }

    [Fact]
    public void UnloadRemovesThePatchesAndRestoresTheCreature()
    {
        Player.m_unarmedWeapon = Weapon("Unarmed", "punch", "kick").GetComponent<ItemDrop>();
        Ride();
        Frames(1, "Forward");
        Object.Destroy(Host);

        Assert.False(Harmony.HasAnyPatches(Galtezo.TameRidingOverhaul.TameRidingOverhaulPlugin.PluginGuid));
        Assert.Equal(4f, Creature.m_speed);
        Assert.Equal(1f, Creature.m_acceleration);
        Player.SetControls(Vector3.zero, true, true, false, false, false, false, false, false, false);
        Assert.True(Player.InAttack());
    }
}

/*
 * Test fixture: loads the plugin as BepInEx does, in a new working folder so that its config file
 * is new, and sets up the local player and a tamed level-3 creature with a saddle on the stand-ins
 * of stubs/. Frames runs what the host runs each frame. Dispose destroys the plugin first, so its
 * patches are removed, then every object made here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Galtezo.TameRidingOverhaul;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TameRidingOverhaul.Tests;

public abstract class RideFixture : IDisposable
{
    private static readonly string[] Buttons =
        { "Forward", "Backward", "Left", "Right", "Run", "Jump", "Attack", "Block", "SecondaryAttack" };

    private readonly List<GameObject> _objects = new();
    private readonly TextWriter _console = Console.Out;
    private readonly string _folder;

    protected readonly StringWriter Log = new();
    protected readonly Player Player;
    protected readonly Humanoid Creature;
    protected readonly Sadle Saddle;
    protected readonly Animator Animator;
    protected GameObject Host;
    protected TameRidingOverhaulPlugin Plugin;

    protected RideFixture()
    {
        _folder = Directory.CreateTempSubdirectory("ride").FullName;
        Directory.SetCurrentDirectory(_folder);
        Console.SetOut(Log);
        Time.time = 100f;
        Time.deltaTime = Time.fixedDeltaTime = 0.02f;
        Player.m_enableAutoPickup = true;
        Press();
        ZInput.Update();
        Load();

        Player = Make("Player").AddComponent<Player>();
        Player.m_localPlayer = Player;
        GameObject body = Make("Wolf(Clone)", "character");
        Creature = body.AddComponent<Humanoid>();
        Creature.m_level = 3;
        Creature.m_defaultItems = new[] { Weapon("Wolf_bite", "bite", "lunge"), Weapon("Wolf_claw", "claw", "") };
        BoxCollider collider = body.AddComponent<BoxCollider>();
        collider.center = new Vector3(0f, 1f, 0f);
        collider.size = new Vector3(1f, 1.5f, 2f);
        Animator = body.AddComponent<Animator>();
        Animator.AddParameter("forward_speed", AnimatorControllerParameterType.Float);
        Animator.AddParameter("sideway_speed", AnimatorControllerParameterType.Float);
        GameObject saddle = Make("Saddle");
        saddle.transform.SetParent(body.transform);
        Saddle = saddle.AddComponent<Sadle>();
    }

    protected string ConfigPath => Path.Combine(_folder, "BepInEx", "config", TameRidingOverhaulPlugin.PluginGuid + ".cfg");

    protected void Load()
    {
        Host = Make("BepInEx_Manager");
        Plugin = Host.AddComponent<TameRidingOverhaulPlugin>();
    }

    protected ConfigEntry<T> Setting<T>(string section, string key) => Plugin.Config.Bind(section, key, default(T), "");

    protected GameObject Make(string name, string layer = "Default")
    {
        GameObject gameObject = new(name) { layer = LayerMask.NameToLayer(layer) };
        _objects.Add(gameObject);
        return gameObject;
    }

    protected GameObject Weapon(string name, string attack, string secondaryAttack)
    {
        GameObject prefab = Make(name);
        prefab.AddComponent<ItemDrop>().m_itemData.m_shared = new ItemDrop.SharedData
        {
            m_name = name,
            m_attackAnimation = attack,
            m_secondaryAttackAnimation = secondaryAttack
        };
        return prefab;
    }

    protected void Ride() => Player.StartDoodadControl(Saddle);

    /// <summary>Holds exactly the given buttons and runs the host's frames.</summary>
    protected void Frames(int count, params string[] held)
    {
        Press(held);
        for (int i = 0; i < count; i++)
        {
            Player.Update();
            Creature.FixedUpdate();
            Saddle.FixedUpdate();
            ZInput.Update();
            Time.time += Time.fixedDeltaTime;
        }
    }

    protected static void Press(params string[] held)
    {
        foreach (string button in Buttons)
        {
            ZInput.SetButton(button, held.Contains(button));
        }
    }

    protected float Yaw => Creature.transform.eulerAngles.y;

    public void Dispose()
    {
        UnityEngine.Object.Destroy(Host);
        Player.m_localPlayer = null;
        _objects.ForEach(UnityEngine.Object.Destroy);
        Console.SetOut(_console);
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(_folder, true);
    }
}

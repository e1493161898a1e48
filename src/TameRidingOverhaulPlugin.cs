/*
 * Plugin entry point. On Awake it publishes the BepInEx logger through the static Log property,
 * binds the configuration and its refresh handlers, and then applies the Harmony patches declared
 * in this assembly. On destroy it removes those patches and calls the clear or reset method of
 * each runtime class, so no static per-mount state outlives the plugin.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Galtezo.TameRidingOverhaul.Config;
using Galtezo.TameRidingOverhaul.Runtime;

namespace Galtezo.TameRidingOverhaul;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public sealed class TameRidingOverhaulPlugin : BaseUnityPlugin
{
    public const string PluginGuid = "uk.galtezo.valheim.tameridingoverhaul";
    public const string PluginName = "TameRidingOverhaul";
    public const string PluginVersion = "0.1.13";

    private Harmony _harmony;

    internal static BepInEx.Logging.ManualLogSource Log { get; private set; }

    private void Awake()
    {
        // Log is assigned before configuration binding and patching, so anything those steps
        // trigger can already use it.
        Log = Logger;
        ModConfig.Bind(Config);
        ModConfig.RegisterRuntimeRefreshHandlers();

        _harmony = new Harmony(PluginGuid);
        _harmony.PatchAll();

        Logger.LogInfo($"{PluginName} {PluginVersion} loaded.");
    }

    private void OnDestroy()
    {
        // The null-conditional covers Awake having failed before the Harmony instance was created.
        _harmony?.UnpatchAll(PluginGuid);
        MountRuntime.Clear();
        MountMovement.RestoreAll();
        MountDirectInput.Reset();
        MountSteering.Clear();
        TrampleSystem.Clear();
        MountLevelMonitor.Clear();
        MountCombat.ClearAll();
        MountedAutoPickup.Reset();
        MountIdleState.Clear();
        MountAirborneState.Clear();
    }
}

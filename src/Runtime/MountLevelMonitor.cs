/*
 * Watches ridden mounts for level changes made by other code. Update records the first level seen
 * for each instance ID, and later updates the stored value whenever GetLevel differs, logging the
 * change when debug logging is on. The stored level is dropped when the ride ends, so a change made
 * while the mount was unridden is not reported; the next ride starts from a new baseline.
 */
using System.Collections.Generic;
using UnityEngine;
using Galtezo.TameRidingOverhaul.Config;

namespace Galtezo.TameRidingOverhaul.Runtime;

internal static class MountLevelMonitor
{
    private static readonly Dictionary<int, int> LastLevel = new();

    internal static void Update(Character mount)
    {
        if (!mount || !mount.HaveRider())
        {
            return;
        }

        int id = mount.GetInstanceID();
        int level = mount.GetLevel();
        // The first observation only sets a baseline and logs nothing.
        if (!LastLevel.TryGetValue(id, out int previous))
        {
            LastLevel[id] = level;
            return;
        }

        if (previous == level)
        {
            return;
        }

        if (ModConfig.DebugLogging.Value)
        {
            string prefab = Utils.GetPrefabName(mount.gameObject);
            TameRidingOverhaulPlugin.Log.LogDebug(
                $"Observed external mount level change for {prefab}: {previous} -> {level}. " +
                "TameRidingOverhaul only reads GetLevel() and never calls SetLevel().");
        }

        // The stored level is updated even when logging is off, so each change is reported once.
        LastLevel[id] = level;
    }

    internal static void ClearFor(Character mount)
    {
        if (mount)
        {
            LastLevel.Remove(mount.GetInstanceID());
        }
    }

    internal static void Clear()
    {
        LastLevel.Clear();
    }
}

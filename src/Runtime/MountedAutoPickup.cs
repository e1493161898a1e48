/*
 * Picks up dropped items around the local player's mount, reusing the game's own auto-pickup
 * switch, range and layer mask, which are read from Player by reflection. Tick is throttled by a
 * scan interval. It scales the range by a config multiplier, finds colliders in a sphere just
 * above the mount, maps them to ItemDrops, filters them and calls Player.Pickup. The collider
 * buffer and seen-ID set are static scratch space shared by every call, and they are emptied after
 * each scan.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Galtezo.TameRidingOverhaul.Config;

namespace Galtezo.TameRidingOverhaul.Runtime;

internal static class MountedAutoPickup
{
    /// <summary>
    /// Used when the range field cannot be read or holds a non-positive value.
    /// </summary>
    private const float DefaultPickupRange = 2f;
    private const int ColliderBufferSize = 128;

    /// <summary>
    /// Reused on every scan to avoid allocating. Its size caps the non-allocating query.
    /// </summary>
    private static readonly Collider[] ColliderBuffer = new Collider[ColliderBufferSize];
    /// <summary>
    /// Several colliders can belong to one drop, so each drop is handled once per scan.
    /// </summary>
    private static readonly HashSet<int> SeenItems = new();

    /// <summary>
    /// The enable flag is read as a static field, with GetValue(null). Range and mask are read from
    /// the player instance.
    /// </summary>
    private static readonly FieldInfo EnableAutoPickupField = AccessTools.Field(typeof(Player), "m_enableAutoPickup");
    private static readonly FieldInfo AutoPickupRangeField = AccessTools.Field(typeof(Player), "m_autoPickupRange");
    private static readonly FieldInfo AutoPickupMaskField = AccessTools.Field(typeof(Player), "m_autoPickupMask");

    /// <summary>
    /// A single timer shared by all players and mounts.
    /// </summary>
    private static float _nextScanAt;
    private static bool _warnedMissingFields;

    internal static void Tick(Player player, Humanoid mount)
    {
        // When any gate fails, the method returns without scanning or advancing the timer.
        if (!ModConfig.MountedAutoPickupEnabled.Value ||
            !player ||
            player != Player.m_localPlayer ||
            !mount ||
            player.IsTeleporting() ||
            !IsVanillaAutoPickupEnabled())
        {
            return;
        }

        if (Time.time < _nextScanAt)
        {
            return;
        }

        // The interval has a 0.02-second floor. A configured interval of 0 scans at most every
        // 0.02 seconds.
        _nextScanAt = Time.time + Mathf.Max(0.02f, ModConfig.MountedAutoPickupScanInterval.Value);

        float vanillaRange = GetPickupRange(player);
        // Example: a vanilla range of 2 with a multiplier of 1.5 gives 3. A multiplier of 0 is
        // raised to 0.1, giving 0.2. The result never falls below 0.1.
        float range = Mathf.Max(
            0.1f,
            vanillaRange * Mathf.Max(0.1f, ModConfig.MountedAutoPickupRangeMultiplier.Value));
        int mask = GetPickupMask(player);
        // A zero mask can only come from the fallback when no "item" layer exists. Scanning with
        // it would find nothing.
        if (mask == 0)
        {
            WarnMissingFieldsOnce();
            return;
        }

        // The sphere is centred 0.75 units above the mount's origin.
        Vector3 center = mount.transform.position + Vector3.up * 0.75f;
        Inventory inventory = player.GetInventory();

        SeenItems.Clear();
        int count = Physics.OverlapSphereNonAlloc(center, range, ColliderBuffer, mask);
        Collider[] colliders = ColliderBuffer;
        if (count >= ColliderBuffer.Length)
        {
            // The buffer is full; query again with an exact allocation so no drops are missed.
            colliders = Physics.OverlapSphere(center, range, mask);
            count = colliders.Length;
        }

        try
        {
            for (int i = 0; i < count; i++)
            {
                Collider collider = colliders[i];
                if (!collider || !TryGetItemDrop(collider, out ItemDrop itemDrop))
                {
                    continue;
                }

                int itemId = itemDrop.GetInstanceID();
                if (!SeenItems.Add(itemId) || !CanAutoPickup(player, itemDrop))
                {
                    continue;
                }

                // A drop that cannot be picked up yet gets a RequestOwn call and is retried on a
                // later scan.
                if (!itemDrop.CanPickup(true))
                {
                    itemDrop.RequestOwn();
                    continue;
                }

                if (itemDrop.InTar())
                {
                    continue;
                }

                // Load runs before m_itemData is used by the space and weight checks.
                itemDrop.Load();
                if (!inventory.CanAddItem(itemDrop.m_itemData, -1))
                {
                    continue;
                }

                float itemWeight = itemDrop.m_itemData.GetWeight(-1);
                // Example: a total weight of 290 plus a 15-weight item against a maximum of 300
                // gives 305, so the item is left.
                if (inventory.GetTotalWeight() + itemWeight > player.GetMaxCarryWeight())
                {
                    continue;
                }

                player.Pickup(itemDrop.gameObject, true, true);
            }
        }
        finally
        {
            // Only the used part of the static buffer is cleared, so no collider references
            // linger. The exact-size array from OverlapSphere is simply discarded.
            if (colliders == ColliderBuffer)
            {
                Array.Clear(ColliderBuffer, 0, Math.Min(count, ColliderBuffer.Length));
            }

            // Clearing in finally keeps IDs from carrying over even if a pickup throws.
            SeenItems.Clear();
        }
    }

    internal static void Reset()
    {
        _nextScanAt = 0f;
        SeenItems.Clear();
        Array.Clear(ColliderBuffer, 0, ColliderBuffer.Length);
    }

    private static bool CanAutoPickup(Player player, ItemDrop itemDrop)
    {
        if (!itemDrop || !itemDrop.m_autoPickup || itemDrop.IsPiece())
        {
            return false;
        }

        string sharedName = itemDrop.m_itemData?.m_shared?.m_name ?? string.Empty;
        // Items with an empty shared name are refused, as are items whose name is a unique key the
        // player already holds.
        if (string.IsNullOrEmpty(sharedName) || player.HaveUniqueKey(sharedName))
        {
            return false;
        }

        ZNetView netView = itemDrop.GetComponent<ZNetView>();
        // A drop without a valid ZNetView is never picked up.
        return netView && netView.IsValid();
    }

    private static bool TryGetItemDrop(Collider collider, out ItemDrop itemDrop)
    {
        itemDrop = null;
        // Colliders without an attached Rigidbody are ignored.
        Rigidbody rigidbody = collider.attachedRigidbody;
        if (!rigidbody)
        {
            return false;
        }

        ItemDrop direct = rigidbody.GetComponent<ItemDrop>();
        if (direct)
        {
            itemDrop = direct;
            return true;
        }

        // Otherwise the drop may be reached through a FloatingTerrainDummy's parent.
        FloatingTerrainDummy dummy = rigidbody.GetComponent<FloatingTerrainDummy>();
        if (dummy && dummy.m_parent)
        {
            ItemDrop parent = dummy.m_parent.gameObject.GetComponent<ItemDrop>();
            if (parent)
            {
                itemDrop = parent;
                return true;
            }
        }

        return false;
    }

    private static bool IsVanillaAutoPickupEnabled()
    {
        try
        {
            // A missing field, a non-bool value or a failed read all count as disabled, with a
            // one-time warning.
            object value = EnableAutoPickupField?.GetValue(null);
            if (value is bool enabled)
            {
                return enabled;
            }
        }
        catch
        {
            // Fall through to the disabled default.
        }

        WarnMissingFieldsOnce();
        return false;
    }

    private static float GetPickupRange(Player player)
    {
        try
        {
            object value = AutoPickupRangeField?.GetValue(player);
            // A non-positive stored range falls back to 2.
            if (value is float range && range > 0f)
            {
                return range;
            }
        }
        catch
        {
            // Fall through to the local fallback.
        }

        return DefaultPickupRange;
    }

    private static int GetPickupMask(Player player)
    {
        try
        {
            object value = AutoPickupMaskField?.GetValue(player);
            if (value is int mask && mask != 0)
            {
                return mask;
            }
        }
        catch
        {
            // Fall through to the default item layer below.
        }

        // A missing field, or a zero mask, falls back to the "item" layer.
        return LayerMask.GetMask("item");
    }

    private static void WarnMissingFieldsOnce()
    {
        // The flag is set only when a warning is actually written. If debug logging was off the
        // first time, a later call with it on can still warn.
        if (_warnedMissingFields || !ModConfig.DebugLogging.Value)
        {
            return;
        }

        _warnedMissingFields = true;
        TameRidingOverhaulPlugin.Log.LogWarning(
            "Mounted auto-pickup could not resolve one or more vanilla pickup fields; fallback values are being used where possible.");
    }
}

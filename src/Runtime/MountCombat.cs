/*
 * Lets a rider trigger up to three attacks using items the mount itself carries or has by default.
 * TryAttack checks, in order, the config switch, the slot range, that no attack is running, the
 * per-slot level requirement, that a candidate exists for the slot, and stamina via MountStamina.
 * It then equips the candidate's item, starts the attack and records the weapon swap in
 * ActiveAttacks. Update, called repeatedly, restores the earlier weapon once the mount is no
 * longer attacking and removes the record. ClearFor restores and forgets at once, while ClearAll
 * only discards the records.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Galtezo.TameRidingOverhaul.Config;

namespace Galtezo.TameRidingOverhaul.Runtime;

internal static class MountCombat
{
    /// <summary>
    /// PreviousWeapon is what the mount held before the swap, or null if nothing. AttackWeapon is
    /// the item equipped for the attack. RestoreWeapon compares both against the current weapon.
    /// </summary>
    private sealed class ActiveAttackState
    {
        internal ItemDrop.ItemData PreviousWeapon;
        internal ItemDrop.ItemData AttackWeapon;
    }

    /// <summary>
    /// One usable attack. The same item can yield two candidates, one primary and one secondary.
    /// Name is used only in log messages.
    /// </summary>
    private readonly struct AttackCandidate
    {
        internal AttackCandidate(ItemDrop.ItemData item, bool secondary, string name)
        {
            Item = item;
            Secondary = secondary;
            Name = name;
        }

        internal ItemDrop.ItemData Item { get; }
        internal bool Secondary { get; }
        internal string Name { get; }
    }

    /// <summary>
    /// At most one entry per mount instance ID. An entry means a weapon swap is still waiting to be
    /// undone.
    /// </summary>
    private static readonly Dictionary<int, ActiveAttackState> ActiveAttacks = new();

    internal static void Update(Humanoid mount)
    {
        if (!mount)
        {
            return;
        }

        int id = mount.GetInstanceID();
        if (!ActiveAttacks.TryGetValue(id, out ActiveAttackState state))
        {
            return;
        }

        // While the attack animation is still running, the swapped weapon stays equipped.
        if (mount.InAttack())
        {
            return;
        }

        RestoreWeapon(mount, state);
        ActiveAttacks.Remove(id);
    }

    internal static bool TryAttack(Humanoid mount, Sadle sadle, int slot)
    {
        // Slot 0 is primary, 1 is secondary and 2 is special. Any other value is rejected.
        if (!ModConfig.CombatEnabled.Value || !mount || slot is < MountAttackKind.Primary or > MountAttackKind.Special)
        {
            return false;
        }

        // A finished attack's record is flushed first, so it does not block this new attack in the
        // check below.
        Update(mount);
        if (mount.InAttack() || ActiveAttacks.ContainsKey(mount.GetInstanceID()))
        {
            return false;
        }

        int requiredLevel = slot switch
        {
            MountAttackKind.Primary => ModConfig.PrimaryAttackRequiredLevel.Value,
            MountAttackKind.Secondary => ModConfig.SecondaryAttackRequiredLevel.Value,
            _ => ModConfig.SpecialAttackRequiredLevel.Value
        };

        // Example: slot 2 with a special requirement of 5 on a level-3 mount is refused here,
        // before any candidates are collected.
        int level = mount.GetLevel();
        if (level < requiredLevel)
        {
            if (ModConfig.DebugLogging.Value)
            {
                TameRidingOverhaulPlugin.Log.LogDebug(
                    $"Mount attack slot {slot + 1} locked: level {level}, requires {requiredLevel}.");
            }
            return false;
        }

        // The slot indexes the collected list directly. A mount whose only item has both a primary
        // and a secondary attack yields two candidates, so slot 2 is unavailable.
        List<AttackCandidate> candidates = CollectAttacks(mount);
        if (slot >= candidates.Count)
        {
            if (ModConfig.DebugLogging.Value)
            {
                string prefab = Utils.GetPrefabName(mount.gameObject);
                TameRidingOverhaulPlugin.Log.LogDebug(
                    $"{prefab} has only {candidates.Count} usable runtime attack(s); slot {slot + 1} unavailable.");
            }
            return false;
        }

        // Stamina is checked before any equipment change, so a refusal leaves the mount's weapon
        // untouched. The returned cost is spent only after the attack starts.
        if (!MountStamina.CanAffordAttack(sadle, slot, out float cost))
        {
            if (ModConfig.DebugLogging.Value)
            {
                TameRidingOverhaulPlugin.Log.LogDebug(
                    $"Mount attack slot {slot + 1} blocked: insufficient stamina for cost {cost:F1}.");
            }
            return false;
        }

        AttackCandidate candidate = candidates[slot];
        // The current weapon is captured before equipping, so it can be put back afterwards.
        ItemDrop.ItemData previous = mount.GetCurrentWeapon();
        if (!EquipAttackWeapon(mount, candidate.Item))
        {
            if (ModConfig.DebugLogging.Value)
            {
                TameRidingOverhaulPlugin.Log.LogWarning(
                    $"Could not equip mount attack item {candidate.Name}; attack was not started.");
            }
            return false;
        }

        if (!mount.StartAttack(null, candidate.Secondary))
        {
            // If the attack did not start, the swap is undone immediately through a temporary
            // state, and no record is kept.
            RestoreWeapon(mount, new ActiveAttackState { PreviousWeapon = previous, AttackWeapon = candidate.Item });
            return false;
        }

        ActiveAttacks[mount.GetInstanceID()] = new ActiveAttackState
        {
            PreviousWeapon = previous,
            AttackWeapon = candidate.Item
        };

        // Stamina is spent only once an attack has actually begun.
        MountStamina.SpendAttack(sadle, cost);

        if (ModConfig.DebugLogging.Value)
        {
            TameRidingOverhaulPlugin.Log.LogDebug(
                $"Mount attack {slot + 1}: {candidate.Name}, level={level}, secondary={candidate.Secondary}, stamina={cost:F1}.");
        }

        return true;
    }

    internal static void ClearFor(Humanoid mount)
    {
        if (!mount)
        {
            return;
        }

        int id = mount.GetInstanceID();
        if (ActiveAttacks.TryGetValue(id, out ActiveAttackState state))
        {
            // The weapon is restored before the record is dropped, unlike ClearAll, which leaves
            // the equipment as it is.
            RestoreWeapon(mount, state);
            ActiveAttacks.Remove(id);
        }
    }

    internal static void ClearAll()
    {
        ActiveAttacks.Clear();
    }

    /// <summary>
    /// Candidates are gathered in a fixed order and capped at three: inventory items as GetAllItems
    /// returns them, then the current weapon, then the ItemData of each default-item prefab. The
    /// seen set keeps an item that appears in more than one source from being added twice.
    /// </summary>
    private static List<AttackCandidate> CollectAttacks(Humanoid mount)
    {
        List<AttackCandidate> result = new(3);
        HashSet<ItemDrop.ItemData> seen = new();

        Inventory inventory = mount.GetInventory();
        if (inventory != null)
        {
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                AddItemAttacks(item, result, seen);
                if (result.Count >= 3)
                {
                    return result;
                }
            }
        }

        ItemDrop.ItemData weapon = mount.GetCurrentWeapon();
        if (weapon != null)
        {
            AddItemAttacks(weapon, result, seen);
        }

        if (result.Count < 3 && mount.m_defaultItems != null)
        {
            foreach (GameObject prefab in mount.m_defaultItems)
            {
                if (!prefab)
                {
                    continue;
                }

                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                if (!drop || drop.m_itemData == null)
                {
                    continue;
                }

                AddItemAttacks(drop.m_itemData, result, seen);
                if (result.Count >= 3)
                {
                    break;
                }
            }
        }

        return result;
    }

    private static void AddItemAttacks(
        ItemDrop.ItemData item,
        List<AttackCandidate> result,
        HashSet<ItemDrop.ItemData> seen)
    {
        // The null check runs before seen.Add, so a null item is never inserted into the set.
        if (item == null || result.Count >= 3 || !seen.Add(item))
        {
            return;
        }

        // The drop prefab's name is used when the item has one; otherwise the shared item name is
        // used.
        string name = item.m_dropPrefab ? Utils.GetPrefabName(item.m_dropPrefab) : item.m_shared.m_name;
        if (item.HavePrimaryAttack() && result.Count < 3)
        {
            result.Add(new AttackCandidate(item, false, name));
        }

        // Count is rechecked because the primary attack may have filled the third place. Example:
        // with two candidates already collected, an item with both attacks contributes only its
        // primary.
        if (item.HaveSecondaryAttack() && result.Count < 3)
        {
            result.Add(new AttackCandidate(item, true, name + " (secondary)"));
        }
    }

    private static bool EquipAttackWeapon(Humanoid mount, ItemDrop.ItemData item)
    {
        // Already holding the item counts as success, without equipping it again.
        if (mount.GetCurrentWeapon() == item)
        {
            return true;
        }

        // The unarmed weapon is not equipped through EquipItem. Instead the held item is removed,
        // and an empty hand is treated as success.
        if (mount.m_unarmedWeapon && item == mount.m_unarmedWeapon.m_itemData)
        {
            ItemDrop.ItemData current = mount.GetCurrentWeapon();
            if (current != null)
            {
                mount.UnequipItem(current, false);
            }

            return mount.GetCurrentWeapon() == item || mount.GetCurrentWeapon() == null;
        }

        // Any other item succeeds only if EquipItem reports success.
        return mount.EquipItem(item, false);
    }

    private static void RestoreWeapon(Humanoid mount, ActiveAttackState state)
    {
        if (!mount)
        {
            return;
        }

        ItemDrop.ItemData current = mount.GetCurrentWeapon();
        if (state.AttackWeapon != null && current != null && current != state.AttackWeapon)
        {
            // The weapon changed mid-attack; leave the current choice in place.
            return;
        }

        // With a recorded previous weapon, it is re-equipped if it is not already held. With none,
        // whatever is held is unequipped, returning the mount to empty hands.
        if (state.PreviousWeapon != null)
        {
            if (current != state.PreviousWeapon)
            {
                mount.EquipItem(state.PreviousWeapon, false);
            }
        }
        else if (current != null)
        {
            mount.UnequipItem(current, false);
        }
    }
}

/*
 * Stand-in of the host (the game's humanoid and player), for running the mod where the game is
 * not. A humanoid carries an inventory, equips one weapon in its right hand, and attacks with the
 * weapon's primary or secondary attack for m_attackDuration seconds. The local player reads its
 * buttons each frame and hands them to SetControls, which starts attacks, blocks and jumps, and
 * passes movement to the doodad it controls, such as a saddle. Pickup moves an item drop into the
 * player's inventory.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : Character
{
    public GameObject[] m_defaultItems;
    public ItemDrop m_unarmedWeapon;
    public float m_attackDuration = 0.5f;

    private readonly Inventory m_inventory = new();
    private ItemDrop.ItemData m_rightItem;
    private float m_attackEnd = float.NegativeInfinity;

    public ItemDrop.ItemData m_currentAttackWeapon;
    public bool m_currentAttackIsSecondary;

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem ?? (m_unarmedWeapon ? m_unarmedWeapon.m_itemData : null);

    /// <summary>Only an item with an attack can be held as a weapon.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !item.HavePrimaryAttack() && !item.HaveSecondaryAttack())
        {
            return false;
        }
        m_rightItem = item;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item != null && m_rightItem == item)
        {
            m_rightItem = null;
        }
    }

    public bool InAttack() => Time.time < m_attackEnd;

    public bool StartAttack(Character target, bool secondaryAttack)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (InAttack() || weapon == null || !(secondaryAttack ? weapon.HaveSecondaryAttack() : weapon.HavePrimaryAttack()))
        {
            return false;
        }
        m_currentAttackWeapon = weapon;
        m_currentAttackIsSecondary = secondaryAttack;
        m_attackEnd = Time.time + m_attackDuration;
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public static bool m_enableAutoPickup = true;

    public float m_autoPickupRange = 2f;
    public int m_autoPickupMask = LayerMask.GetMask("item");
    public float m_maxCarryWeight = 300f;
    public bool m_teleporting;
    public bool m_blocking;
    public readonly HashSet<string> m_uniques = new();

    private IDoodadController m_doodadController;

    public bool IsRiding() => m_doodadController is Sadle sadle && sadle;

    public bool IsTeleporting() => m_teleporting;

    public bool HaveUniqueKey(string name) => m_uniques.Contains(name);

    public float GetMaxCarryWeight() => m_maxCarryWeight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartDoodadControl(IDoodadController shipControl)
    {
        m_doodadController = shipControl;
        shipControl.OnUseStart(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopDoodadControl()
    {
        m_doodadController?.OnUseStop(this);
        m_doodadController = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
        bool block, bool blockHold, bool jump, bool run, bool autoRun)
    {
        if (attack || secondaryAttack)
        {
            StartAttack(null, secondaryAttack);
        }
        m_blocking = blockHold;
        if (jump)
        {
            Jump();
        }

        if (m_doodadController != null)
        {
            m_doodadController.ApplyControlls(movedir, transform.forward, run, autoRun, blockHold);
        }
        else
        {
            SetMoveDir(movedir);
            SetRun(run);
        }
    }

    /// <summary>The local player reads its buttons once per frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (this != m_localPlayer)
        {
            return;
        }
        Vector3 movedir = new(
            (ZInput.GetButton("Right") ? 1f : 0f) - (ZInput.GetButton("Left") ? 1f : 0f),
            0f,
            (ZInput.GetButton("Forward") ? 1f : 0f) - (ZInput.GetButton("Backward") ? 1f : 0f));
        SetControls(movedir, ZInput.GetButtonDown("Attack"), ZInput.GetButton("Attack"),
            ZInput.GetButtonDown("SecondaryAttack"), ZInput.GetButton("SecondaryAttack"),
            ZInput.GetButtonDown("Block"), ZInput.GetButton("Block"), ZInput.GetButtonDown("Jump"),
            ZInput.GetButton("Run"), false);
    }

    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        ItemDrop drop = go ? go.GetComponent<ItemDrop>() : null;
        if (!drop || !drop.CanPickup(autoPickupDelay) || !GetInventory().AddItem(drop.m_itemData))
        {
            return false;
        }
        Object.Destroy(go);
        return true;
    }
}

/*
 * Stand-in of the host (the game's items), for running the mod where the game is not. An item
 * drop in the world holds its ItemData; the shared data names the item, its weight and its attack
 * animations, and an item has an attack when it names one. An inventory holds up to
 * width × height items.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();
    public bool m_autoPickup = true;
    public bool m_inTar;

    public bool IsPiece() => GetComponent<Piece>();

    /// <summary>Only the owner of the drop's network view may pick it up.</summary>
    public bool CanPickup(bool autoPickupDelay = true)
    {
        ZNetView netView = GetComponent<ZNetView>();
        return netView && netView.IsValid() && netView.IsOwner();
    }

    public void RequestOwn()
    {
        ZNetView netView = GetComponent<ZNetView>();
        if (netView && netView.IsValid())
        {
            netView.ClaimOwnership();
        }
    }

    public bool InTar() => m_inTar;

    /// <summary>The item data is already held in memory.</summary>
    public void Load()
    {
    }

    public class ItemData
    {
        public SharedData m_shared = new();
        public int m_stack = 1;
        public GameObject m_dropPrefab;

        public float GetWeight(int stack = -1) => m_shared.m_weight * (stack < 0 ? m_stack : stack);

        public bool HavePrimaryAttack() => !string.IsNullOrEmpty(m_shared.m_attackAnimation);

        public bool HaveSecondaryAttack() => !string.IsNullOrEmpty(m_shared.m_secondaryAttackAnimation);
    }

    public class SharedData
    {
        public string m_name = "";
        public float m_weight = 1f;
        public string m_attackAnimation = "";
        public string m_secondaryAttackAnimation = "";
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    private readonly int m_width;
    private readonly int m_height;

    public Inventory(int width = 8, int height = 4)
    {
        m_width = width;
        m_height = height;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1) => item != null && m_inventory.Count < m_width * m_height;

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item))
        {
            return false;
        }
        m_inventory.Add(item);
        return true;
    }

    public float GetTotalWeight() => m_inventory.Sum(item => item.GetWeight());
}

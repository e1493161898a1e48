/*
 * Stand-in of the host (the game's input, network views, hits and world objects), for running the
 * mod where the game is not. ZInput holds the buttons the host sets, and a button counts as
 * pressed down in the frame it was set until ZInput.Update ends that frame. A Destructible loses
 * the blunt and chop damage of each hit and is destroyed at zero health. Piece, WearNTear, Plant,
 * TreeBase and TreeLog only mark what an object is.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ZInput
{
    private static readonly HashSet<string> s_held = new();
    private static readonly HashSet<string> s_down = new();

    public static bool GetButton(string name) => s_held.Contains(name);

    public static bool GetButtonDown(string name) => s_down.Contains(name);

    /// <summary>Host side: holds or releases a button.</summary>
    public static void SetButton(string name, bool held)
    {
        if (held && s_held.Add(name))
        {
            s_down.Add(name);
        }
        else if (!held)
        {
            s_held.Remove(name);
        }
    }

    /// <summary>Host side: ends the frame, so pressed buttons no longer count as just pressed.</summary>
    public static void Update() => s_down.Clear();
}

public class ZNetView : MonoBehaviour
{
    public bool m_valid = true;
    public bool m_owner = true;

    public bool IsValid() => m_valid;

    public bool IsOwner() => m_owner;

    public void ClaimOwnership() => m_owner = true;
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_blunt;
        public float m_chop;
    }

    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public Character m_attacker;

    public void SetAttacker(Character attacker) => m_attacker = attacker;
}

public class Destructible : MonoBehaviour
{
    public float m_health = 10f;

    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage.m_blunt + hit.m_damage.m_chop;
        if (m_health <= 0f)
        {
            Object.Destroy(gameObject);
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => gameObject.name.Replace("(Clone)", "").Trim();
}

public class Piece : MonoBehaviour
{
}

public class WearNTear : MonoBehaviour
{
}

public class Plant : MonoBehaviour
{
}

public class TreeBase : MonoBehaviour
{
}

public class TreeLog : MonoBehaviour
{
}

public class FloatingTerrainDummy : MonoBehaviour
{
    public Rigidbody m_parent;
}

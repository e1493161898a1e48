/*
 * Tests of what the ridden creature does to the world around it: level monitoring, trampling and
 * auto-pickup.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace TameRidingOverhaul.Tests;

/// <summary>
/// Each test sets up objects around the ridden creature, mounts it with Ride(), advances frames
/// with Frames() (optionally holding inputs such as "Forward" and "Run") and then checks the
/// world's state. The first test reads Log for level messages. The second places obstacles along
/// the path ahead and checks which lose health and when collisions between them and the creature's
/// collider are ignored or restored. The third places item drops and checks which reach the
/// player's inventory.
/// </summary>
public sealed class WorldTests : RideFixture
{
    [Fact]
    public void ALevelChangeIsLoggedOnceAndTheFirstLevelNot()
    {
        // With DebugLogging on, the first two frames record the starting level, and that must not
        // produce a level-change message.
        Setting<bool>("General", "DebugLogging").Value = true;
        Ride();
        Frames(2);
        Assert.DoesNotContain("level change", Log.ToString());

        // Raising the level from 3 to 4 must give exactly one matching line across three frames,
        // so the change is not repeated every frame.
        Creature.m_level = 4;
        Frames(3);
        Assert.Single(Log.ToString().Split('\n'), line => line.Contains("level change for Wolf: 3 -> 4"));
    }

    /// <summary>
    /// Obstacles sit on the forward axis at distance z, with the collider centre lifted half a
    /// unit. When T is not Destructible, a Destructible is added alongside so that health can be
    /// checked on every obstacle.
    /// </summary>
    private Destructible Obstacle<T>(string name, float z) where T : Component, new()
    {
        GameObject obstacle = Make(name);
        obstacle.transform.position = new Vector3(0f, 0f, z);
        obstacle.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
        obstacle.AddComponent<T>();
        return obstacle.GetComponent<Destructible>() ?? obstacle.AddComponent<Destructible>();
    }

    [Fact]
    public void ABushInReachIsTrampledAndProtectedObjectsAreLeftAlone()
    {
        Setting<bool>("Trampling", "SmallTrees").Value = false;
        Destructible bush = Obstacle<Destructible>("Bush01(Clone)", 4f);
        Destructible[] kept =
        {
            Obstacle<TreeLog>("bush_log", 4.5f),
            Obstacle<Piece>("bush_fence", 5f),
            Obstacle<Character>("bush_boar", 5.5f),
            Obstacle<Destructible>("FirTree_small", 6f),
            Obstacle<Destructible>("bush_big", 6.5f)
        };
        kept[4].GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
        // The bush's huge health keeps it alive after it is damaged, so the test can watch its
        // collision with the creature's body being ignored and later restored.
        Destructible tough = Obstacle<Destructible>("bush_tough", 8f);
        tough.m_health = 1e6f;
        Collider body = Creature.GetCollider();

        Ride();
        Frames(40, "Forward", "Run");
        Assert.False(bush);
        Assert.All(kept, obstacle => Assert.Equal(10f, obstacle.m_health));
        Assert.All(kept, obstacle => Assert.False(Physics.GetIgnoreCollision(body, obstacle.GetComponent<Collider>())));
        Assert.True(tough.m_health < 1e6f);
        Assert.True(Physics.GetIgnoreCollision(body, tough.GetComponent<Collider>()));

        Frames(70, "Forward", "Run");
        Assert.False(Physics.GetIgnoreCollision(body, tough.GetComponent<Collider>()));

        // Moving the bush back in front ignores the collision again, and after the dismount, 70
        // idle frames restore it.
        tough.transform.position = Creature.transform.position + new Vector3(0f, 0f, 2f);
        Frames(10, "Forward", "Run");
        Assert.True(Physics.GetIgnoreCollision(body, tough.GetComponent<Collider>()));
        Player.StopDoodadControl();
        Frames(70);
        Assert.False(Physics.GetIgnoreCollision(body, tough.GetComponent<Collider>()));
    }

    /// <summary>
    /// Drops get a rigidbody, a net view, a 0.3-unit collider, and shared data that sets the name
    /// and weight checked by the pickup test.
    /// </summary>
    private ItemDrop Drop(string name, float weight, Vector3 position)
    {
        GameObject drop = Make(name, "item");
        drop.transform.position = position;
        drop.AddComponent<Rigidbody>();
        drop.AddComponent<ZNetView>();
        drop.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        ItemDrop item = drop.AddComponent<ItemDrop>();
        item.m_itemData.m_shared = new ItemDrop.SharedData { m_name = name, m_weight = weight };
        return item;
    }

    [Fact]
    public void ADropInRangeIsPickedUpUnlessTooHeavyOrAutoPickupIsOff()
    {
        // Only the light drop 1 unit away is picked up in one frame; the 400-weight boulder at the
        // same distance and the light drop 5 units ahead stay in the world.
        ItemDrop berries = Drop("$item_raspberries", 0.1f, new Vector3(1f, 0f, 0f));
        ItemDrop stone = Drop("$item_boulder", 400f, new Vector3(-1f, 0f, 0f));
        ItemDrop far = Drop("$item_far", 0.1f, new Vector3(0f, 0f, 5f));
        Ride();
        Frames(1);
        Assert.False(berries);
        Assert.True(stone);
        Assert.True(far);
        Assert.Equal(new[] { "$item_raspberries" }, Player.GetInventory().GetAllItems().Select(item => item.m_shared.m_name));

        ItemDrop honey = Drop("$item_honey", 0.1f, new Vector3(0f, 0f, 1f));
        // With auto-pickup off, a light drop 1 unit away is still present after ten frames.
        Player.m_enableAutoPickup = false;
        Frames(10);
        Assert.True(honey);
    }
}

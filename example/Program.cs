/*
 * Start example. It does the host's part and no more: it loads the plugin as BepInEx does, sets up
 * the local player, a tamed creature with a saddle, a bush and an item drop on the stand-ins of
 * stubs/, takes control of the saddle and drives frames with buttons held in stages. After each
 * stage it prints the state that the game objects hold, which is what the mod changed.
 */
using System;
using System.Linq;
using Galtezo.TameRidingOverhaul;
using HarmonyLib;
using UnityEngine;

// Stage sets every name in this list on each call. A name that is not passed to Stage is released,
// so a button stays held only if the next stage lists it again.
string[] buttons = { "Forward", "Backward", "Left", "Right", "Run", "Jump", "Attack", "Block", "SecondaryAttack" };

GameObject host = new("BepInEx_Manager");
TameRidingOverhaulPlugin plugin = host.AddComponent<TameRidingOverhaulPlugin>();
Console.WriteLine($"Config file: {plugin.Config.ConfigFilePath}");

Player player = new GameObject("Player").AddComponent<Player>();
// Player.Update returns at once unless the player is m_localPlayer, so this must be set before the
// first Stage.
Player.m_localPlayer = player;

GameObject creatureObject = new("Wolf(Clone)") { layer = LayerMask.NameToLayer("character") };
Humanoid creature = creatureObject.AddComponent<Humanoid>();
creature.m_level = 3;
// The bite has both a primary and a secondary animation. The claw has an empty secondary name, so
// its HaveSecondaryAttack is false, and the stub's StartAttack refuses a secondary attack with it.
creature.m_defaultItems = new[] { Weapon("Wolf_bite", "bite", "lunge"), Weapon("Wolf_claw", "claw", "") };
BoxCollider body = creatureObject.AddComponent<BoxCollider>();
body.center = new Vector3(0f, 1f, 0f);
body.size = new Vector3(1f, 1.5f, 2f);
Animator animator = creatureObject.AddComponent<Animator>();
animator.AddParameter("forward_speed", AnimatorControllerParameterType.Float);
animator.AddParameter("sideway_speed", AnimatorControllerParameterType.Float);
GameObject saddleObject = new("Saddle");
// The saddle is parented under the creature so that Sadle.GetCharacter finds the Humanoid with
// GetComponentInParent, and Character.HaveRider finds the saddle with GetComponentInChildren.
saddleObject.transform.SetParent(creatureObject.transform);
Sadle sadle = saddleObject.AddComponent<Sadle>();

GameObject bush = new("Bush01(Clone)");
// The bush is 10 units ahead along +z, which is where the creature walks once Forward is held.
bush.transform.position = new Vector3(0f, 0f, 10f);
bush.AddComponent<Destructible>();
bush.AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);

GameObject berries = new("Raspberry(Clone)") { layer = LayerMask.NameToLayer("item") };
berries.transform.position = new Vector3(1f, 0f, 20f);
berries.AddComponent<Rigidbody>();
berries.AddComponent<ZNetView>();
// The ZNetView is needed because ItemDrop.CanPickup in the stub is true only when a valid, owning
// ZNetView is on the drop; its fields default to valid and owner.
berries.AddComponent<ItemDrop>().m_itemData.m_shared = new ItemDrop.SharedData { m_name = "$item_raspberries", m_weight = 0.1f };
berries.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);

// This is printed before StartDoodadControl, so it shows the creature's values before riding, for
// comparison with the ridden values and the values after StopDoodadControl.
Console.WriteLine($"Creature before riding: speed={creature.m_speed:F2} runSpeed={creature.m_runSpeed:F2} " +
    $"turnSpeed={creature.m_turnSpeed:F2} acceleration={creature.m_acceleration:F2}");
// OnUseStart stores the player as the saddle's user. From now on, Player.SetControls passes
// movement to Sadle.ApplyControlls instead of moving the player.
player.StartDoodadControl(sadle);

Stage("Forward", 50, "Forward");
Console.WriteLine($"  creature speeds while ridden: speed={creature.m_speed:F2} runSpeed={creature.m_runSpeed:F2} " +
    $"turnSpeed={creature.m_turnSpeed:F2} acceleration={creature.m_acceleration:F2}");
Stage("Forward + Run", 100, "Forward", "Run");
Console.WriteLine($"  bush trampled: {!bush}, item picked up: {!berries}, inventory: " +
    string.Join(", ", player.GetInventory().GetAllItems().Select(item => item.m_shared.m_name)));
Stage("Forward + Right (steer)", 50, "Forward", "Right");
// This stage runs a single frame because Jump is just pressed only in the first frame after it is
// set. SetControls then calls Jump, which does nothing unless the creature is on the ground.
Stage("Forward + Run + Jump", 1, "Forward", "Run", "Jump");
Console.WriteLine($"  jumped: vertical velocity={creature.GetVelocity().y:F2}");
Stage("In the air", 10, "Forward", "Run");
Stage("Landing", 50, "Forward");
foreach (string attack in new[] { "Attack", "Block", "SecondaryAttack" })
{
    // For Block, SetControls starts no attack. It passes blockHold to the saddle, and block takes
    // precedence over Forward in ApplyControlls, so the saddle's speed becomes Stop.
    Stage($"Forward + {attack}", 1, "Forward", attack);
    Console.WriteLine($"  attack started: {creature.InAttack()}, weapon={creature.m_currentAttackWeapon?.m_shared.m_name}, " +
        $"secondary={creature.m_currentAttackIsSecondary}, current weapon={creature.GetCurrentWeapon()?.m_shared.m_name ?? "none"}");
    // 30 frames of 0.02 s is 0.6 s, which is longer than the stub's default m_attackDuration of
    // 0.5 s, so InAttack is false by the end.
    Stage("Forward", 30, "Forward");
    Console.WriteLine($"  attack over: current weapon={creature.GetCurrentWeapon()?.m_shared.m_name ?? "none"}");
}
Stage("Backward (turn around)", 5, "Backward");
// With nothing held, ApplyControlls leaves the saddle's speed unchanged, so the Stop set by
// Backward carries over.
Stage("All released (stop)", 50);

// OnUseStop clears the saddle's user, so a later Sadle.FixedUpdate would set its speed to Stop and
// leave the creature's move direction alone.
player.StopDoodadControl();
Console.WriteLine($"After StopDoodadControl: speed={creature.m_speed:F2} runSpeed={creature.m_runSpeed:F2} " +
    $"turnSpeed={creature.m_turnSpeed:F2} acceleration={creature.m_acceleration:F2}");
// Harmony.HasAnyPatches reports whether any patch registered under the plugin's GUID remains.
UnityEngine.Object.Destroy(host);
Console.WriteLine($"After the plugin's OnDestroy: patches left={Harmony.HasAnyPatches(TameRidingOverhaulPlugin.PluginGuid)}, " +
    $"speed={creature.m_speed:F2} runSpeed={creature.m_runSpeed:F2}");

// Each frame runs in a fixed order: input, then creature physics, then the saddle, then the end of
// the frame, then the clock. Because the creature moves before the saddle hands it a new
// direction, input takes effect one frame late. The printed duration is frames times
// fixedDeltaTime; for example, 50 frames gives 1.00 s.
void Stage(string title, int frames, params string[] held)
{
    foreach (string button in buttons)
    {
        ZInput.SetButton(button, held.Contains(button));
    }
    for (int i = 0; i < frames; i++)
    {
        player.Update();
        creature.FixedUpdate();
        sadle.FixedUpdate();
        // This must run after player.Update so that a newly set button reads as just pressed in
        // exactly one frame.
        ZInput.Update();
        // Humanoid.InAttack compares against Time.time, so attacks end only because of this
        // advance.
        Time.time += Time.fixedDeltaTime;
    }
    Console.WriteLine($"{title} ({frames * Time.fixedDeltaTime:F2} s): position={creature.transform.position} " +
        $"yaw={creature.transform.eulerAngles.y:F1} velocity={creature.GetVelocity()} saddle={sadle.m_speed} " +
        $"running={creature.IsRunning()} onGround={creature.IsOnGround()} stamina={sadle.GetStamina():F2} " +
        $"forward_speed={animator.GetFloat("forward_speed"):F2} sideway_speed={animator.GetFloat("sideway_speed"):F2}");
}

// An empty animation name means the weapon has no attack of that kind.
static GameObject Weapon(string name, string attack, string secondaryAttack)
{
    GameObject prefab = new(name);
    prefab.AddComponent<ItemDrop>().m_itemData.m_shared = new ItemDrop.SharedData
    {
        m_name = name,
        m_attackAnimation = attack,
        m_secondaryAttackAnimation = secondaryAttack
    };
    return prefab;
}

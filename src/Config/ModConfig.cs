/*
 * Declares the mod's settings as BepInEx config entries, grouped into General, Movement, Jump,
 * Combat, Stamina, AutoPickup and Trampling sections, and exposes them as static properties that
 * the patches and runtime systems read through .Value. Bind must run first, since it creates each
 * entry from the config file and falls back to the given default when no saved value exists.
 * RegisterRuntimeRefreshHandlers must come after it and subscribes MountMovement.RestoreAll to
 * Enabled and the movement multipliers, so editing those while the game runs calls RestoreAll at
 * once.
 */
using BepInEx.Configuration;
using Galtezo.TameRidingOverhaul.Runtime;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Config;

/// <summary>
/// Values are read through .Value at each use, so settings checked that way in the patches, such as
/// Enabled, JumpEnabled and CombatEnabled, pick up edits on their next read without needing a
/// change handler.
/// </summary>
internal static class ModConfig
{
    /// <summary>
    /// The null! initialiser only quiets nullable warnings; every property here stays null until
    /// Bind assigns it, so touching .Value on one before Bind has run throws a
    /// NullReferenceException.
    /// </summary>
    internal static ConfigEntry<bool> Enabled { get; private set; } = null!;
    internal static ConfigEntry<bool> DebugLogging { get; private set; } = null!;

    internal static ConfigEntry<bool> DirectSteering { get; private set; } = null!;
    /// <summary>
    /// At the default of 160 and at the rate the description gives, a full 360-degree change of the
    /// desired heading takes 2.25 seconds of held steering input.
    /// </summary>
    internal static ConfigEntry<float> SteeringDegreesPerSecond { get; private set; } = null!;
    internal static ConfigEntry<float> StationaryTurnAssist { get; private set; } = null!;

    /// <summary>
    /// These four multipliers and Enabled are the only entries given a change handler in
    /// RegisterRuntimeRefreshHandlers; a multiplier added here gets no runtime refresh unless it is
    /// subscribed there too.
    /// </summary>
    internal static ConfigEntry<float> MoveSpeedMultiplier { get; private set; } = null!;
    internal static ConfigEntry<float> SprintSpeedMultiplier { get; private set; } = null!;
    internal static ConfigEntry<float> AccelerationMultiplier { get; private set; } = null!;
    internal static ConfigEntry<float> TurnSpeedMultiplier { get; private set; } = null!;

    internal static ConfigEntry<bool> JumpEnabled { get; private set; } = null!;
    internal static ConfigEntry<float> JumpForceMultiplier { get; private set; } = null!;
    internal static ConfigEntry<float> JumpForwardMultiplier { get; private set; } = null!;
    internal static ConfigEntry<float> JumpCooldownSeconds { get; private set; } = null!;

    internal static ConfigEntry<bool> CombatEnabled { get; private set; } = null!;
    /// <summary>
    /// Levels are integers, not star counts: at the defaults of 1, 2 and 3, each higher attack tier
    /// needs one more star than the tier below it.
    /// </summary>
    internal static ConfigEntry<int> PrimaryAttackRequiredLevel { get; private set; } = null!;
    internal static ConfigEntry<int> SecondaryAttackRequiredLevel { get; private set; } = null!;
    internal static ConfigEntry<int> SpecialAttackRequiredLevel { get; private set; } = null!;

    internal static ConfigEntry<bool> StaminaEnabled { get; private set; } = null!;
    internal static ConfigEntry<float> MoveStaminaDrainPerSecond { get; private set; } = null!;
    internal static ConfigEntry<float> SprintStaminaDrainPerSecond { get; private set; } = null!;
    /// <summary>
    /// With the defaults, eight seconds of sprinting at 8 per second uses 64 points, and regaining
    /// 64 points at 18 per second takes about 3.6 seconds once the delay has passed.
    /// </summary>
    internal static ConfigEntry<float> StaminaRegenPerSecond { get; private set; } = null!;
    internal static ConfigEntry<float> StaminaRegenDelaySeconds { get; private set; } = null!;
    internal static ConfigEntry<float> MinimumSprintStamina { get; private set; } = null!;
    /// <summary>
    /// Costs rise 10, 16 and 24 with the attack tier; at 18 per second, the 24-point special cost
    /// takes about 1.3 seconds to regain after the delay.
    /// </summary>
    internal static ConfigEntry<float> PrimaryAttackStaminaCost { get; private set; } = null!;
    internal static ConfigEntry<float> SecondaryAttackStaminaCost { get; private set; } = null!;
    internal static ConfigEntry<float> SpecialAttackStaminaCost { get; private set; } = null!;

    internal static ConfigEntry<bool> MountedAutoPickupEnabled { get; private set; } = null!;
    internal static ConfigEntry<float> MountedAutoPickupRangeMultiplier { get; private set; } = null!;
    /// <summary>
    /// At the default 0.08 seconds the scan runs about 12.5 times per second; halving the interval
    /// doubles the number of physics scans.
    /// </summary>
    internal static ConfigEntry<float> MountedAutoPickupScanInterval { get; private set; } = null!;

    internal static ConfigEntry<bool> TramplingEnabled { get; private set; } = null!;
    internal static ConfigEntry<float> TramplingMinimumSpeed { get; private set; } = null!;
    internal static ConfigEntry<float> TramplingRadius { get; private set; } = null!;
    /// <summary>
    /// At the defaults the allowed size of 3.0 is larger than the 2.7-unit diameter of the 1.35
    /// search radius, so the size limit, not the radius, is what rejects big objects.
    /// </summary>
    internal static ConfigEntry<float> TramplingMaxObstacleSize { get; private set; } = null!;
    internal static ConfigEntry<float> TramplingDamage { get; private set; } = null!;
    internal static ConfigEntry<bool> TrampleBushes { get; private set; } = null!;
    internal static ConfigEntry<bool> TrampleBranches { get; private set; } = null!;
    internal static ConfigEntry<bool> TrampleSprouts { get; private set; } = null!;
    internal static ConfigEntry<bool> TrampleSmallTrees { get; private set; } = null!;
    /// <summary>
    /// Saplings is the only trample category that defaults to false; bushes, branches, sprouts and
    /// small trees are on by default.
    /// </summary>
    internal static ConfigEntry<bool> TrampleSaplings { get; private set; } = null!;

    /// <summary>
    /// Each call pairs a section with a key, and that pair is what the config file stores. Several
    /// keys differ from the property names: JumpCooldownSeconds is stored as CooldownSeconds,
    /// StaminaRegenPerSecond as RegenerationPerSecond, and MoveStaminaDrainPerSecond as
    /// MoveDrainPerSecond. Renaming a key or section therefore makes a player's saved value be
    /// ignored in favour of the default.
    /// </summary>
    internal static void Bind(ConfigFile config)
    {
        // The key Enabled recurs in the General, Jump, Combat, Stamina, AutoPickup and Trampling
        // sections; only the section keeps these six entries distinct.
        Enabled = config.Bind("General", "Enabled", true, "Enables TameRidingOverhaul.");
        DebugLogging = config.Bind("General", "DebugLogging", false,
            "Writes additional mount diagnostics to the BepInEx log.");

        DirectSteering = config.Bind("Movement", "DirectSteering", true,
            "Replaces the sluggish vanilla left/right steering with direct mount steering.");
        SteeringDegreesPerSecond = config.Bind("Movement", "SteeringDegreesPerSecond", 160f,
            "How quickly A/D changes the desired mount heading while DirectSteering is enabled.");
        StationaryTurnAssist = config.Bind("Movement", "StationaryTurnAssist", 0f,
            "Deprecated compatibility setting. TameRidingOverhaul no longer injects forward movement while steering at standstill.");

        MoveSpeedMultiplier = config.Bind("Movement", "MoveSpeedMultiplier", 1.35f,
            "Multiplier applied to normal mounted movement speed.");
        SprintSpeedMultiplier = config.Bind("Movement", "SprintSpeedMultiplier", 1.70f,
            "Multiplier applied to mounted run/sprint speed. Shift continues to use Valheim's saddle stamina system.");
        AccelerationMultiplier = config.Bind("Movement", "AccelerationMultiplier", 2.0f,
            "Multiplier applied to mounted acceleration and braking response.");
        TurnSpeedMultiplier = config.Bind("Movement", "TurnSpeedMultiplier", 2.5f,
            "Multiplier applied to the creature's normal and running turn speeds while ridden.");

        JumpEnabled = config.Bind("Jump", "Enabled", true,
            "Allows the ridden creature to jump with the normal Valheim Jump input (Space by default).");
        JumpForceMultiplier = config.Bind("Jump", "JumpForceMultiplier", 1.0f,
            "Vertical jump force multiplier for ridden creatures.");
        JumpForwardMultiplier = config.Bind("Jump", "JumpForwardMultiplier", 1.0f,
            "Forward jump force multiplier for ridden creatures.");
        JumpCooldownSeconds = config.Bind("Jump", "CooldownSeconds", 0.5f,
            "Minimum time between mount jumps.");

        // CombatEnabled gates only the Attack, Block and SecondaryAttack buttons in the
        // Player.Update postfix; MountCombat.Update still runs every mounted frame when it is off.
        CombatEnabled = config.Bind("Combat", "Enabled", true,
            "Redirects Valheim's attack controls to the ridden creature's own attacks while mounted.");
        // The Player.Update postfix maps Attack to Primary, Block to Secondary and SecondaryAttack
        // to Special, so these three levels line up with those buttons in that order.
        PrimaryAttackRequiredLevel = config.Bind("Combat", "PrimaryAttackRequiredLevel", 1,
            "Creature level required for LMB / Attack 1. Vanilla level 1 is a no-star creature.");
        SecondaryAttackRequiredLevel = config.Bind("Combat", "SecondaryAttackRequiredLevel", 2,
            "Creature level required for RMB / Attack 2. Vanilla level 2 is a one-star creature.");
        SpecialAttackRequiredLevel = config.Bind("Combat", "SpecialAttackRequiredLevel", 3,
            "Creature level required for MMB / Attack 3 (Special). Vanilla level 3 is a two-star creature.");

        StaminaEnabled = config.Bind("Stamina", "Enabled", true,
            "Uses TameRidingOverhaul's mounted stamina model for movement, sprinting, attacks, and regeneration.");
        MoveStaminaDrainPerSecond = config.Bind("Stamina", "MoveDrainPerSecond", 0f,
            "Deprecated/ignored. Normal riding never consumes stamina; only sprinting and attacks do.");
        SprintStaminaDrainPerSecond = config.Bind("Stamina", "SprintDrainPerSecond", 8f,
            "Stamina drained per second while sprinting. Normal riding has no continuous stamina cost.");
        StaminaRegenPerSecond = config.Bind("Stamina", "RegenerationPerSecond", 18f,
            "Stamina restored per second whenever sprint/attack recovery delay has elapsed, including while riding normally.");
        StaminaRegenDelaySeconds = config.Bind("Stamina", "RegenerationDelaySeconds", 0.75f,
            "Delay after movement stamina use or an attack before mounted stamina begins regenerating.");
        MinimumSprintStamina = config.Bind("Stamina", "MinimumSprintStamina", 1f,
            "Sprint falls back to normal riding when stamina is at or below this value.");
        PrimaryAttackStaminaCost = config.Bind("Stamina", "PrimaryAttackCost", 10f,
            "Stamina cost of LMB / Attack 1.");
        SecondaryAttackStaminaCost = config.Bind("Stamina", "SecondaryAttackCost", 16f,
            "Stamina cost of RMB / Attack 2.");
        SpecialAttackStaminaCost = config.Bind("Stamina", "SpecialAttackCost", 24f,
            "Stamina cost of MMB / Attack 3 (Special).");

        MountedAutoPickupEnabled = config.Bind("AutoPickup", "Enabled", true,
            "Keeps Valheim auto-pickup active while riding. The normal Valheim auto-pickup toggle is still respected.");
        MountedAutoPickupRangeMultiplier = config.Bind("AutoPickup", "RangeMultiplier", 1.0f,
            "Multiplier applied to the player's current auto-pickup range while mounted. This also respects pickup-range changes made by other mods.");
        MountedAutoPickupScanInterval = config.Bind("AutoPickup", "ScanIntervalSeconds", 0.08f,
            "How often the mounted pickup scan runs. Lower values react faster but perform more physics scans.");

        TramplingEnabled = config.Bind("Trampling", "Enabled", true,
            "Allows a moving mount to break or pass through selected small vegetation.");
        TramplingMinimumSpeed = config.Bind("Trampling", "MinimumSpeed", 2.0f,
            "Minimum world-space speed required before trampling is active.");
        TramplingRadius = config.Bind("Trampling", "Radius", 1.35f,
            "Radius around the mount checked for small trampleable obstacles.");
        TramplingMaxObstacleSize = config.Bind("Trampling", "MaxObstacleSize", 3.00f,
            "Maximum world-space dimension of an obstacle that may be trampled. This prevents large logs/trees from being classified as small vegetation.");
        TramplingDamage = config.Bind("Trampling", "Damage", 10000f,
            "Blunt/chop damage applied to trampleable destructible vegetation.");
        TrampleBushes = config.Bind("Trampling", "Bushes", true,
            "Trample bush prefabs.");
        TrampleBranches = config.Bind("Trampling", "Branches", true,
            "Trample small branch prefabs. Large logs are explicitly rejected.");
        TrampleSprouts = config.Bind("Trampling", "Sprouts", true,
            "Trample prefabs whose names identify them as sprouts.");
        TrampleSmallTrees = config.Bind("Trampling", "SmallTrees", true,
            "Trample small non-TreeBase vegetation such as FirTree_small. Full trees and logs are never trampled.");
        TrampleSaplings = config.Bind("Trampling", "Saplings", false,
            "Also trample natural sapling prefabs. Player-placed/Plant/Piece objects are still protected. Disabled by default.");
    }

    /// <summary>
    /// Must run after Bind, since += on a still-null entry throws. Each call adds another set of
    /// handlers, so calling it twice makes every change run RestoreAll twice. SettingChanged fires
    /// whenever an entry's value changes, including on a reload of the config file.
    /// </summary>
    internal static void RegisterRuntimeRefreshHandlers()
    {
        // Turning the mod off and turning it on both call RestoreAll; MountMovement.Update is
        // still called on every saddle FixedUpdate regardless of Enabled, so it runs again on the
        // next physics step.
        Enabled.SettingChanged += static (_, _) => MountMovement.RestoreAll();
        MoveSpeedMultiplier.SettingChanged += static (_, _) => MountMovement.RestoreAll();
        SprintSpeedMultiplier.SettingChanged += static (_, _) => MountMovement.RestoreAll();
        AccelerationMultiplier.SettingChanged += static (_, _) => MountMovement.RestoreAll();
        TurnSpeedMultiplier.SettingChanged += static (_, _) => MountMovement.RestoreAll();
    }
}

/*
 * Tracks which saddle the local player is riding and ties the other mount subsystems to that ride.
 * Begin runs when the player takes control of a doodad, End when control stops, and Clear performs
 * a full reset. TryGetLocal and IsLocalSadle answer, for the rest of the mod, whether the stored
 * saddle is still an active local ride. The two static fields are the only shared state, and End
 * is the place where each subsystem's per-mount data is released.
 */
using Galtezo.TameRidingOverhaul.Config;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Runtime
{
    internal static class MountRuntime
    {
        /// <summary>
        /// Null whenever no local ride is tracked. The two fields are set together and cleared
        /// together.
        /// </summary>
        private static Player _player;
        private static Sadle _sadle;

        /// <summary>
        /// Only the local player is tracked. The saddle is taken from the controller itself, or
        /// else searched for upward from the component it controls.
        /// </summary>
        internal static void Begin(Player player, IDoodadController controller)
        {
            if (!player || player != Player.m_localPlayer || controller == null)
            {
                return;
            }

            Sadle sadle = controller as Sadle;
            if (!sadle)
            {
                Component component = controller.GetControlledComponent();
                if (component)
                {
                    sadle = component.GetComponentInParent<Sadle>();
                }
            }
            // Controllers without a saddle, such as non-mount doodads, are ignored here.
            if (!sadle)
            {
                return;
            }

            _player = player;
            _sadle = sadle;
            // Seeds the steering yaw from the mount's current facing, so the first input turns
            // from where the mount already points.
            MountSteering.Reset(sadle);
            if (ModConfig.DebugLogging.Value)
            {
                Character mount = sadle.GetCharacter();
                string name = mount ? Utils.GetPrefabName(mount.gameObject) : "<missing>";
                TameRidingOverhaulPlugin.Log.LogDebug($"Started mount control: {name}");
            }
        }

        /// <summary>
        /// Ignores calls for any player other than the one that began the ride.
        /// </summary>
        internal static void End(Player player)
        {
            if (_player != player)
            {
                return;
            }

            if (_sadle)
            {
                Character mount = _sadle.GetCharacter();
                if (mount)
                {
                    // Combat state is cleared only for mounts that are Humanoid. Movement,
                    // trample, level, idle and airborne data are cleared for any mount.
                    if (mount is Humanoid combatMount)
                    {
                        MountCombat.ClearFor(combatMount);
                    }
                    MountMovement.Restore(mount);
                    TrampleSystem.ClearFor(mount);
                    MountLevelMonitor.ClearFor(mount);
                    MountIdleState.ClearFor(mount);
                    MountAirborneState.ClearFor(mount);
                }
                MountStamina.ClearFor(_sadle);
            }

            MountedAutoPickup.Reset();
            MountDirectInput.Reset();
            MountSteering.Clear();
            _player = null;
            _sadle = null;
        }

        /// <summary>
        /// Player and saddle are written to the out parameters even when the method returns false.
        /// Callers should rely on them only after a true result.
        /// </summary>
        internal static bool TryGetLocal(out Player player, out Sadle sadle, out Humanoid mount)
        {
            player = _player;
            sadle = _sadle;
            mount = null;

            if (!ModConfig.Enabled.Value || !_player || _player != Player.m_localPlayer ||
                !_player.IsRiding() || !_sadle)
            {
                return false;
            }

            Humanoid humanoid = _sadle.GetCharacter() as Humanoid;
            if (!humanoid)
            {
                return false;
            }

            mount = humanoid;
            return true;
        }

        internal static bool IsLocalSadle(Sadle sadle)
        {
            return ModConfig.Enabled.Value && _player && _player == Player.m_localPlayer &&
                _player.IsRiding() && _sadle && _sadle == sadle;
        }

        /// <summary>
        /// Without a tracked player, End cannot run, so the global subsystems are reset directly,
        /// including the ClearAll variants.
        /// </summary>
        internal static void Clear()
        {
            if (_player)
            {
                End(_player);
            }
            else
            {
                _sadle = null;
                MountDirectInput.Reset();
                MountSteering.Clear();
                MountStamina.ClearAll();
                MountCombat.ClearAll();
                MountIdleState.Clear();
                MountAirborneState.Clear();
            }
        }
    }
}

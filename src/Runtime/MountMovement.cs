/*
 * Scales a ridden character's movement, swim and fly speeds, acceleration and turn rates by
 * configured multipliers, and puts the base values back afterwards. Update is called with a
 * character: the first time it sees that character ridden, it saves the twelve base fields in a
 * Snapshot and overwrites them with scaled copies. Restore or RestoreAll write the saved fields
 * back and forget the snapshot. The shared Applied map is what ensures the scaling is applied at
 * most once per ride, so the multipliers never compound.
 */
using Galtezo.TameRidingOverhaul.Config;
using System.Collections.Generic;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Runtime
{
    internal static class MountMovement
    {
        /// <summary>
        /// Base values keyed by Unity instance id. An entry exists exactly while a character
        /// carries scaled values.
        /// </summary>
        private static readonly Dictionary<int, Snapshot> Applied = new Dictionary<int, Snapshot>();

        /// <summary>
        /// Per-call entry point. It either applies the multipliers once or undoes them when the mod
        /// is off or nobody rides.
        /// </summary>
        internal static void Update(Character character)
        {
            if (!character)
            {
                return;
            }

            // A disabled mod or an empty saddle takes the restore path. Restore does nothing if no
            // snapshot exists, so calling it every time is harmless.
            if (!ModConfig.Enabled.Value || !character.HaveRider())
            {
                Restore(character);
                return;
            }

            int id = character.GetInstanceID();
            // Already scaled this ride, so scaling again would multiply the scaled values. Config
            // changes made during a ride are therefore picked up only after a Restore.
            if (Applied.ContainsKey(id))
            {
                return;
            }

            Snapshot snapshot = new Snapshot
            {
                Character = character,
                Speed = character.m_speed,
                Acceleration = character.m_acceleration,
                WalkSpeed = character.m_walkSpeed,
                RunSpeed = character.m_runSpeed,
                TurnSpeed = character.m_turnSpeed,
                RunTurnSpeed = character.m_runTurnSpeed,
                SwimSpeed = character.m_swimSpeed,
                SwimTurnSpeed = character.m_swimTurnSpeed,
                SwimAcceleration = character.m_swimAcceleration,
                FlySlowSpeed = character.m_flySlowSpeed,
                FlyFastSpeed = character.m_flyFastSpeed,
                FlyTurnSpeed = character.m_flyTurnSpeed
            };
            // The snapshot is stored before any field is written, so Restore can always recover
            // the unscaled values.
            Applied[id] = snapshot;

            // Each multiplier is floored at 0.05, so a config value of 0 or less cannot stop the
            // mount. For example, 0 becomes 0.05, and a base m_speed of 8 with move 1.5 becomes
            // 12.
            float move = Mathf.Max(0.05f, ModConfig.MoveSpeedMultiplier.Value);
            float sprint = Mathf.Max(0.05f, ModConfig.SprintSpeedMultiplier.Value);
            float acceleration = Mathf.Max(0.05f, ModConfig.AccelerationMultiplier.Value);
            float turn = Mathf.Max(0.05f, ModConfig.TurnSpeedMultiplier.Value);

            // Walk, swim and slow-fly speeds use the move factor, while run and fast-fly speeds
            // use the sprint factor.
            character.m_speed = snapshot.Speed * move;
            character.m_walkSpeed = snapshot.WalkSpeed * move;
            character.m_runSpeed = snapshot.RunSpeed * sprint;
            character.m_acceleration = snapshot.Acceleration * acceleration;
            character.m_turnSpeed = snapshot.TurnSpeed * turn;
            character.m_runTurnSpeed = snapshot.RunTurnSpeed * turn;
            character.m_swimSpeed = snapshot.SwimSpeed * move;
            character.m_swimTurnSpeed = snapshot.SwimTurnSpeed * turn;
            character.m_swimAcceleration = snapshot.SwimAcceleration * acceleration;
            character.m_flySlowSpeed = snapshot.FlySlowSpeed * move;
            character.m_flyFastSpeed = snapshot.FlyFastSpeed * sprint;
            character.m_flyTurnSpeed = snapshot.FlyTurnSpeed * turn;

            if (ModConfig.DebugLogging.Value)
            {
                string prefab = Utils.GetPrefabName(character.gameObject);
                TameRidingOverhaulPlugin.Log.LogDebug(
                    $"Applied movement multipliers to {prefab}: " +
                    $"move={move:F2}, sprint={sprint:F2}, accel={acceleration:F2}, turn={turn:F2}");
            }
        }

        /// <summary>
        /// Undoes the scaling for one character and drops its snapshot. It is a no-op when no
        /// snapshot exists.
        /// </summary>
        internal static void Restore(Character character)
        {
            if (!character)
            {
                return;
            }

            int id = character.GetInstanceID();
            if (!Applied.TryGetValue(id, out Snapshot snapshot))
            {
                return;
            }

            RestoreSnapshot(snapshot);
            Applied.Remove(id);
        }

        /// <summary>
        /// Puts every scaled character back and empties the map. Clearing comes after the loop
        /// because the dictionary cannot change while it is being enumerated.
        /// </summary>
        internal static void RestoreAll()
        {
            foreach (Snapshot snapshot in Applied.Values)
            {
                RestoreSnapshot(snapshot);
            }

            Applied.Clear();
        }

        /// <summary>
        /// Destroyed characters are skipped, because the Unity object check treats them as false.
        /// </summary>
        private static void RestoreSnapshot(Snapshot snapshot)
        {
            Character character = snapshot.Character;
            if (!character)
            {
                return;
            }

            character.m_speed = snapshot.Speed;
            character.m_acceleration = snapshot.Acceleration;
            character.m_walkSpeed = snapshot.WalkSpeed;
            character.m_runSpeed = snapshot.RunSpeed;
            character.m_turnSpeed = snapshot.TurnSpeed;
            character.m_runTurnSpeed = snapshot.RunTurnSpeed;
            character.m_swimSpeed = snapshot.SwimSpeed;
            character.m_swimTurnSpeed = snapshot.SwimTurnSpeed;
            character.m_swimAcceleration = snapshot.SwimAcceleration;
            character.m_flySlowSpeed = snapshot.FlySlowSpeed;
            character.m_flyFastSpeed = snapshot.FlyFastSpeed;
            character.m_flyTurnSpeed = snapshot.FlyTurnSpeed;
        }

        /// <summary>
        /// Holds the character reference so RestoreAll can reach it without a lookup.
        /// </summary>
        private sealed class Snapshot
        {
            internal Character Character;
            internal float Speed;
            internal float Acceleration;
            internal float WalkSpeed;
            internal float RunSpeed;
            internal float TurnSpeed;
            internal float RunTurnSpeed;
            internal float SwimSpeed;
            internal float SwimTurnSpeed;
            internal float SwimAcceleration;
            internal float FlySlowSpeed;
            internal float FlyFastSpeed;
            internal float FlyTurnSpeed;
        }
    }
}

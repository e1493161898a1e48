/*
 * Lets a fast ridden mount damage small vegetation and pass through it. Each call first restores
 * collision pairs whose ignore window has expired, then, at most every 0.1 s per mount and only
 * above the speed threshold, scans a sphere around the mount. Matching objects get a short hit
 * immunity, their collider briefly ignores the mount's collider, and Destructible targets take
 * blunt and chop damage. Three maps hold this state: scan times per mount, immunity per target,
 * and active collision ignores keyed by the collider pair.
 */
using Galtezo.TameRidingOverhaul.Config;
using System.Collections.Generic;
using UnityEngine;

namespace Galtezo.TameRidingOverhaul.Runtime
{
    internal static class TrampleSystem
    {
        /// <summary>
        /// Next time at which each mount may scan again.
        /// </summary>
        private static readonly Dictionary<int, float> NextScan = new Dictionary<int, float>();
        /// <summary>
        /// Time until which each target ignores further hits.
        /// </summary>
        private static readonly Dictionary<int, float> RecentlyHit = new Dictionary<int, float>();
        /// <summary>
        /// Physics ignore pairs that must be switched back on later, keyed by the two collider ids.
        /// </summary>
        private static readonly Dictionary<long, IgnoredCollision> Ignored = new Dictionary<long, IgnoredCollision>();

        internal static void Update(Character mount)
        {
            // This runs before the enabled and rider checks, so ignored pairs are restored even
            // after trampling is switched off; once the rider dismounts, ClearFor restores them.
            RestoreExpiredCollisions();
            if (!ModConfig.TramplingEnabled.Value || !mount || !mount.HaveRider())
            {
                return;
            }

            Vector3 velocity = mount.GetVelocity();
            float threshold = Mathf.Max(0f, ModConfig.TramplingMinimumSpeed.Value);
            if (velocity.magnitude < threshold)
            {
                return;
            }

            int mountId = mount.GetInstanceID();
            if (NextScan.TryGetValue(mountId, out float nextScan) && Time.time < nextScan)
            {
                return;
            }
            // Throttles scans to about ten per second per mount.
            NextScan[mountId] = Time.time + 0.1f;

            Collider mountCollider = mount.GetCollider();
            Collider[] colliders = Physics.OverlapSphere(
                mount.GetCenterPoint(),
                Mathf.Max(0.1f, ModConfig.TramplingRadius.Value));

            foreach (Collider collider in colliders)
            {
                // Skips the mount's own collider and anything parented under it.
                if (!collider || collider == mountCollider || collider.transform.IsChildOf(mount.transform))
                {
                    continue;
                }

                Destructible destructible = collider.GetComponentInParent<Destructible>();
                // Damage and size checks go to the Destructible's object when there is one, and
                // otherwise to the collider's own object.
                GameObject target = destructible ? destructible.gameObject : collider.gameObject;
                if (!IsTrampleable(target, collider, out string prefabName))
                {
                    continue;
                }

                int targetId = target.GetInstanceID();
                // An immune target is not damaged again, but it stays passable, so the mount does
                // not snag on it between hits.
                if (RecentlyHit.TryGetValue(targetId, out float immunity) && Time.time < immunity)
                {
                    IgnoreBriefly(mountCollider, collider);
                    continue;
                }

                // A hit gives 0.75 s of immunity, shorter than the 1.25 s collision ignore.
                RecentlyHit[targetId] = Time.time + 0.75f;
                IgnoreBriefly(mountCollider, collider);
                if (destructible)
                {
                    HitData hit = new HitData();
                    // Damage is at least 1 and is applied as both blunt and chop.
                    float damage = Mathf.Max(1f, ModConfig.TramplingDamage.Value);
                    hit.m_damage.m_blunt = damage;
                    hit.m_damage.m_chop = damage;
                    hit.m_point = collider.ClosestPoint(mount.GetCenterPoint());
                    // Uses the mount's forward vector when the velocity is too small to normalize.
                    hit.m_dir = velocity.sqrMagnitude > 0.001f ? velocity.normalized : mount.transform.forward;
                    hit.SetAttacker(mount);
                    destructible.Damage(hit);
                }

                if (ModConfig.DebugLogging.Value)
                {
                    TameRidingOverhaulPlugin.Log.LogDebug($"Trampled {prefabName} at speed {velocity.magnitude:F2}.");
                }
            }

            PruneRecentlyHit();
        }

        /// <summary>
        /// Removes only the scan timer. Immunity entries expire on their own, and ignored pairs
        /// whose time is up are switched back on here, since Update is not called for an unridden
        /// mount.
        /// </summary>
        internal static void ClearFor(Character mount)
        {
            RestoreExpiredCollisions();
            if (mount)
            {
                NextScan.Remove(mount.GetInstanceID());
            }
        }

        /// <summary>
        /// Re-enables every still-ignored pair whose two colliders still exist before emptying the
        /// maps.
        /// </summary>
        internal static void Clear()
        {
            foreach (IgnoredCollision collision in Ignored.Values)
            {
                if (collision.Mount && collision.Obstacle)
                {
                    Physics.IgnoreCollision(collision.Mount, collision.Obstacle, false);
                }
            }
            Ignored.Clear();
            NextScan.Clear();
            RecentlyHit.Clear();
        }

        /// <summary>
        /// Built pieces, plants, trees, logs, characters and item drops are always excluded. The
        /// rest must match an enabled name category and fit within the size limit.
        /// </summary>
        private static bool IsTrampleable(GameObject target, Collider hitCollider, out string prefabName)
        {
            prefabName = Utils.GetPrefabName(target);
            string lower = prefabName.ToLowerInvariant();
            if (target.GetComponent<Piece>() || target.GetComponent<WearNTear>() ||
                target.GetComponent<Plant>() || target.GetComponent<TreeBase>() ||
                target.GetComponent<TreeLog>() || target.GetComponent<Character>() ||
                target.GetComponent<ItemDrop>())
            {
                return false;
            }

            bool categoryAllowed =
                (ModConfig.TrampleBushes.Value && lower.Contains("bush")) ||
                (ModConfig.TrampleBranches.Value && lower.Contains("branch") && !lower.Contains("log")) ||
                (ModConfig.TrampleSprouts.Value && lower.Contains("sprout")) ||
                (ModConfig.TrampleSmallTrees.Value && IsKnownSmallTree(lower)) ||
                (ModConfig.TrampleSaplings.Value && lower.Contains("sapling"));
            if (!categoryAllowed)
            {
                return false;
            }

            // The size is taken from the combined bounds of the hit collider and every child
            // collider. For example, with a limit of 2, bounds of 1.5 × 3 × 1 give a largest side
            // of 3, which is rejected.
            float maxDimension = Mathf.Max(0.1f, ModConfig.TramplingMaxObstacleSize.Value);
            Bounds bounds = hitCollider.bounds;
            Collider[] colliders = target.GetComponentsInChildren<Collider>();
            foreach (Collider collider in colliders)
            {
                if (collider)
                {
                    bounds.Encapsulate(collider.bounds);
                }
            }
            Vector3 size = bounds.size;
            return Mathf.Max(size.x, Mathf.Max(size.y, size.z)) <= maxDimension;
        }

        private static bool IsKnownSmallTree(string lowerPrefabName)
        {
            return lowerPrefabName.StartsWith("firtree_small", System.StringComparison.Ordinal) ||
                lowerPrefabName.Contains("smalltree");
        }

        /// <summary>
        /// Re-ignoring an existing pair only pushes its restore time to 1.25 s from now.
        /// </summary>
        private static void IgnoreBriefly(Collider mount, Collider obstacle)
        {
            if (!mount || !obstacle)
            {
                return;
            }

            // The mount id fills the high 32 bits and the obstacle id, cast to uint, fills the low
            // bits. The cast stops a negative id from sign-extending over the mount half.
            long key = ((long)mount.GetInstanceID() << 32) ^ (uint)obstacle.GetInstanceID();
            Physics.IgnoreCollision(mount, obstacle, true);
            if (Ignored.TryGetValue(key, out IgnoredCollision existing))
            {
                existing.RestoreAt = Time.time + 1.25f;
            }
            else
            {
                Ignored[key] = new IgnoredCollision
                {
                    Mount = mount,
                    Obstacle = obstacle,
                    RestoreAt = Time.time + 1.25f
                };
            }
        }

        private static void RestoreExpiredCollisions()
        {
            if (Ignored.Count == 0)
            {
                return;
            }

            // Expired keys are collected first and removed afterwards, because the dictionary
            // cannot change during enumeration.
            List<long> expired = new List<long>();
            foreach (KeyValuePair<long, IgnoredCollision> entry in Ignored)
            {
                IgnoredCollision collision = entry.Value;
                if (Time.time < collision.RestoreAt)
                {
                    continue;
                }

                if (collision.Mount && collision.Obstacle)
                {
                    Physics.IgnoreCollision(collision.Mount, collision.Obstacle, false);
                }
                expired.Add(entry.Key);
            }

            foreach (long key in expired)
            {
                Ignored.Remove(key);
            }
        }

        /// <summary>
        /// Skips pruning below 64 entries, so small maps are not rebuilt on every scan.
        /// </summary>
        private static void PruneRecentlyHit()
        {
            if (RecentlyHit.Count < 64)
            {
                return;
            }

            List<int> expired = new List<int>();
            foreach (KeyValuePair<int, float> entry in RecentlyHit)
            {
                if (Time.time >= entry.Value)
                {
                    expired.Add(entry.Key);
                }
            }

            foreach (int key in expired)
            {
                RecentlyHit.Remove(key);
            }
        }

        private sealed class IgnoredCollision
        {
            internal Collider Mount;
            internal Collider Obstacle;
            internal float RestoreAt;
        }
    }
}

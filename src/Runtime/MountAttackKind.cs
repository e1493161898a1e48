/*
 * The attack slots that the Player.Update postfix passes to MountCombat.TryAttack: 0 is the primary
 * attack, 1 the secondary and 2 the special.
 */
namespace Galtezo.TameRidingOverhaul.Runtime;

internal static class MountAttackKind
{
    internal const int Primary = 0;
    internal const int Secondary = 1;
    internal const int Special = 2;
}

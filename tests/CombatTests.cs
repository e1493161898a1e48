/*
 * Tests of the creature's own attacks on the Attack, Block and SecondaryAttack buttons.
 */
using Xunit;

namespace TameRidingOverhaul.Tests;

public sealed class CombatTests : RideFixture
{
    [Theory]
    [InlineData("Attack", "Wolf_bite", false)]
    [InlineData("Block", "Wolf_bite", true)]
    [InlineData("SecondaryAttack", "Wolf_claw", false)]
    public void EachButtonStartsItsTierAndTheWeaponIsRestoredAfter(string button, string weapon, bool secondary)
    {
        Ride();
        Frames(1, button);
        Assert.True(Creature.InAttack());
        Assert.Equal(weapon, Creature.m_currentAttackWeapon.m_shared.m_name);
        Assert.Equal(secondary, Creature.m_currentAttackIsSecondary);
        Assert.Equal(weapon, Creature.GetCurrentWeapon().m_shared.m_name);

        Frames(30);
        Assert.False(Creature.InAttack());
        Assert.Null(Creature.GetCurrentWeapon());
    }

    [Fact]
    public void ATierAboveTheLevelOrWithoutStaminaDoesNotStart()
    {
        Creature.m_level = 2;
        Ride();
        Frames(1, "SecondaryAttack");
        Assert.False(Creature.InAttack());

        Saddle.SetStamina(9f);
        Frames(1, "Attack");
        Assert.False(Creature.InAttack());
        Assert.Null(Creature.GetCurrentWeapon());
    }

    [Fact]
    public void AWeaponChangedDuringTheAttackIsKept()
    {
        ItemDrop.ItemData axe = Weapon("Axe", "chop", "").GetComponent<ItemDrop>().m_itemData;
        Ride();
        Frames(1, "Attack");
        Creature.EquipItem(axe);
        Frames(30);
        Assert.Same(axe, Creature.GetCurrentWeapon());
    }
}

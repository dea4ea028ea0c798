/*
 * Defines a card that sets damage to 0.75, matching the -25% line, and knockback to 16/9. Picking
 * it up ensures the player's VoidWorldStatus component.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TelvaTro;

public sealed class VoidMagnet : CustomCard
{
    protected override string GetTitle()
    {
        return "Void Magnet";
    }

    protected override string GetDescription()
    {
        return "Pull an enemy towards the void on hit. Doesn't get used if no void in sight";
    }

    protected override CardInfo.Rarity GetRarity()
    {
        return CardInfo.Rarity.Uncommon;
    }

    protected override CardThemeColor.CardThemeColorType GetTheme()
    {
        return CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public override string GetModName()
    {
        return "Quill's Void Cards";
    }

    protected override GameObject GetCardArt()
    {
        return CardArtTemplates.Get(CardArtScene.VoidMagnet);
    }

    protected override CardInfoStat[] GetStats()
    {
        return new CardInfoStat[]
        {
            new CardInfoStat { positive = false, amount = "10s", stat = "Pull cooldown" },
            new CardInfoStat { positive = false, amount = "-25%", stat = "Damage" },
        };
    }

    public override void SetupCard(
        CardInfo info,
        Gun gun,
        ApplyCardStats cardStats,
        CharacterStatModifiers stats,
        Block block)
    {
        gun.damage = 0.75f;
        // 16/9 is about 1.78, the square of 4/3.
        gun.knockback = 16f / 9f;
    }

    public override void OnAddCard(
        Player player,
        Gun gun,
        GunAmmo ammo,
        CharacterData data,
        HealthHandler health,
        Gravity gravity,
        Block block,
        CharacterStatModifiers stats)
    {
        // Beyond its stat values, this card only ensures the status component.
        VoidWorldStatus.Get(data);
    }
}

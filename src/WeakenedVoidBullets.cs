/*
 * Defines a card that sets damage to 1.5 and adds 0.5 s reload time through SetupCard. Picking it
 * up ensures the player's VoidWorldStatus component.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TelvaTro;

public sealed class WeakenedVoidBullets : CustomCard
{
    protected override string GetTitle()
    {
        return "Weakened Void Bullets";
    }

    protected override string GetDescription()
    {
        return "Makes your bullets deal void damage, but over 2 seconds";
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
        return CardArtTemplates.Get(CardArtScene.WeakenedVoidBullets);
    }

    protected override CardInfoStat[] GetStats()
    {
        return new CardInfoStat[]
        {
            new CardInfoStat { positive = true, amount = "-30%", stat = "Target slowed" },
            new CardInfoStat { positive = true, amount = "+50%", stat = "Damage" },
            new CardInfoStat { positive = false, amount = "+0.5s", stat = "Reload time" },
            new CardInfoStat { positive = false, amount = "+20%", stat = "Void damage taken" },
        };
    }

    public override void SetupCard(
        CardInfo info,
        Gun gun,
        ApplyCardStats cardStats,
        CharacterStatModifiers stats,
        Block block)
    {
        // 1.5 matches the +50% damage line; 0.5 matches the +0.5s reload line.
        gun.damage = 1.5f;
        gun.reloadTimeAdd = 0.5f;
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
        // This is the same component that VoidKing and VoidMagnet ensure on pickup.
        VoidWorldStatus.Get(data);
    }
}

/*
 * Defines a common card whose only code is SetupCard: movement speed 1.05 for the +5% line and
 * 0.25 s of added block cooldown. Picking it up adds nothing further.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TelvaTro;

public sealed class VoidResistance : CustomCard
{
    protected override string GetTitle()
    {
        return "Void Resistance";
    }

    protected override string GetDescription()
    {
        return "The dark bites less deeply.";
    }

    protected override CardInfo.Rarity GetRarity()
    {
        return CardInfo.Rarity.Common;
    }

    protected override CardThemeColor.CardThemeColorType GetTheme()
    {
        return CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    public override string GetModName()
    {
        return "Quill's Void Cards";
    }

    protected override GameObject GetCardArt()
    {
        return CardArtTemplates.Get(CardArtScene.VoidResistance);
    }

    protected override CardInfoStat[] GetStats()
    {
        return new CardInfoStat[]
        {
            new CardInfoStat { positive = true, amount = "-50%", stat = "Void damage taken" },
            new CardInfoStat { positive = true, amount = "+5%", stat = "Movement speed" },
            new CardInfoStat { positive = false, amount = "+0.25s", stat = "Block cooldown" },
        };
    }

    public override void SetupCard(
        CardInfo info,
        Gun gun,
        ApplyCardStats cardStats,
        CharacterStatModifiers stats,
        Block block)
    {
        // 1.05 gives the +5% speed line; 0.25 below gives the block cooldown line.
        stats.movementSpeed = 1.05f;
        block.cdAdd = 0.25f;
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
    }
}

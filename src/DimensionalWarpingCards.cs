/*
 * Defines two card variants that share one base class, where the Vertical flag picks the title,
 * description, rarity, stat lines, art scene and gun changes. The two sealed subclasses only fix
 * that flag.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TelvaTro;

public abstract class DimensionalWarpingCard : CustomCard
{
    /// <summary>
    /// Set by each subclass; true selects the vertical texts, Common rarity and the vertical art
    /// scene.
    /// </summary>
    protected abstract bool Vertical { get; }

    protected override string GetTitle()
    {
        return Vertical ? "Dimensional Vertical Warping" : "Dimensional Horizontal Warping";
    }

    protected override string GetDescription()
    {
        return Vertical
            ? "As above. So below."
            : "The horizon folds.";
    }

    protected override CardInfo.Rarity GetRarity()
    {
        return Vertical ? CardInfo.Rarity.Common : CardInfo.Rarity.Uncommon;
    }

    protected override CardThemeColor.CardThemeColorType GetTheme()
    {
        return CardThemeColor.CardThemeColorType.EvilPurple;
    }

    public override string GetModName()
    {
        return "Quill's Void Cards";
    }

    protected override CardInfoStat[] GetStats()
    {
        // Only the vertical variant lists the attack-speed cost, matching the extra assignment in
        // SetupCard.
        return Vertical
            ? new CardInfoStat[]
            {
                new CardInfoStat { positive = true, amount = "+2", stat = "Vertical warps" },
                new CardInfoStat { positive = false, amount = "-10%", stat = "Damage" },
                new CardInfoStat { positive = false, amount = "-10%", stat = "Attack speed" },
            }
            : new CardInfoStat[]
            {
                new CardInfoStat { positive = true, amount = "+1", stat = "Horizontal warp" },
                new CardInfoStat { positive = false, amount = "-10%", stat = "Damage" },
            };
    }

    protected override GameObject GetCardArt()
    {
        return CardArtTemplates.Get(Vertical ? CardArtScene.Vertical : CardArtScene.Horizontal);
    }

    public override void SetupCard(CardInfo info, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers stats, Block block)
    {
        // 0.9 matches the -10% damage line; the vertical card also sets attack speed to 1.1111112,
        // which is 1/0.9.
        gun.damage = 0.9f;
        if (Vertical)
        {
            gun.attackSpeed = 1.1111112f;
        }
    }

    /// <summary>
    /// Adding the card does nothing beyond the values set in SetupCard.
    /// </summary>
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

public sealed class DimensionalHorizontalWarping : DimensionalWarpingCard
{
    protected override bool Vertical
    {
        get { return false; }
    }
}

public sealed class DimensionalVerticalWarping : DimensionalWarpingCard
{
    protected override bool Vertical
    {
        get { return true; }
    }
}

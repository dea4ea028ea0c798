/*
 * Defines a rare card that can be taken only once and sets health to 0.8, matching the -20% line.
 * Picking it up ensures the player's VoidWorldStatus component, which the bullet patch reads for
 * its extra damage multiplier.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TelvaTro;

public sealed class VoidKing : CustomCard
{
    protected override string GetTitle()
    {
        return "Void King";
    }

    protected override string GetDescription()
    {
        return "True king of the void, hold s while falling to warp through the void, get block back from dashing. Also get 10% damage in your next bullet for every void touch.";
    }

    protected override CardInfo.Rarity GetRarity()
    {
        return CardInfo.Rarity.Rare;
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
        return CardArtTemplates.Get(CardArtScene.VoidKing);
    }

    protected override CardInfoStat[] GetStats()
    {
        return new CardInfoStat[]
        {
            new CardInfoStat { positive = true, amount = "No", stat = "void damage" },
            new CardInfoStat { positive = true, amount = "+30%", stat = "Void block rebound" },
            new CardInfoStat { positive = false, amount = "-20%", stat = "Health" },
        };
    }

    public override void SetupCard(
        CardInfo info,
        Gun gun,
        ApplyCardStats cardStats,
        CharacterStatModifiers stats,
        Block block)
    {
        // With allowMultiple false, a player cannot draw a second copy.
        info.allowMultiple = false;
        stats.health = 0.8f;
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
        // The same call runs for every character at start; here it covers a character that lacks
        // the component.
        VoidWorldStatus.Get(data);
    }
}

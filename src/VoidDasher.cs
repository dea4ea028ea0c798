/*
 * Defines the dash card. SetupCard adds 0.5 s of block cooldown, and picking the card up ensures
 * the player has an ability controller. The dash itself runs in that controller, which checks
 * whether the player holds this card.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TelvaTro;

public sealed class VoidDasher : CustomCard
{
    protected override string GetTitle()
    {
        return "Void Dasher";
    }

    protected override string GetDescription()
    {
        return "allows you to void dash (7s cd)";
    }

    protected override CardInfo.Rarity GetRarity()
    {
        return CardInfo.Rarity.Uncommon;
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
        return CardArtTemplates.Get(CardArtScene.VoidDasher);
    }

    protected override CardInfoStat[] GetStats()
    {
        return new[]
        {
            new CardInfoStat { positive = true, amount = "+50%", stat = "Side rebound force" },
            new CardInfoStat { positive = true, amount = "30%", stat = "speed boost (3s)" },
            new CardInfoStat { positive = true, amount = "0.1s", stat = "block cd refresh" },
            new CardInfoStat { positive = true, amount = "+150%", stat = "Health for 2.5s" },
            new CardInfoStat { positive = false, amount = "+0.5s", stat = "Block cooldown" },
        };
    }

    public override void SetupCard(CardInfo card, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers stats, Block block)
    {
        // Matches the +0.5s block cooldown stat line.
        block.cdAdd = 0.5f;
    }

    public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
    {
        // Characters that passed CharacterData.Start already have a controller, so this adds one
        // only where it is missing.
        VoidAbilityController.Get(data);
    }
}

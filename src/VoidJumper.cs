/*
 * Defines the jump card. SetupCard adds 0.25 s reload time and sets a 0.9 health factor, and
 * picking the card up ensures the ability controller. The controller runs void jumps only while
 * the player holds at least one of these cards.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace TelvaTro;

public sealed class VoidJumper : CustomCard
{
    protected override string GetTitle()
    {
        return "Void Jumper";
    }

    protected override string GetDescription()
    {
        return "Use the void for vertical mobility with a safety net (5s cd)";
    }

    protected override CardInfo.Rarity GetRarity()
    {
        return CardInfo.Rarity.Common;
    }

    protected override CardThemeColor.CardThemeColorType GetTheme()
    {
        return CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    public override string GetModName()
    {
        return "Quill's Void Cards";
    }

    protected override GameObject GetCardArt()
    {
        return CardArtTemplates.Get(CardArtScene.VoidJumper);
    }

    protected override CardInfoStat[] GetStats()
    {
        // The air jump, +20% jump and 2x lines are carried out by the jump patch, the jump stat
        // helper and the bullet patch.
        return new[]
        {
            new CardInfoStat { positive = true, amount = "+1", stat = "Air jump until landing" },
            new CardInfoStat { positive = true, amount = "+20%", stat = "Jump height for 3s" },
            new CardInfoStat { positive = true, amount = "2x", stat = "Next bullet damage" },
            new CardInfoStat { positive = false, amount = "+0.25s", stat = "Reload time" },
            new CardInfoStat { positive = false, amount = "-10%", stat = "Health" },
        };
    }

    public override void SetupCard(CardInfo card, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers stats, Block block)
    {
        gun.reloadTimeAdd = 0.25f;
        // 0.9 is the -10% health line.
        stats.health = 0.9f;
    }

    public override void OnAddCard(Player player, Gun gun, GunAmmo ammo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers stats)
    {
        // Reuses the existing controller if the character already has one.
        VoidAbilityController.Get(data);
    }
}

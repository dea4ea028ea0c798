// Stand-in for the game's own card types (global namespace): a card's info, applying a picked card to a player, the deck and the card bar.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnboundLib.Cards;
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare
    }

    public string cardName;
    public string cardDescription;
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public CardInfoStat[] cardStats;
    public GameObject cardArt;
    public bool allowMultiple = true;

    /// <summary>
    /// Shows the card's art in the art frame of the card as it is drawn.
    /// </summary>
    public void ShowArt(RectTransform artFrame)
    {
        cardArt.transform.SetParent(artFrame, false);
    }
}

/// <summary>
/// One row of a card's stats.
/// </summary>
public class CardInfoStat
{
    public bool positive;
    public string amount;
    public string stat;
}

public class CardThemeColor
{
    public enum CardThemeColorType
    {
        EvilPurple,
        DefensiveBlue,
        FirepowerYellow
    }
}

/// <summary>
/// Applies the card it sits on to the player that picked it.
/// </summary>
public class ApplyCardStats : MonoBehaviour
{
    public Player playerToUpgrade;

    /// <summary>
    /// The card's gun is copied onto the player's, its max health and movement speed multiply the
    /// player's, its block cooldown adds; then the player holds the card and, as UnboundLib does,
    /// the card's OnAddCard runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyStats()
    {
        Player player = playerToUpgrade;
        CharacterData data = player.data;
        Gun gun = player.GetComponent<Gun>();
        CharacterStatModifiers stats = player.GetComponent<CharacterStatModifiers>();
        CharacterStatModifiers cardStats = GetComponent<CharacterStatModifiers>();
        CopyGunStats(GetComponent<Gun>(), gun);
        data.maxHealth *= cardStats.health;
        data.health *= cardStats.health;
        stats.movementSpeed *= cardStats.movementSpeed;
        data.block.cdAdd += GetComponent<Block>().cdAdd;
        data.currentCards.Add(GetComponent<CardInfo>());
        GetComponent<CustomCard>().OnAddCard(player, gun, player.GetComponent<GunAmmo>(), data, data.healthHandler, player.GetComponent<Gravity>(), data.block, stats);
    }

    /// <summary>
    /// Damage, attack speed and knockback multiply; reload time and bounces add.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CopyGunStats(Gun copyFromGun, Gun copyToGun)
    {
        copyToGun.damage *= copyFromGun.damage;
        copyToGun.attackSpeed *= copyFromGun.attackSpeed;
        copyToGun.knockback *= copyFromGun.knockback;
        copyToGun.reloadTimeAdd += copyFromGun.reloadTimeAdd;
        copyToGun.reflects += copyFromGun.reflects;
    }
}

/// <summary>
/// The deck the cards are dealt from.
/// </summary>
public class CardChoice : MonoBehaviour
{
    private static CardChoice current;
    private readonly System.Random random = new System.Random();
    public CardInfo[] cards = new CardInfo[0];

    public static CardChoice instance => current != null ? current : current = new GameObject("Card choice").AddComponent<CardChoice>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CardInfo GetRanomCard()
    {
        return cards[random.Next(cards.Length)];
    }

    /// <summary>
    /// A player's pick: the card is applied to the player, then put on the player's card bar.
    /// </summary>
    public void Pick(Player player, CardInfo card)
    {
        ApplyCardStats apply = card.GetComponent<ApplyCardStats>();
        apply.playerToUpgrade = player;
        apply.ApplyStats();
        CardBarHandler.instance.AddCard(player.playerID, card);
    }
}

/// <summary>
/// The bars that show each player's cards.
/// </summary>
public class CardBarHandler : MonoBehaviour
{
    private static CardBarHandler current;
    public readonly Dictionary<int, List<CardInfo>> bars = new Dictionary<int, List<CardInfo>>();

    public static CardBarHandler instance => current != null ? current : current = new GameObject("Card bars").AddComponent<CardBarHandler>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddCard(int playerID, CardInfo card)
    {
        if (!bars.TryGetValue(playerID, out List<CardInfo> bar))
        {
            bars[playerID] = bar = new List<CardInfo>();
        }
        bar.Add(card);
    }
}

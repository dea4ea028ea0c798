/*
 * Drives card picks through CardChoice inside a disposable Match and checks what each pick does to
 * the player. One test picks every deck card on a fresh player and compares stats, the card list
 * and added components against a per-card table. The others check that the Void King reaches at
 * most one player and is left out of random draws, that a Leaper pick removes a bounce, and that a
 * failed draw leaves the deck array in place.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TelvaTro.Tests;

public class PickTests
{
    [Fact]
    public void APickedCardAppliesItsStatsAndGivesItsParts()
    {
        using Match match = new Match();
        foreach (CardInfo card in Host.Deck)
        {
            Player player = match.Newcomer(0, Vector2.zero);
            Gun gun = player.GetComponent<Gun>();
            CardChoice.instance.Pick(player, card);
            // The default arm of the table covers both warping cards; only the vertical one also
            // changes attack speed, which is checked on its own below.
            bool vertical = card.cardName == "Dimensional Vertical Warping";
            (float damage, float reload, float health, float knockback, float speed, float block) expected = card.cardName switch
            {
                "Void Leaper" => (1.1f, 0f, 100f, 1f, 1f, 0f),
                "Void Jumper" => (1f, 0.25f, 90f, 1f, 1f, 0f),
                "Void King" => (1f, 0f, 80f, 1f, 1f, 0f),
                "Void Magnet" => (0.75f, 0f, 100f, 16f / 9f, 1f, 0f),
                "Weakened Void Bullets" => (1.5f, 0.5f, 100f, 1f, 1f, 0f),
                "Void Resistance" => (1f, 0f, 100f, 1f, 1.05f, 0.25f),
                "Void Dasher" => (1f, 0f, 100f, 1f, 1f, 0.5f),
                "Void Hunter" => (1f, 0f, 100f, 1f, 1f, 0f),
                _ => (0.9f, 0f, 100f, 1f, 1f, 0f),
            };
            Assert.Equal((expected.damage, expected.reload, expected.health, expected.knockback),
                (gun.damage, gun.reloadTimeAdd, player.data.maxHealth, gun.knockback));
            Assert.Equal((expected.speed, expected.block), (player.GetComponent<CharacterStatModifiers>().movementSpeed, player.data.block.cdAdd));
            Assert.Equal(vertical ? 1.1111112f : 1f, gun.attackSpeed);
            Assert.Equal(0, gun.reflects);
            Assert.Equal(new[] { card }, player.data.currentCards);
            bool ability = card.cardName is "Void Jumper" or "Void Dasher";
            bool world = card.cardName is "Void Leaper" or "Void Hunter" or "Weakened Void Bullets" or "Void Magnet" or "Void King";
            Assert.Equal(ability, player.GetComponent<VoidAbilityController>() != null);
            Assert.Equal(world, player.GetComponent<VoidWorldStatus>() != null);
        }
        // Duplicate cards count separately: two Leapers give 2, and a card type the player does
        // not hold gives 0.
        Player stacked = match.Spawn(1, Vector2.zero, "Void Leaper", "Void Leaper", "Void Hunter");
        Assert.Equal(2, CardStacks.Count<VoidLeaper>(stacked));
        Assert.Equal(1, CardStacks.Count<VoidHunter>(stacked));
        Assert.Equal(0, CardStacks.Count<VoidKing>(stacked));
    }

    [Fact]
    public void TheVoidKingIsDealtAndGrantedToOnePlayerOnly()
    {
        using Match match = new Match();
        CardInfo king = Host.Card("Void King");
        Player first = match.Spawn(0, Vector2.zero);
        Player second = match.Spawn(1, Vector2.zero);
        CardChoice.instance.Pick(first, king);
        Assert.Contains(king, first.data.currentCards);
        Assert.Equal(new[] { king }, CardBarHandler.instance.bars[first.playerID]);

        CardInfo[] deck = Host.Deck;
        // Over 200 draws the held King never comes out, and Host.Deck must stay the very same
        // array object throughout.
        for (int draw = 0; draw < 200; draw++)
        {
            Assert.NotSame(king, CardChoice.instance.GetRanomCard());
            Assert.Same(deck, Host.Deck);
        }

        CardChoice.instance.Pick(second, king);
        // The second King pick is dropped entirely: no card, health left at 100 instead of the
        // King's 80, and no card bar entry.
        Assert.Empty(second.data.currentCards);
        Assert.Equal(100f, second.data.maxHealth);
        Assert.False(CardBarHandler.instance.bars.ContainsKey(second.playerID));
    }

    [Fact]
    public void PickAndDealRulesKeepSpareBouncesAndRestoreTheDeckAfterAFailedDraw()
    {
        using Match match = new Match();
        Player leaper = match.Newcomer(0, Vector2.zero);
        leaper.GetComponent<Gun>().reflects = 3;
        CardChoice.instance.Pick(leaper, Host.Card("Void Leaper"));
        // The Leaper pick takes 3 bounces down to 2, not to 0.
        Assert.Equal(2, leaper.GetComponent<Gun>().reflects);

        // While a player holds the King, a draw from a deck of only the King finds nothing to deal.
        match.Spawn(1, Vector2.zero, "Void King");
        CardInfo[] deck = Host.Deck;
        CardInfo[] onlyKing = { Host.Card("Void King") };
        CardChoice.instance.cards = onlyKing;
        try
        {
            // The draw must fail, and even then Host.Deck must still be the only-King array rather
            // than a replacement.
            Assert.ThrowsAny<Exception>(() => CardChoice.instance.GetRanomCard());
            Assert.Same(onlyKing, Host.Deck);
        }
        finally
        {
            // Restoring the full deck in finally keeps later tests off the one-card deck even when
            // an assertion above fails.
            CardChoice.instance.cards = deck;
        }
    }
}

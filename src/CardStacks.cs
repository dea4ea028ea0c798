/*
 * Counts how many of a player's current cards carry component T, counting each copy separately; a
 * null player or null player data gives 0.
 */
using System.Linq;
using UnboundLib.Cards;

namespace TelvaTro;

internal static class CardStacks
{
    internal static int Count<T>(Player player) where T : CustomCard
    {
        return player != null && player.data != null
            ? player.data.currentCards.Count(c => c != null && c.GetComponent<T>() != null)
            : 0;
    }
}

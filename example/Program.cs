// The host's part: loads the plug-in as the mod loader does, runs one engine frame, then shows each card in the deck as the game does.
using System;
using TelvaTro;
using UnityEngine;

new GameObject("Mod loader").AddComponent<Plugin>();
Engine.RunFrame();
foreach (CardInfo card in CardChoice.instance.cards)
{
    Console.WriteLine();
    Console.WriteLine(card.cardName + ": " + card.rarity + ", " + card.colorTheme);
    Console.WriteLine("  " + card.cardDescription);
    foreach (CardInfoStat row in card.cardStats)
    {
        Console.WriteLine("  " + (row.positive ? "positive" : "negative") + ": " + row.amount + " " + row.stat);
    }
}

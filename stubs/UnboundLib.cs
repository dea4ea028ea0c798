// Stand-in for UnboundLib, the game's card library: the CustomCard base each card derives from, and BuildCard that puts a card in the game's deck.
using System.Linq;
using UnityEngine;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        protected abstract CardInfoStat[] GetStats();
        protected abstract GameObject GetCardArt();
        public abstract string GetModName();

        /// <summary>
        /// Writes the card's stats on the card's own parts; the game applies them to the player who
        /// picks it.
        /// </summary>
        public virtual void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block)
        {
        }

        /// <summary>
        /// Runs when a player is given the card, with that player's parts.
        /// </summary>
        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);

        /// <summary>
        /// Makes the card object the game deals (its CardInfo, the T component, and the parts that
        /// SetupCard writes on) and puts it in the game's deck.
        /// </summary>
        public static void BuildCard<T>() where T : CustomCard
        {
            GameObject cardObject = new GameObject(typeof(T).Name, typeof(CardInfo), typeof(Gun), typeof(CharacterStatModifiers), typeof(Block), typeof(ApplyCardStats), typeof(T));
            // A card in the deck is a prefab: it takes no part in the frames.
            cardObject.SetActive(false);
            T card = cardObject.GetComponent<T>();
            CardInfo info = cardObject.GetComponent<CardInfo>();
            info.cardName = card.GetTitle();
            info.cardDescription = card.GetDescription();
            info.rarity = card.GetRarity();
            info.colorTheme = card.GetTheme();
            info.cardStats = card.GetStats();
            info.cardArt = card.GetCardArt();
            card.SetupCard(info, cardObject.GetComponent<Gun>(), cardObject.GetComponent<ApplyCardStats>(), cardObject.GetComponent<CharacterStatModifiers>(), cardObject.GetComponent<Block>());
            CardChoice.instance.cards = CardChoice.instance.cards.Append(info).ToArray();
        }
    }
}

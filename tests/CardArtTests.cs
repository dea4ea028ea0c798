/*
 * Checks the card art through the loaded plug-in: every deck card's illustration builds a finite
 * mesh over its frame that changes over time, templates are cached per scene until destroyed,
 * layout waits for a usable frame, and a zero-sized rect yields an empty mesh.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TelvaTro.Tests;

public class CardArtTests
{
    /// <summary>
    /// With no RectTransform parent the anchors span nothing, so this rect is exactly sizeDelta,
    /// centred on the pivot.
    /// </summary>
    private static RectTransform Frame(float width, float height)
    {
        RectTransform frame = (RectTransform)new GameObject("Art frame", typeof(RectTransform)).transform;
        frame.sizeDelta = new Vector2(width, height);
        return frame;
    }

    [Fact]
    public void EachCardsArtDrawsItsSceneOverTheCardFrameAndMoves()
    {
        foreach (CardInfo card in Host.Deck)
        {
            card.ShowArt(Frame(300f, 420f));
            // The frames let the player loop rebuild dirty graphics, which is what fills mesh.
            Host.Frames(3);
            WarpCardArt art = card.cardArt.transform.GetComponentInChildren<WarpCardArt>();
            VertexHelper first = art.mesh;
            Assert.NotEmpty(first.indices);
            Assert.All(first.positions, p => Assert.True(float.IsFinite(p.x) && float.IsFinite(p.y), card.cardName));
            // The backdrop, drawn first, is 2.1 wide in the -1..1 drawing space: the frame grown by 5%.
            Assert.Equal(new[] { -157.5f, 157.5f }, first.positions.Take(4).Select(p => p.x).Distinct().OrderBy(x => x).Select(x => MathF.Round(x, 2)));
            // The y bounds follow the same 5% rule: 420 × 1.05 / 2 = 220.5.
            Assert.Equal(new[] { -220.5f, 220.5f }, first.positions.Take(4).Select(p => p.y).Distinct().OrderBy(y => y).Select(y => MathF.Round(y, 2)));
            // Each rebuild stores a new VertexHelper, so first still holds the earlier positions
            // for this comparison.
            Host.Frames(10, 0.1f);
            Assert.False(first.positions.SequenceEqual(art.mesh.positions), card.cardName);
        }
    }

    [Fact]
    public void TemplatesAreKeptPerSceneUntilDestroyed()
    {
        // Scene values 99 and 98 are each used by only one test here, so neither test gets a
        // template the other made.
        CardArtScene unused = (CardArtScene)99;
        GameObject template = CardArtTemplates.Get(unused);
        Assert.Same(template, CardArtTemplates.Get(unused));
        // Once destroyed, the template compares equal to null, so Get has to build another.
        UnityEngine.Object.Destroy(template);
        GameObject rebuilt = CardArtTemplates.Get(unused);
        Assert.NotSame(template, rebuilt);
        Assert.NotNull(rebuilt.transform.GetComponentInChildren<WarpCardArt>());
    }

    [Fact]
    public void LayoutWaitsForAFrameWiderThanOneAndAZeroRectDrawsNothing()
    {
        RectTransform root = (RectTransform)CardArtTemplates.Get((CardArtScene)98).transform;
        RectTransform frame = Frame(1f, 420f);
        root.SetParent(frame, false);
        Host.Frames(1);
        Assert.Equal(new Vector2(0.5f, 0.5f), root.anchorMin);
        // While the frame is only 1 wide, the root keeps its centred anchors and its own size.
        Assert.Equal(new Vector2(360f, 420f), root.sizeDelta);
        frame.sizeDelta = new Vector2(300f, 420f);
        Host.Frames(1);
        Assert.Equal(Vector2.one, root.anchorMax);
        Assert.Equal(300f, root.rect.width);

        GameObject art = new GameObject("Animated illustration", typeof(RectTransform), typeof(WarpCardArt));
        art.GetComponent<WarpCardArt>().Scene = CardArtScene.VoidKing;
        // A 0 by 0 parent gives the art a rect with no area to draw in.
        art.transform.SetParent(Frame(0f, 0f), false);
        Host.Frames(1);
        Assert.Empty(art.GetComponent<WarpCardArt>().mesh.positions);
        Assert.Empty(art.GetComponent<WarpCardArt>().mesh.indices);
    }
}

/*
 * Creates one off-screen UI object per art scene, holding a rectangle mask, a layout component and
 * a child illustration. Each object is cached in a static dictionary, so every lookup for the same
 * scene returns the same object. The layout component keeps that frame stretched over whatever
 * parent it ends up under.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TelvaTro;

/// <summary>
/// Builds each scene's art template: a masked frame that stretches to its parent, holding the
/// animated illustration.
/// </summary>
internal static class CardArtTemplates
{
    private static readonly Dictionary<CardArtScene, GameObject> Templates = new Dictionary<CardArtScene, GameObject>();

    internal static GameObject Get(CardArtScene scene)
    {
        // The null test uses Unity's object comparison, so a cached template that was destroyed is
        // rebuilt and its stale entry is overwritten.
        if (Templates.TryGetValue(scene, out GameObject existing) && existing != null)
        {
            return existing;
        }

        GameObject template = new GameObject(
            "Quill's Cards Art - " + scene,
            typeof(RectTransform),
            typeof(RectMask2D),
            typeof(ArtFrameLayout));
        // Puts the unparented template far from the play area.
        template.transform.position = new Vector3(100000f, 100000f, 0f);
        RectTransform root = (RectTransform)template.transform;
        // Default size, kept until ArtFrameLayout finds a usable parent.
        root.sizeDelta = new Vector2(360f, 420f);

        GameObject illustration = new GameObject("Animated illustration", typeof(RectTransform), typeof(WarpCardArt));
        illustration.transform.SetParent(template.transform, false);
        illustration.GetComponent<WarpCardArt>().Scene = scene;

        Object.DontDestroyOnLoad(template);
        Templates[scene] = template;
        return template;
    }
}

public sealed class ArtFrameLayout : MonoBehaviour
{
    private void LateUpdate()
    {
        RectTransform self = transform as RectTransform;
        RectTransform parent = transform.parent as RectTransform;
        // The frame keeps its current size, such as the 360 by 420 default, while the parent is
        // missing, is not a UI rect, or is at most 1 unit wide or tall.
        if (self == null || parent == null || parent.rect.width <= 1f || parent.rect.height <= 1f)
        {
            return;
        }

        self.anchorMin = Vector2.zero;
        self.anchorMax = Vector2.one;
        self.pivot = new Vector2(0.5f, 0.5f);
        self.offsetMin = Vector2.zero;
        self.offsetMax = Vector2.zero;
        self.localScale = Vector3.one;
    }
}

// Stand-in for the Unity engine's renderers and textures (UnityEngine). Nothing is drawn.
namespace UnityEngine;

public class Renderer : Behaviour
{
    public int sortingLayerID;
    public int sortingOrder;
}

public sealed class SpriteRenderer : Renderer
{
    public Sprite sprite;
    public Color color = Color.white;
}

public sealed class TrailRenderer : Renderer
{
    /// <summary>
    /// Drops the trail drawn so far; the stand-in draws none.
    /// </summary>
    public void Clear()
    {
    }
}

public sealed class Sprite : Object
{
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
    {
        return new Sprite { name = texture.name };
    }
}

/// <summary>
/// A texture's pixels go to the graphics card, which the stand-in has not.
/// </summary>
public sealed class Texture2D : Object
{
    public Texture2D(int width, int height, TextureFormat format, bool mipChain)
    {
    }

    public FilterMode filterMode;
    public TextureWrapMode wrapMode;

    public void SetPixels(Color[] colors)
    {
    }

    public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
    {
    }
}

public enum TextureFormat
{
    RGBA32
}

public enum FilterMode
{
    Bilinear
}

public enum TextureWrapMode
{
    Clamp
}

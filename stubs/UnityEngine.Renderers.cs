// Stand-in for the Unity engine's renderers and textures (UnityEngine). Nothing is drawn: they keep what they are given.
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
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }
    public Vector2 pivot { get; private set; }
    public float pixelsPerUnit { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
    {
        return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }
}

public sealed class Texture2D : Object
{
    private Color[] pixels;

    public Texture2D(int width, int height, TextureFormat format, bool mipChain)
    {
        this.width = width;
        this.height = height;
        pixels = new Color[width * height];
    }

    public int width { get; }
    public int height { get; }
    public FilterMode filterMode;
    public TextureWrapMode wrapMode;

    public void SetPixels(Color[] colors)
    {
        pixels = (Color[])colors.Clone();
    }

    /// <summary>
    /// Uploads the pixels to the graphics card, which the stand-in has not.
    /// </summary>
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

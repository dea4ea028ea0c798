// Stand-in for Unity's UI module (UnityEngine.UI): graphics that fill their mesh in OnPopulateMesh, and the rect mask.
using System.Collections.Generic;

namespace UnityEngine.UI;

/// <summary>
/// The mesh a graphic fills: vertices with colour, and triangles as index triples.
/// </summary>
public sealed class VertexHelper
{
    public readonly List<Vector3> positions = new List<Vector3>();
    public readonly List<Color> colors = new List<Color>();
    public readonly List<int> indices = new List<int>();
    public int currentVertCount => positions.Count;

    public void Clear()
    {
        positions.Clear();
        colors.Clear();
        indices.Clear();
    }

    public void AddVert(Vector3 position, Color color, Vector2 uv0)
    {
        positions.Add(position);
        colors.Add(color);
    }

    public void AddTriangle(int idx0, int idx1, int idx2)
    {
        indices.Add(idx0);
        indices.Add(idx1);
        indices.Add(idx2);
    }
}

/// <summary>
/// A UI element drawn from a mesh. Marked dirty, it is rebuilt at the end of the engine's frame.
/// </summary>
public abstract class Graphic : Behaviour
{
    private static readonly List<Graphic> Dirty = new List<Graphic>();
    public bool raycastTarget = true;
    public RectTransform rectTransform => transform as RectTransform;

    /// <summary>
    /// The mesh of the last rebuild, in the rect's own space around its pivot.
    /// </summary>
    public VertexHelper mesh { get; private set; }

    protected virtual void Awake()
    {
    }

    public void SetVerticesDirty()
    {
        if (!Dirty.Contains(this))
        {
            Dirty.Add(this);
        }
    }

    protected virtual void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }

    internal static void RebuildDirty()
    {
        foreach (Graphic graphic in Dirty.ToArray())
        {
            if (graphic.isActiveAndEnabled)
            {
                VertexHelper vh = new VertexHelper();
                graphic.OnPopulateMesh(vh);
                graphic.mesh = vh;
            }
        }
        Dirty.Clear();
    }
}

public abstract class MaskableGraphic : Graphic
{
}

/// <summary>
/// Clips its children to its rect when drawn; the stand-in draws nothing.
/// </summary>
public sealed class RectMask2D : Behaviour
{
}

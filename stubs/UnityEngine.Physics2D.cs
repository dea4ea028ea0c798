// Stand-in for the Unity engine's 2D physics queries (UnityEngine): box colliders, layer masks and the circle cast.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// <summary>
/// A box collider: size around the object's position.
/// </summary>
public class Collider2D : Behaviour
{
    public Vector2 size = Vector2.one;
    public bool isTrigger;
    public Bounds bounds => new Bounds(transform.position, size);
}

public struct LayerMask
{
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
}

public struct RaycastHit2D
{
    public Collider2D collider;
    public Vector2 point;
    public Vector2 normal;
    public float distance;
}

public static class Physics2D
{
    /// <summary>
    /// Every enabled collider on a layer of the mask that a circle of that radius touches while it
    /// is swept from origin along direction for distance, nearest first.
    /// </summary>
    public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
    {
        Vector2 along = direction.normalized;
        List<RaycastHit2D> hits = new List<RaycastHit2D>();
        foreach (Collider2D collider in Resources.FindObjectsOfTypeAll<Collider2D>())
        {
            if (!collider.isActiveAndEnabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
            {
                continue;
            }
            if (Sweep(origin, along, distance, collider.bounds, radius, out float at, out Vector2 normal))
            {
                hits.Add(new RaycastHit2D { collider = collider, distance = at, normal = normal, point = origin + along * at - normal * radius });
            }
        }
        return hits.OrderBy(h => h.distance).ToArray();
    }

    /// <summary>
    /// Slab test of the circle's centre against the box grown by the radius on every side, its
    /// corners taken as square; a circle that starts inside hits at distance 0.
    /// </summary>
    private static bool Sweep(Vector2 origin, Vector2 along, float length, Bounds box, float radius, out float enter, out Vector2 normal)
    {
        enter = 0f;
        normal = -along;
        float exit = length;
        for (int axis = 0; axis < 2; axis++)
        {
            float start = axis == 0 ? origin.x : origin.y;
            float step = axis == 0 ? along.x : along.y;
            float low = (axis == 0 ? box.min.x : box.min.y) - radius;
            float high = (axis == 0 ? box.max.x : box.max.y) + radius;
            if (Math.Abs(step) < 1e-6f)
            {
                if (start < low || start > high)
                {
                    return false;
                }
                continue;
            }
            float near = (low - start) / step;
            float far = (high - start) / step;
            if (near > far)
            {
                (near, far) = (far, near);
            }
            if (near > enter)
            {
                enter = near;
                normal = axis == 0 ? new Vector2(-Math.Sign(step), 0f) : new Vector2(0f, -Math.Sign(step));
            }
            exit = Math.Min(exit, far);
            if (enter > exit)
            {
                return false;
            }
        }
        return true;
    }
}

/*
 * Makes a projectile that crosses the camera viewport edge while moving outward reappear just
 * inside the opposite edge, spending one warp from that axis's count. The owning client picks the
 * destination and the new counts. When a ChildRPC and PhotonView exist, it sends them by RPC so
 * every client runs ApplyWarp with the same values; without them it applies the warp locally. A
 * prefix on ScreenEdgeBounce.Update skips the usual edge bounce while a warp happens or is
 * pending. A prefix on RayHitReflect.DoHitEffect lets transform-less hits pass through when the
 * matching axis still has warps.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace TelvaTro
{
    public sealed class WarpProjectile : MonoBehaviour
    {
        private const string RpcKey = "TelvaTro_AxisWarp";

        internal int HorizontalRemaining;
        internal int VerticalRemaining;
        internal bool HasWarped;
        private MoveTransform movement;
        private RayCastTrail ray;
        private ChildRPC rpc;
        private PhotonView view;
        /// <summary>
        /// Set when a warp is requested and cleared in ApplyWarp, so the owner sends only one
        /// request while an RPC is in flight.
        /// </summary>
        private bool requestPending;

        internal bool HasWarps => HorizontalRemaining > 0 || VerticalRemaining > 0;

        internal void Initialize(int horizontal, int vertical)
        {
            HorizontalRemaining = horizontal;
            VerticalRemaining = vertical;
            movement = GetComponent<MoveTransform>();
            ray = GetComponent<RayCastTrail>();
            rpc = GetComponent<ChildRPC>();
            view = GetComponent<PhotonView>();
            if (rpc != null)
                rpc.childRPCsVector2Vector2IntInt[RpcKey] = ApplyWarp;
        }

        private void Update()
        {
            CheckEdge();
        }

        internal bool CheckEdge()
        {
            if (!HasWarps || movement == null)
                return false;
            Camera camera = MainCam.instance != null ? MainCam.instance.GetComponent<Camera>() : Camera.main;
            if (camera == null)
                return false;
            Vector3 edge = camera.WorldToViewportPoint(transform.position);
            // An axis counts only when past the edge and still moving outward. For example, x at
            // 1.03 with positive x velocity qualifies, but a projectile already heading back
            // inward does not.
            bool horizontal = HorizontalRemaining > 0 &&
                ((edge.x <= 0f && movement.velocity.x < 0f) || (edge.x >= 1f && movement.velocity.x > 0f));
            bool vertical = VerticalRemaining > 0 &&
                ((edge.y <= 0f && movement.velocity.y < 0f) || (edge.y >= 1f && movement.velocity.y > 0f));
            if (!horizontal && !vertical)
                return requestPending;
            // Non-owners still report true so their bounce is suppressed, but only the owner
            // issues the warp.
            if (requestPending || (view != null && !view.IsMine))
                return true;
            if (horizontal)
                edge.x = edge.x <= 0f ? 0.992f : 0.008f;
            if (vertical)
                edge.y = edge.y <= 0f ? 0.992f : 0.008f;
            Vector3 destination = camera.ViewportToWorldPoint(edge);
            requestPending = true;
            // Computed before sending so all clients receive identical counts instead of each
            // decrementing its own.
            int nextHorizontal = HorizontalRemaining - (horizontal ? 1 : 0);
            int nextVertical = VerticalRemaining - (vertical ? 1 : 0);
            if (rpc != null && view != null)
                rpc.CallFunction(RpcKey, (Vector2)destination, (Vector2)movement.velocity, nextHorizontal, nextVertical);
            else
                ApplyWarp(destination, movement.velocity, nextHorizontal, nextVertical);
            return true;
        }

        private void ApplyWarp(Vector2 destination, Vector2 velocity, int horizontal, int vertical)
        {
            HasWarped = true;
            HorizontalRemaining = Mathf.Max(0, horizontal);
            VerticalRemaining = Mathf.Max(0, vertical);
            transform.position = new Vector3(destination.x, destination.y, transform.position.z);
            if (movement != null)
                movement.velocity = velocity;
            if (ray != null)
                ray.MoveRay();
            foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>())
                trail.Clear();
            requestPending = false;
        }
    }

    [HarmonyPatch(typeof(ScreenEdgeBounce), "Update")]
    static class WarpBeforeVoidBounce
    {
        [HarmonyPriority(Priority.First)]
        static bool Prefix(ScreenEdgeBounce __instance)
        {
            WarpProjectile projectile = __instance.GetComponentInParent<WarpProjectile>();
            // Returning false skips the original bounce whenever CheckEdge reports a warp done or
            // pending.
            return projectile == null || !projectile.CheckEdge();
        }
    }

    [HarmonyPatch(typeof(RayHitReflect), "DoHitEffect")]
    static class ReserveBounces
    {
        [HarmonyPriority(Priority.First)]
        static bool Prefix(RayHitReflect __instance, HitInfo hit, ref HasToReturn __result)
        {
            WarpProjectile projectile = __instance.GetComponentInParent<WarpProjectile>();
            if (projectile == null || !projectile.HasWarps)
                return true;
            // A hit with a transform is a wall or object and bounces as usual.
            if (hit != null && hit.transform != null)
                return true;
            if (hit != null)
            {
                // Picks the axis from the normal's larger component, so a normal of (1, 0) uses
                // the horizontal count.
                int reserved = Mathf.Abs(hit.normal.x) > Mathf.Abs(hit.normal.y)
                    ? projectile.HorizontalRemaining
                    : projectile.VerticalRemaining;
                if (reserved <= 0)
                    return true;
            }
            // Reports the hit as continuing and skips the original reflection, keeping the bounce
            // for a later warp.
            __result = HasToReturn.canContinue;
            return false;
        }
    }
}

/*
 * Adds a void status system to players. A transpiler reroutes the projectile damage and knockback
 * calls in RPCA_DoHit through ApplyHit and ApplyBulletForce, which can scale damage, turn a hit
 * into purple damage over time, or add a magnet impulse. VoidWorldStatus is a per-character
 * component created on demand by Get. It owns small timer classes (leap charges, hunt marks, king
 * charge, magnet cooldown, king warp window, damage clocks) and advances them all from Update. The
 * owning client broadcasts touches, leaps, blocks and converted hits through ChildRPC with a
 * server timestamp, and each receiver shortens its timers by the message age.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace TelvaTro;

[HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
internal static class HunterBulletConversion {
    /// <summary>
    /// Each matched instance call gets the ProjectileHit (argument 0 of the patched method) pushed
    /// just before it, and is then turned into a static call. The receiver and original arguments
    /// stay on the stack, so the static replacement receives them in order, with the projectile as
    /// its last parameter.
    /// </summary>
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {
        var call = AccessTools.Method(typeof(Damagable), nameof(Damagable.CallTakeDamage), new[] {
            typeof(Vector2), typeof(Vector2), typeof(GameObject), typeof(Player), typeof(bool)
        });
        var forceCall = AccessTools.Method(typeof(HealthHandler), nameof(HealthHandler.CallTakeForce), new[] {
            typeof(Vector2), typeof(ForceMode2D), typeof(bool), typeof(bool), typeof(float)
        });
        int matches = 0, forceMatches = 0;
        foreach (var instruction in instructions) {
            if (instruction.Calls(call)) {
                // The call's labels move onto the new load, so any jump that targeted the call now
                // runs the load first; otherwise a branch would skip it and leave the stack one
                // value short.
                var load = new CodeInstruction(OpCodes.Ldarg_0) { labels = new List<Label>(instruction.labels) };
                instruction.labels.Clear();
                yield return load;
                instruction.opcode = OpCodes.Call;
                instruction.operand = AccessTools.Method(typeof(HunterBulletConversion), nameof(ApplyHit));
                ++matches;
            } else if (instruction.Calls(forceCall)) {
                var load = new CodeInstruction(OpCodes.Ldarg_0) { labels = new List<Label>(instruction.labels) };
                instruction.labels.Clear();
                yield return load;
                instruction.opcode = OpCodes.Call;
                instruction.operand = AccessTools.Method(typeof(HunterBulletConversion), nameof(ApplyBulletForce));
                ++forceMatches;
            }
            yield return instruction;
        }
        // The counts pin the patch to the expected method shape: two damage sites and one force
        // site. If the game method changes, patching fails loudly instead of leaving a call site
        // unrouted.
        if (matches != 2) throw new InvalidOperationException("Zip's Void Cards: expected two projectile damage call sites, found " + matches);
        if (forceMatches != 1) throw new InvalidOperationException("Zip's Void Cards: expected one projectile force call, found " + forceMatches);
    }

    /// <summary>
    /// Adds magnet pull only to impulse knockback against a target that is not blocking. The final
    /// force always goes through the original CallTakeForce.
    /// </summary>
    private static void ApplyBulletForce(HealthHandler health, Vector2 force, ForceMode2D mode, bool ignoreMass,
        bool ignoreBlock, float flying, ProjectileHit projectile) {
        if (projectile != null && projectile.ownPlayer != null && mode == ForceMode2D.Impulse &&
            !health.GetComponent<Block>().IsBlocking()) {
            var attacker = VoidWorldStatus.Get(projectile.ownPlayer.data);
            if (attacker != null) force = attacker.AddMagnetForce(health.GetComponent<CharacterData>(), force, ignoreMass);
        }
        health.CallTakeForce(force, mode, ignoreMass, ignoreBlock, flying);
    }

    /// <summary>
    /// A hit is converted only if it lands on a HealthHandler whose character can take void hits
    /// and is not blocking, and the projectile belongs to the credited attacker. Everything else,
    /// including zero damage, falls through to the normal CallTakeDamage call.
    /// </summary>
    private static void ApplyHit(Damagable target, Vector2 damage, Vector2 point, GameObject weapon, Player attacker, bool lethal, ProjectileHit projectile) {
        var health = target as HealthHandler;
        var status = health != null ? VoidWorldStatus.Get(health.GetComponent<CharacterData>()) : null;
        if (damage != Vector2.zero && status != null && status.CanReceiveVoidHit && attacker != null &&
            projectile != null && projectile.ownPlayer == attacker && !health.GetComponent<Block>().IsBlocking()) {
            // Hunter bonus needs both a VoidHunter card and a live mark from this attacker;
            // MarkedBy is always false for a king target.
            var hunter = CardStacks.Count<VoidHunter>(attacker) > 0 && status.MarkedBy(attacker);
            var weak = CardStacks.Count<WeakenedVoidBullets>(attacker) > 0;
            var warp = projectile.GetComponent<WarpProjectile>();
            var warped = warp != null && warp.HasWarped;
            // The multiplier is also applied to hits that are not converted. For example, a warped
            // bullet hitting a king with neither hunter nor weak set still deals 0.5x through the
            // normal path below. A marked hunter hit deals 2x.
            damage *= VoidCombatRules.HitMultiplier(hunter, status.IsKing, warped);
            if (hunter || weak) {
                projectile.projectileColor = VoidStatusVisuals.Purple;
                // Converted damage is not dealt now; ConvertHit spreads it over eight ticks
                // through the status component, so the early return skips immediate damage.
                status.ConvertHit(damage, point, attacker, hunter, lethal);
                return;
            }
        }
        target.CallTakeDamage(damage, point, weapon, attacker, lethal);
    }
}

[HarmonyPatch(typeof(CharacterStatModifiers), "GetSlow")]
internal static class VoidHunterSlow {
    /// <summary>
    /// Takes the larger of the game's slow and the strongest active void slow, so the two never add
    /// together.
    /// </summary>
    private static void Postfix(CharacterStatModifiers __instance, ref float __result) {
        var status = __instance.GetComponent<VoidWorldStatus>();
        if (status != null) __result = Mathf.Max(status.VoidSlow, __result);
    }
}

/// <summary>
/// Sliding window limiting king warps to 10 per 3 seconds of ticked time. For example, 10 uses at
/// clock 0 make the 11th fail until Tick has moved the clock to 3, when all 10 expire together.
/// </summary>
internal sealed class KingWarpWindow {
    private readonly Queue<float> times = new();
    private float clock;
    internal bool TryUse() {
        while (times.Count > 0 && clock - times.Peek() >= 3f) times.Dequeue();
        if (times.Count >= 10) return false;
        times.Enqueue(clock);
        return true;
    }
    /// <summary>
    /// Negative dt is ignored, so the clock never runs backwards and expired entries cannot come
    /// back.
    /// </summary>
    internal void Tick(float dt) => clock += Math.Max(0f, dt);
    internal void Reset() {
        times.Clear();
        clock = 0f;
    }
}

/// <summary>
/// Ten-second cooldown between magnet pulls; Ready when nothing remains.
/// </summary>
internal sealed class MagnetCooldown {
    internal float Remaining { get; private set; }
    internal bool Ready => Remaining <= 0f;
    internal bool TryStart() {
        if (!Ready) return false;
        Remaining = 10f;
        return true;
    }
    /// <summary>
    /// Starts the cooldown on a receiver minus the message age, so clients finish together. An age
    /// of 0.2 leaves 9.8 seconds.
    /// </summary>
    internal void Receive(float age) => Remaining = Math.Max(0f, 10f - Math.Max(0f, age));
    internal void Tick(float dt) => Remaining = Math.Max(0f, Remaining - Math.Max(0f, dt));
    internal void Reset() => Remaining = 0f;
}

/// <summary>
/// Counts the king's separate arrivals outside the bounds, capped at 20. Only a transition from
/// inside to outside counts. Staying outside adds nothing, and an arrival made by warping sets the
/// touching flag without counting.
/// </summary>
internal sealed class KingCharge {
    private bool touching;
    internal int Touches { get; private set; }
    internal bool Observe(bool outside, bool warped) {
        if (!outside) {
            touching = false;
            return false;
        }
        if (touching) return false;
        touching = true;
        if (warped) return false;
        Touches = Math.Min(20, Touches + 1);
        return true;
    }
    internal void Receive(int touches) => Touches = Math.Max(0, Math.Min(20, touches));
    /// <summary>
    /// Turns stored touches into a multiplier and empties the store. 5 touches give 1.5, and the
    /// cap of 20 gives at most 3.0.
    /// </summary>
    internal float Consume() {
        float multiplier = 1f + Touches * 0.1f;
        Touches = 0;
        return multiplier;
    }
    internal void Reset() {
        Touches = 0;
        touching = false;
    }
}

internal static class VoidCombatRules {
    /// <summary>
    /// Hunter doubles damage and a warped bullet on a king halves it; with both it would be 2 × 0.5
    /// = 1.
    /// </summary>
    internal static float HitMultiplier(bool hunter, bool king, bool warped) => (hunter ? 2f : 1f) * (king && warped ? 0.5f : 1f);
    internal static float Slow(bool hunter) => hunter ? 0.5f : 0.3f;
    /// <summary>
    /// Kings take nothing; otherwise each resistance halves and each weakened stack adds 20
    /// percent. One resistance and two weakened give 0.5 × 1.44 = 0.72.
    /// </summary>
    internal static float EnvironmentMultiplier(int resistance, int weakened, bool king) => king
        ? 0f : (float)(Math.Pow(0.5, resistance) * Math.Pow(1.2, weakened));

    /// <summary>
    /// Never below 110. Outward speed 5 gives 5 × 22 = 110; outward speed −20 gives 5 × (12 + 20) =
    /// 160, so targets moving against the direction get pulled harder.
    /// </summary>
    internal static float MagnetImpulse(float outwardSpeed) => 5f * Math.Max(22f, 12f - outwardSpeed);
}

/// <summary>
/// Leap charges with one shared 10-second recharge that refills a single charge at a time.
/// </summary>
internal sealed class LeapCharges {
    internal int Maximum { get; private set; }
    internal int Available { get; private set; }
    internal float RechargeRemaining { get; private set; }
    /// <summary>
    /// Raising the maximum adds the difference as free charges; lowering it clamps the available
    /// count. Maximum 1 with 0 available, configured to 2, gives 1 available. Recharge stops once
    /// full.
    /// </summary>
    internal void Configure(int maximum) {
        maximum = Math.Max(0, maximum);
        Available = Math.Min(maximum, Available + Math.Max(0, maximum - Maximum));
        Maximum = maximum;
        if (Available >= Maximum) RechargeRemaining = 0f;
    }
    /// <summary>
    /// The recharge starts only if none is running, shortened by network age but kept above zero so
    /// Tick still sees it as active.
    /// </summary>
    internal bool Consume(float networkAge = 0f) {
        if (Available <= 0) return false;
        --Available;
        if (RechargeRemaining <= 0f) RechargeRemaining = Math.Max(0.001f, 10f - networkAge);
        return true;
    }
    /// <summary>
    /// Applies a count sent by the leaping client, clamped to 0..Maximum, and starts the aged
    /// recharge if charges are missing and none is running.
    /// </summary>
    internal void Receive(int available, float networkAge) {
        Available = Math.Min(Maximum, Math.Max(0, available));
        if (Available < Maximum && RechargeRemaining <= 0f) RechargeRemaining = Math.Max(0.001f, 10f - networkAge);
    }
    /// <summary>
    /// Loops so one large dt can refill several charges. With maximum 2, none available, 3 seconds
    /// left and dt 15: 3 seconds refill one charge and reset to 10, then the remaining 12 refill
    /// the second and the loop stops at full.
    /// </summary>
    internal void Tick(float dt) {
        dt = Math.Max(0f, dt);
        while (Available < Maximum && dt > 0f) {
            if (RechargeRemaining <= 0f) RechargeRemaining = 10f;
            float used = Math.Min(dt, RechargeRemaining);
            RechargeRemaining -= used;
            dt -= used;
            // The small tolerance absorbs float leftovers from the subtraction, so a charge is not
            // held back by a tiny remainder.
            if (RechargeRemaining <= 0.00001f) {
                ++Available;
                RechargeRemaining = Available < Maximum ? 10f : 0f;
            }
        }
    }
    internal void Reset() {
        Available = Maximum;
        RechargeRemaining = 0f;
    }
}

/// <summary>
/// Hunt marks per hunter playerID, each lasting 8 seconds minus the message age. Marking again
/// refreshes the timer, and marks aged 8 seconds or more are never added.
/// </summary>
internal sealed class HuntMarks {
    private readonly Dictionary<int, float> timers = new();
    internal bool Any => timers.Count > 0;
    internal void Mark(int hunter, float age) {
        if (age < 8f) timers[hunter] = Math.Max(0f, 8f - age);
    }
    internal bool Contains(int hunter) => timers.ContainsKey(hunter);
    internal void Tick(float dt) {
        // Iterates over a copy of the keys because entries are changed and removed during the
        // loop.
        foreach (var hunter in new List<int>(timers.Keys)) {
            timers[hunter] -= Math.Max(0f, dt);
            if (timers[hunter] <= 0f) timers.Remove(hunter);
        }
    }
    internal void Clear() => timers.Clear();
}

/// <summary>
/// Paces one hit into 8 ticks, 0.25 seconds apart, starting from the message age. Tick returns how
/// many ticks have become due since the last call: with age 0.6, the first Tick(0) returns 2.
/// </summary>
internal sealed class VoidDamageClock {
    private float elapsed;
    private int delivered;
    internal bool Finished => delivered == 8;
    internal VoidDamageClock(float age) => elapsed = Math.Max(0f, age);
    internal int Tick(float dt) {
        elapsed += Math.Max(0f, dt);
        int due = Math.Min(8, (int)(elapsed / 0.25f));
        int ticks = Math.Max(0, due - delivered);
        delivered += ticks;
        return ticks;
    }
}

public sealed class VoidWorldStatus : MonoBehaviour {
    private const string TouchEvent = "TallaZo_Touch";
    private const string LeapEvent = "TallaZo_Leap";
    private const string KingWarpEvent = "TallaZo_KingWarp";
    private const string KingChargeEvent = "TallaZo_KingCharge";
    private const string KingBlockEvent = "TallaZo_KingBlock";
    private const string DamageEvent = "TallaZo_Damage";
    private const string WeakDamageEvent = "TallaZo_WeakDamage";
    private const string MagnetEvent = "TallaZo_Magnet";

    /// <summary>
    /// Field references into private fields of PlayerVelocity and SyncPlayerMovement; they are read
    /// and written directly by the status code.
    /// </summary>
    private static readonly AccessTools.FieldRef<PlayerVelocity, bool> Simulated = AccessTools.FieldRefAccess<PlayerVelocity, bool>("simulated");
    private static readonly AccessTools.FieldRef<PlayerVelocity, Vector2> Velocity = AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity");
    private static readonly AccessTools.FieldRef<PlayerVelocity, float> Mass = AccessTools.FieldRefAccess<PlayerVelocity, float>("mass");
    private static readonly AccessTools.FieldRef<SyncPlayerMovement, List<PlayerSyncPackage>> Packages = AccessTools.FieldRefAccess<SyncPlayerMovement, List<PlayerSyncPackage>>("syncPackages");

    /// <summary>
    /// One converted hit being delivered: the damage per tick (a eighth of the total), the credited
    /// attacker, the slow it applies while active, and the lethal flag.
    /// </summary>
    private sealed class DamagePacket {
        internal VoidDamageClock Clock;
        internal Vector2 TickDamage;
        internal Vector2 Position;
        internal Player Attacker;
        internal float Slow;
        internal bool Lethal;
    }

    private CharacterData data;
    private ChildRPC rpc;
    private float touchThrottle;
    /// <summary>
    /// Set while a leap or king warp message is in flight so TryLeap does not send a second one;
    /// Teleport and the failed receive paths clear it.
    /// </summary>
    private bool leapPending;
    private bool kingReboundPending;
    private readonly List<DamagePacket> damage = new();
    internal readonly LeapCharges Leaps = new();
    internal readonly HuntMarks Marks = new();
    internal readonly KingCharge King = new();
    internal readonly MagnetCooldown Magnet = new();
    internal readonly KingWarpWindow KingWarps = new();
    private VoidStatusVisuals visuals;

    internal bool IsVoidDamaged => damage.Count > 0 && !Immune;
    internal float VoidSlow {
        get {
            float result = 0f;
            if (!Immune) foreach (var packet in damage) result = Mathf.Max(result, packet.Slow);
            return result;
        }
    }
    /// <summary>
    /// Void hits need a live, playing, non-respawning character whose PlayerVelocity is simulated.
    /// </summary>
    internal bool CanReceiveVoidHit => data != null && data.isPlaying && !data.dead &&
        !data.healthHandler.isRespawning && data.playerVel != null && Simulated(data.playerVel);

    /// <summary>
    /// Adds the component on first use, so any character can be given a status lazily from a hit or
    /// a force call.
    /// </summary>
    internal static VoidWorldStatus Get(CharacterData data) {
        if (data == null) return null;
        var result = data.GetComponent<VoidWorldStatus>();
        return result != null ? result : data.gameObject.AddComponent<VoidWorldStatus>();
    }

    internal bool IsKing => data != null && CardStacks.Count<VoidKing>(data.player) > 0;
    private bool Immune {
        get {
            var controller = GetComponent<VoidAbilityController>();
            return controller != null && controller.State.VoidImmune;
        }
    }

    /// <summary>
    /// Registers each event name in the ChildRPC dictionary for its signature. Without a ChildRPC
    /// nothing is registered, and the senders call the receive methods directly instead.
    /// </summary>
    private void Awake() {
        data = GetComponent<CharacterData>();
        rpc = GetComponent<ChildRPC>();
        if (rpc == null) return;
        rpc.childRPCsInt[TouchEvent] = ReceiveTouch;
        rpc.childRPCsVector2Vector2IntInt[LeapEvent] = ReceiveLeap;
        rpc.childRPCsVector2Vector2IntInt[KingWarpEvent] = ReceiveKingWarp;
        rpc.childRPCsInt[KingChargeEvent] = ReceiveKingCharge;
        rpc.childRPCs[KingBlockEvent] = ReceiveKingBlock;
        rpc.childRPCsVector2Vector2IntInt[DamageEvent] = (p, v, i, s) => ReceiveDamage(p, v, i, s, true);
        rpc.childRPCsVector2Vector2IntInt[WeakDamageEvent] = (p, v, i, s) => ReceiveDamage(p, v, i, s, false);
        rpc.childRPCsVector2Vector2IntInt[MagnetEvent] = ReceiveMagnet;
    }

    /// <summary>
    /// Message age in seconds from server milliseconds, clamped to 0..30, and always 0 offline.
    /// </summary>
    private static float Age(int stamp) => PhotonNetwork.OfflineMode
        ? 0f : Mathf.Clamp((PhotonNetwork.ServerTimestamp - stamp) / 1000f, 0f, 30f);

    /// <summary>
    /// Runs only on the owning client, at most once per 0.09 seconds, and only if an enemy with
    /// VoidHunter is in the game and this character is not a king.
    /// </summary>
    internal void BroadcastTouch() {
        if (data == null || data.view == null || !data.view.IsMine || touchThrottle > 0f || PlayerManager.instance == null) return;
        bool hasHunter = false;
        foreach (var player in PlayerManager.instance.players)
            if (player != null && player.teamID != data.player.teamID && CardStacks.Count<VoidHunter>(player) > 0) hasHunter = true;
        if (!hasHunter || IsKing) return;
        touchThrottle = 0.09f;
        int stamp = PhotonNetwork.ServerTimestamp;
        if (rpc != null) rpc.CallFunction(TouchEvent, stamp);
        else ReceiveTouch(stamp);
    }

    /// <summary>
    /// Each receiver marks this character for every enemy hunter, shortened by the message age.
    /// </summary>
    private void ReceiveTouch(int stamp) {
        if (data == null || data.dead || IsKing || PlayerManager.instance == null) return;
        foreach (var player in PlayerManager.instance.players)
            if (player != null && player != data.player && player.teamID != data.player.teamID &&
                CardStacks.Count<VoidHunter>(player) > 0) Marks.Mark(player.playerID, Age(stamp));
    }

    /// <summary>
    /// Non-kings keep no charge. For a king, only a counted arrival sends the new total, so
    /// receivers overwrite their count instead of counting touches themselves.
    /// </summary>
    internal void ObserveBoundary(bool outside, bool warping) {
        if (!IsKing) {
            King.Reset();
            return;
        }
        if (!King.Observe(outside, warping)) return;
        if (rpc != null) rpc.CallFunction(KingChargeEvent, King.Touches);
        else ReceiveKingCharge(King.Touches);
    }
    private void ReceiveKingCharge(int count) {
        if (IsKing && !data.dead) King.Receive(count);
    }

    /// <summary>
    /// Wraps an owning player who has reached the bounds to the opposite side. A return of true
    /// means a leap is sent or already pending; false means nothing happened.
    /// </summary>
    internal bool TryLeap(Vector3 lower, Vector3 upper) {
        if (!CanReceiveVoidHit || data.view == null || !data.view.IsMine) return false;
        if (leapPending) return true;
        Vector3 destination = data.transform.position;
        bool x = destination.x <= lower.x || destination.x >= upper.x;
        bool y = destination.y <= lower.y || destination.y >= upper.y;
        if (!x && !y) return false;
        // A drop is a king at the bottom, falling and holding down; it needs no leap charge and
        // moves the player to the top instead of wrapping.
        bool drop = IsKing && destination.y <= lower.y && Velocity(data.playerVel).y < 0f && data.input != null &&
            data.input.direction.y < -0.5f;
        Leaps.Configure(CardStacks.Count<VoidLeaper>(data.player));
        if (!drop && Leaps.Available <= 0) return false;
        // Kings use a warp slot for drops and for ordinary leaps alike.
        if (IsKing && !KingWarps.TryUse()) return false;
        BroadcastTouch();
        // The padding is the collider's half size plus 0.15, capped at a tenth of the span. With x
        // bounds −20..20 and an extent of 0.5, leaving at x 20.3 lands at −19.35.
        float padX = data.mainCol != null ? data.mainCol.bounds.extents.x + 0.15f : 1.5f;
        float padY = data.mainCol != null ? data.mainCol.bounds.extents.y + 0.15f : 1.5f;
        padX = Mathf.Min(padX, (upper.x - lower.x) * 0.1f);
        padY = Mathf.Min(padY, (upper.y - lower.y) * 0.1f);
        if (drop) {
            destination.x = Mathf.Clamp(destination.x, lower.x + padX, upper.x - padX);
            destination.y = upper.y - padY;
        } else {
            if (x) destination.x = destination.x <= lower.x ? upper.x - padX : lower.x + padX;
            if (y) destination.y = destination.y <= lower.y ? upper.y - padY : lower.y + padY;
        }
        leapPending = true;
        int stamp = PhotonNetwork.ServerTimestamp;
        // The charge is not spent locally; the sent count, one less than available, is applied by
        // ReceiveLeap.
        if (rpc != null) rpc.CallFunction(drop ? KingWarpEvent : LeapEvent, (Vector2)destination, Velocity(data.playerVel), Leaps.Available - 1, stamp);
        else if (drop) ReceiveKingWarp(destination, Velocity(data.playerVel), 0, stamp);
        else ReceiveLeap(destination, Velocity(data.playerVel), Leaps.Available - 1, stamp);
        return true;
    }

    private void ReceiveLeap(Vector2 destination, Vector2 velocity, int remaining, int stamp) {
        // A dead receiver drops the leap but still clears the pending flag so later leaps are not
        // blocked.
        if (data == null || data.dead) { leapPending = false; return; }
        Leaps.Configure(CardStacks.Count<VoidLeaper>(data.player));
        Leaps.Receive(remaining, Age(stamp));
        Teleport(destination, velocity);
    }

    private void ReceiveKingWarp(Vector2 destination, Vector2 velocity, int unused, int stamp) {
        if (!IsKing || data.dead) {
            leapPending = false;
            return;
        }
        Teleport(destination, velocity);
    }

    /// <summary>
    /// After moving, wall collisions are skipped for two frames, buffered sync packages are
    /// cleared, and trails are emptied. The clears keep queued movement data from pulling the
    /// player back and keep trails from drawing across the map.
    /// </summary>
    private void Teleport(Vector2 destination, Vector2 velocity) {
        data.playerVel.position = destination;
        Velocity(data.playerVel) = velocity;
        var collision = GetComponent<PlayerCollision>();
        if (collision != null) collision.IgnoreWallForFrames(2);
        var movement = GetComponent<SyncPlayerMovement>();
        if (movement != null) Packages(movement).Clear();
        foreach (var trail in GetComponentsInChildren<TrailRenderer>()) trail.Clear();
        var skin = GetComponentInChildren<PlayerSkinHandler>();
        if (skin != null) skin.BlinkColor(VoidStatusVisuals.Purple);
        leapPending = false;
    }

    /// <summary>
    /// The owner remembers that the next rebound is boosted and tells all receivers to reset the
    /// block cooldown.
    /// </summary>
    internal void SuccessfulKingBlock() {
        if (!IsKing || data.view == null || !data.view.IsMine) return;
        kingReboundPending = true;
        if (rpc != null) rpc.CallFunction(KingBlockEvent);
        else ReceiveKingBlock();
    }
    private void ReceiveKingBlock() {
        if (IsKing && !data.dead) data.block.ResetCD(true);
    }
    /// <summary>
    /// One-shot: the first rebound after a successful king block is scaled by 1.3, and later ones
    /// are not.
    /// </summary>
    internal Vector2 EnhanceKingRebound(Vector2 force) {
        if (!kingReboundPending) return force;
        kingReboundPending = false;
        return force * 1.3f;
    }

    internal bool MarkedBy(Player hunter) => !IsKing && hunter != null && hunter.teamID != data.player.teamID && Marks.Contains(hunter.playerID);

    internal void ConvertHit(Vector2 totalDamage, Vector2 point, Player attacker, bool hunter, bool lethal) {
        int stamp = PhotonNetwork.ServerTimestamp;
        // The lethal flag travels in the sign of the id: lethal sends the id itself, non-lethal
        // sends −id−1. So player 0 non-lethal becomes −1 and player 3 becomes −4, which decodes
        // back to 3.
        int encodedAttacker = lethal ? attacker.playerID : -attacker.playerID - 1;
        if (rpc != null) rpc.CallFunction(hunter ? DamageEvent : WeakDamageEvent, totalDamage, point, encodedAttacker, stamp);
        else ReceiveDamage(totalDamage, point, encodedAttacker, stamp, hunter);
    }

    private void ReceiveDamage(Vector2 totalDamage, Vector2 point, int encodedId, int stamp, bool hunter) {
        // Hunter damage is refused for kings and for attackers on the same team; weak damage has
        // neither check.
        if (!CanReceiveVoidHit || totalDamage == Vector2.zero || PlayerManager.instance == null || (hunter && IsKing)) return;
        bool lethal = encodedId >= 0;
        int id = lethal ? encodedId : -encodedId - 1;
        var attacker = PlayerManager.instance.players.Find(p => p != null && p.playerID == id);
        if (attacker == null || (hunter && attacker.teamID == data.player.teamID)) return;
        // The total is split into eight equal ticks; the clock starts at the message age so late
        // receivers catch up.
        damage.Add(new DamagePacket {
            Clock = new VoidDamageClock(Age(stamp)), TickDamage = totalDamage / 8f,
            Position = point, Attacker = attacker, Slow = VoidCombatRules.Slow(hunter), Lethal = lethal
        });
    }

    /// <summary>
    /// Adds an impulse toward the direction found by VoidMagnetPath when the attacker holds
    /// VoidMagnet, the target is a live enemy, and the cooldown is ready. Otherwise the force is
    /// returned unchanged.
    /// </summary>
    internal Vector2 AddMagnetForce(CharacterData target, Vector2 force, bool ignoreMass) {
        if (!Magnet.Ready || target == null || target.dead || target.player.teamID == data.player.teamID ||
            CardStacks.Count<VoidMagnet>(data.player) == 0) return force;
        if (!VoidMagnetPath.Find(target, out var direction) || !Magnet.TryStart()) return force;
        // With ignoreMass the force is treated as if applied to a mass of 100.
        float mass = ignoreMass ? 100f : Mathf.Max(0.001f, Mass(target.playerVel));
        float outward = Vector2.Dot(Velocity(target.playerVel) + force / mass, direction);
        // Scaling by mass makes the velocity change equal to MagnetImpulse for the outward speed
        // the target would have after the original force.
        force += direction * VoidCombatRules.MagnetImpulse(outward) * mass;
        int stamp = PhotonNetwork.ServerTimestamp;
        // The broadcast only starts the cooldown on receivers.
        if (rpc != null) rpc.CallFunction(MagnetEvent, direction, Vector2.zero, target.player.playerID, stamp);
        else ReceiveMagnet(direction, Vector2.zero, target.player.playerID, stamp);
        return force;
    }
    private void ReceiveMagnet(Vector2 direction, Vector2 unused, int targetId, int stamp) {
        Magnet.Receive(Age(stamp));
    }

    /// <summary>
    /// Timers, damage and visuals advance only while the character is alive, playing and simulated.
    /// Death wipes all state, and an unsimulated character keeps its timers paused with visuals
    /// hidden.
    /// </summary>
    private void Update() {
        if (data == null) return;
        if (data.dead) { Clear(); return; }
        if (!data.isPlaying || data.playerVel == null || !Simulated(data.playerVel)) {
            if (visuals != null) visuals.Update(false, false, false);
            return;
        }
        float dt = Mathf.Max(0f, TimeHandler.deltaTime);
        touchThrottle = Mathf.Max(0f, touchThrottle - dt);
        Magnet.Tick(dt);
        KingWarps.Tick(dt);
        // The maximum is reconfigured every frame, so gaining or losing VoidLeaper cards changes
        // charges at once.
        Leaps.Configure(CardStacks.Count<VoidLeaper>(data.player));
        Leaps.Tick(dt);
        Marks.Tick(dt);
        // Kings cannot carry marks, and non-kings cannot keep king charge.
        if (IsKing) Marks.Clear(); else King.Reset();
        // Runs backwards so RemoveAt does not skip the next packet.
        for (int i = damage.Count - 1; i >= 0; i--) {
            var packet = damage[i];
            int ticks = packet.Clock.Tick(dt);
            // While immune, ticks still elapse and packets still finish, but no damage is dealt.
            for (int tick = 0; tick < ticks && !data.dead; ++tick)
                if (!Immune) data.healthHandler.DoDamage(packet.TickDamage, packet.Position, VoidStatusVisuals.Purple,
                    packet.Attacker != null ? packet.Attacker.gameObject : null, packet.Attacker, true, packet.Lethal, true);
            // A tick can kill the player; all state is cleared at once and no further packets are
            // processed.
            if (data.dead) { Clear(); return; }
            if (packet.Clock.Finished) damage.RemoveAt(i);
        }
        bool marked = Marks.Any, damaged = IsVoidDamaged, king = IsKing;
        if (marked || damaged || king) {
            // Visuals are created only when first needed and then reused.
            if (visuals == null) visuals = new VoidStatusVisuals(data);
            visuals.Update(marked, damaged, king);
        } else if (visuals != null) visuals.Update(false, false, false);
    }

    /// <summary>
    /// Resets every timer and pending flag; also runs on death and when the component is disabled.
    /// </summary>
    internal void Clear() {
        Marks.Clear();
        damage.Clear();
        Leaps.Reset();
        King.Reset();
        KingWarps.Reset();
        Magnet.Reset();
        touchThrottle = 0f;
        leapPending = kingReboundPending = false;
        if (visuals != null) visuals.Update(false, false, false);
    }
    private void OnDisable() => Clear();
    private void OnDestroy() { if (visuals != null) visuals.Dispose(); }
}

[HarmonyPatch(typeof(ProjectileHit), "Start")]
internal static class ProjectileSetup {
    private static void Postfix(ProjectileHit __instance) => Attach(__instance);
    /// <summary>
    /// After a projectile starts, warping cards add a WarpProjectile once. Vertical cards count
    /// double, so one of each gives Initialize(1, 2).
    /// </summary>
    internal static void Attach(ProjectileHit projectile) {
        if (projectile == null) return;
        int horizontal = CardStacks.Count<DimensionalHorizontalWarping>(projectile.ownPlayer);
        int vertical = CardStacks.Count<DimensionalVerticalWarping>(projectile.ownPlayer) * 2;
        if (horizontal + vertical > 0 && projectile.GetComponent<WarpProjectile>() == null)
            projectile.gameObject.AddComponent<WarpProjectile>().Initialize(horizontal, vertical);
    }
}

/*
 * Loads the mod: it applies every Harmony patch in the assembly, then registers ten cards. A
 * controller on each player holds the void jump and dash timers. A void block on the owning client
 * starts a jump or dash and sends it as a timestamped event, so receivers shorten their timers by
 * the event's delay. The patches attach the controllers when a character starts, turn the state
 * into extra air jumps and bullet damage, and clear it on landing, revive and stat reset.
 */
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using UnboundLib.Cards;
using UnityEngine;

namespace TelvaTro
{
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInProcess("Rounds.exe")]
    [BepInPlugin(Id, DisplayName, Version)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Id = "quill.telvatro";
        public const string DisplayName = "Quill's Void Cards";
        public const string Version = "0.7.2";

        private void Awake()
        {
            // Patching in Awake puts the patches in place before Start builds the cards.
            new Harmony(Id).PatchAll(System.Reflection.Assembly.GetExecutingAssembly());
        }

        private void Start()
        {
            CustomCard.BuildCard<DimensionalHorizontalWarping>();
            CustomCard.BuildCard<DimensionalVerticalWarping>();
            CustomCard.BuildCard<VoidResistance>();
            CustomCard.BuildCard<VoidJumper>();
            CustomCard.BuildCard<VoidDasher>();
            CustomCard.BuildCard<VoidLeaper>();
            CustomCard.BuildCard<VoidHunter>();
            CustomCard.BuildCard<WeakenedVoidBullets>();
            CustomCard.BuildCard<VoidMagnet>();
            CustomCard.BuildCard<VoidKing>();
            Logger.LogInfo("Quill's Void Cards loaded: ten cards.");
        }
    }

    /// <summary>
    /// Runs a player's void jump and void dash: their events, timers and temporary health.
    /// </summary>
    public sealed class VoidAbilityController : MonoBehaviour
    {
        /// <summary>
        /// Returns the character's existing controller or adds one, so repeated calls reuse a
        /// single component; null input gives null.
        /// </summary>
        internal static VoidAbilityController Get(CharacterData character)
        {
            if (character == null)
            {
                return null;
            }
            VoidAbilityController existing = character.GetComponent<VoidAbilityController>();
            return existing != null ? existing : character.gameObject.AddComponent<VoidAbilityController>();
        }

        private CharacterData data;
        private ChildRPC rpc;
        /// <summary>
        /// Whether maxHealth and health are currently multiplied by the dash factor; it is compared
        /// with State.DashHealthActive so the change is applied or undone exactly once.
        /// </summary>
        private bool healthApplied;
        /// <summary>
        /// Set only on the owning client when a dash is received; it lets the next mostly
        /// horizontal rebound be scaled once.
        /// </summary>
        private bool dashImpulsePending;
        internal readonly VoidAbilityState State = new VoidAbilityState();

        /// <summary>
        /// Reads PlayerVelocity's private simulated field; timers only advance while it is true.
        /// </summary>
        private static readonly AccessTools.FieldRef<PlayerVelocity, bool> IsSimulated =
            AccessTools.FieldRefAccess<PlayerVelocity, bool>("simulated");

        private void Awake()
        {
            data = GetComponent<CharacterData>();
            rpc = GetComponent<ChildRPC>();
            if (rpc == null)
            {
                return;
            }
            // Registers the handlers under the event names used by CallFunction. Without a
            // ChildRPC nothing is registered, and SuccessfulVoidBlock calls the handlers directly.
            rpc.childRPCsInt[JumpEvent] = ReceiveJump;
            rpc.childRPCsInt[DashEvent] = ReceiveDash;
        }

        private const string JumpEvent = "TelvaTro_VoidJump";
        private const string DashEvent = "TelvaTro_VoidDash";

        private static float NetworkAge(int stamp)
        {
            // Seconds since the sender stamped the event, from Photon's millisecond server clock,
            // clamped to 0–10; offline it is 0. Example: a stamp 400 ms old gives 0.4, so a jump's
            // cooldown starts at 4.6 s and its boost at 2.6 s.
            return PhotonNetwork.OfflineMode ? 0f : Mathf.Clamp((PhotonNetwork.ServerTimestamp - stamp) / 1000f, 0f, 10f);
        }

        private void ReceiveJump(int stamp)
        {
            // Ignored once the player is dead or holds no Void Jumper card.
            if (data == null || data.dead || CardStacks.Count<VoidJumper>(data.player) == 0)
            {
                return;
            }
            // fromOwner is true, so a received event always starts the timers, even if a cooldown
            // is still running locally.
            State.TryActivateJump(NetworkAge(stamp), true);
        }

        private void ReceiveDash(int stamp)
        {
            if (data == null || data.dead || CardStacks.Count<VoidDasher>(data.player) == 0)
            {
                return;
            }
            State.TryActivateDash(NetworkAge(stamp), true);
            data.block.ResetCD(true);
            // Only the client that owns this character arms the rebound boost.
            dashImpulsePending = data.view != null && data.view.IsMine;
            // Applied at once rather than waiting for the next Update.
            UpdateTemporaryHealth();
        }

        internal void SuccessfulVoidBlock(Vector2 inwardNormal)
        {
            if (data == null || data.dead || data.view == null || !data.view.IsMine)
            {
                return;
            }

            // Picks the axis by the larger component of the normal, and a tie counts as vertical:
            // (0.7, 0.7) asks for a jump, (0.9, 0.3) for a dash.
            bool vertical = Mathf.Abs(inwardNormal.y) >= Mathf.Abs(inwardNormal.x);
            string eventName = null;
            // The two tests cover opposite axes, so at most one sets eventName; it stays null when
            // the matching card is missing or its cooldown is running.
            if (vertical && CardStacks.Count<VoidJumper>(data.player) > 0 && State.JumpCooldown <= 0f)
            {
                eventName = JumpEvent;
            }
            if (!vertical && CardStacks.Count<VoidDasher>(data.player) > 0 && State.DashCooldown <= 0f)
            {
                eventName = DashEvent;
            }
            if (eventName == null)
            {
                return;
            }

            // One stamp goes to every receiver, so each subtracts the same delay.
            int stamp = PhotonNetwork.ServerTimestamp;
            if (rpc != null)
            {
                // With a ChildRPC the event goes out through it and the direct calls below are
                // skipped.
                rpc.CallFunction(eventName, stamp);
                return;
            }
            // Without a ChildRPC the matching handler runs only on this client.
            if (vertical)
            {
                ReceiveJump(stamp);
            }
            else
            {
                ReceiveDash(stamp);
            }
        }

        /// <summary>
        /// When a dash impulse is armed and the horizontal part is larger, returns the force scaled
        /// by 1.5 and disarms, so (10, 3) becomes (15, 4.5). Mostly vertical or equal forces pass
        /// unchanged and leave the impulse armed.
        /// </summary>
        internal Vector2 EnhanceVoidRebound(Vector2 force)
        {
            // Multiply only ROUNDS' calculated side-wall rebound; no player constant is overwritten.
            if (!dashImpulsePending || Mathf.Abs(force.x) <= Mathf.Abs(force.y))
            {
                return force;
            }
            dashImpulsePending = false;
            return force * 1.5f;
        }

        private void Update()
        {
            if (data == null)
            {
                return;
            }

            // A dead player loses all timers and any temporary health.
            if (data.dead)
            {
                Clear();
                return;
            }

            // Timers advance only while the player is in play and the velocity is simulated;
            // otherwise cooldowns stay frozen.
            if (data.isPlaying && data.playerVel != null && IsSimulated(data.playerVel))
            {
                State.Tick(TimeHandler.deltaTime);
            }
            // Holding neither ability card clears the state, which also reverts any dash health.
            if (CardStacks.Count<VoidJumper>(data.player) == 0 && CardStacks.Count<VoidDasher>(data.player) == 0)
            {
                Clear();
                return;
            }
            UpdateTemporaryHealth();
        }

        private void UpdateTemporaryHealth()
        {
            if (data == null || healthApplied == State.DashHealthActive)
            {
                return;
            }
            // 2.5 followed later by 0.4 cancels out (2.5 × 0.4 = 1): max health 100 becomes 250
            // and returns to 100. Health is scaled the same way, so if it fell to 150 meanwhile it
            // drops back to 60.
            float factor = State.DashHealthActive ? 2.5f : 0.4f;
            data.maxHealth *= factor;
            data.health *= factor;
            healthApplied = State.DashHealthActive;
        }

        internal void Clear()
        {
            StopAllCoroutines();
            // Reset runs before UpdateTemporaryHealth so that DashHealthActive reads false and any
            // applied boost is undone.
            State.Reset();
            dashImpulsePending = false;
            UpdateTemporaryHealth();
        }

        private void OnDisable()
        {
            Clear();
        }
    }

    [HarmonyPatch(typeof(CharacterData), "Start")]
    internal static class InitializeVoidAbilities
    {
        /// <summary>
        /// Every character gets both components as soon as its CharacterData starts, before any
        /// card is taken.
        /// </summary>
        private static void Postfix(CharacterData __instance)
        {
            VoidAbilityController.Get(__instance);
            VoidWorldStatus.Get(__instance);
        }
    }

    [HarmonyPatch(typeof(CharacterData), "TouchGround")]
    internal static class ClearAirJumpOnGround
    {
        private static void Postfix(CharacterData __instance)
        {
            VoidAbilityController controller = __instance.GetComponent<VoidAbilityController>();
            if (controller != null)
            {
                // Touching ground drops an unused extra air jump.
                controller.State.Land();
            }
        }
    }

    [HarmonyPatch(typeof(PlayerJump), "Jump")]
    internal static class ExtraVoidJump
    {
        /// <summary>
        /// Grants one extra air jump only where a normal jump would fail. The player must be
        /// airborne, at least 0.1 s past the last jump, more than 0.1 s past a wall grab, and have
        /// no jumps left. Forced jumps are left alone.
        /// </summary>
        private static void Prefix(PlayerJump __instance, bool forceJump, out CharacterData __state)
        {
            __state = null;
            if (forceJump)
            {
                return;
            }
            CharacterData data = __instance.GetComponent<CharacterData>();
            if (data == null || data.dead || data.isGrounded
                || data.sinceJump < 0.1f || data.currentJumps > 0 || data.sinceWallGrab <= 0.1f)
            {
                return;
            }
            VoidAbilityController controller = data.GetComponent<VoidAbilityController>();
            if (controller == null || !controller.State.ConsumeExtraJump())
            {
                return;
            }
            // Only this allowed extra attempt sees a permissive state. The postfix always clears it.
            data.currentJumps = 1;
            // __state carries the character to the postfix; it stays null when no extra jump was
            // granted.
            __state = data;
        }

        private static void Postfix(CharacterData __state)
        {
            if (__state != null)
            {
                // Restores zero jumps, whatever Jump left in currentJumps.
                __state.currentJumps = 0;
            }
        }
    }

    [HarmonyPatch(typeof(Gun), "BulletInit")]
    internal static class EmpowerNextVoidBullet
    {
        /// <summary>
        /// Runs for every spawned bullet. ProjectileSetup is attached even when ammo is not used,
        /// but the two damage boosts are spent only by bullets that use ammo.
        /// </summary>
        private static void Postfix(GameObject bullet, bool useAmmo)
        {
            if (bullet == null)
            {
                return;
            }
            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            ProjectileSetup.Attach(hit);
            if (!useAmmo)
            {
                return;
            }
            // Only an actual bullet consumes the upgrade.
            if (hit != null && hit.ownPlayer != null)
            {
                VoidWorldStatus status = hit.ownPlayer.GetComponent<VoidWorldStatus>();
                if (status != null && status.IsKing)
                {
                    // The king multiplier and the later 2x boost both multiply damage, so their
                    // order does not change the result.
                    hit.damage *= status.King.Consume();
                }
            }

            if (hit != null && hit.ownPlayer != null)
            {
                VoidAbilityController controller = hit.ownPlayer.GetComponent<VoidAbilityController>();
                // Each void jump arms this flag, so only the first ammo-using bullet after it
                // doubles damage; 55 becomes 110.
                if (controller != null && controller.State.ConsumeBullet())
                {
                    hit.damage *= 2f;
                }
            }
        }
    }

    [HarmonyPatch(typeof(HealthHandler), "Revive")]
    internal static class ResetAbilitiesOnRevive
    {
        /// <summary>
        /// Clears timers, flags and dash health before the revive, so the new life starts with none
        /// of them.
        /// </summary>
        private static void Prefix(HealthHandler __instance)
        {
            VoidAbilityController controller = __instance.GetComponent<VoidAbilityController>();
            if (controller != null)
            {
                controller.Clear();
            }

            VoidWorldStatus world = __instance.GetComponent<VoidWorldStatus>();
            if (world != null)
            {
                world.Clear();
            }
        }
    }

    [HarmonyPatch(typeof(CharacterStatModifiers), "ResetStats")]
    internal static class ResetAbilitiesWithStats
    {
        /// <summary>
        /// As a prefix, this clears both components before the stat reset itself runs.
        /// </summary>
        private static void Prefix(CharacterStatModifiers __instance)
        {
            VoidAbilityController controller = __instance.GetComponent<VoidAbilityController>();
            if (controller != null)
            {
                controller.Clear();
            }

            VoidWorldStatus world = __instance.GetComponent<VoidWorldStatus>();
            if (world != null)
            {
                world.Clear();
            }
        }
    }
}

/*
 * Tests how players react when they touch the void past the play area's edge, and the timer and
 * charge types behind those reactions. The scene tests spawn carded players in a Match, place them
 * with Host.Touch and Host.Rest, advance time with Host.Frames, and read health, velocity,
 * position and ability state. The last three tests drive VoidAbilityState, LeapCharges, KingCharge
 * and KingWarpWindow directly, with explicit Tick times. Frame counts are turned into seconds
 * below at 0.02 seconds each, the step the dash speed assertions multiply by.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TelvaTro.Tests;

/// <summary>
/// The play area runs from (-35.56, -20) to (35.56, 20); the void is past its edge.
/// </summary>
public class VoidEdgeTests
{
    /// <summary>
    /// Just past the right edge at 35.56, so a touch here counts as side-wall contact.
    /// </summary>
    private static readonly Vector2 RightWall = new Vector2(36f, 0f);

    [Fact]
    public void VoidDamageScalesWithTheCardsHeldAndSparesKingsAndBoostedJumpers()
    {
        using Match match = new Match();
        // Base void damage is 20. One Void Resistance halves it to 10, two Resistances plus
        // Weakened Void Bullets bring it to 6, and the King takes none. Every case still rebounds
        // straight up at 20.
        foreach ((string[] cards, float damage) in new[]
        {
            (new string[0], 20f),
            (new[] { "Void Resistance" }, 10f),
            (new[] { "Void Resistance", "Void Resistance", "Weakened Void Bullets" }, 6f),
            (new[] { "Void King" }, 0f),
        })
        {
            Player player = match.Spawn(0, Vector2.zero, cards);
            float health = player.data.health;
            Host.Touch(player, Host.Floor);
            Assert.Equal(health - damage, player.data.health, 3);
            Assert.Equal(new Vector2(0f, 20f), Host.Velocity(player));
        }

        // With the jump ability active, the jumper stays at 90, its max health after the pick, yet
        // still rebounds.
        Player jumper = match.Spawn(0, Vector2.zero, "Void Jumper");
        jumper.GetComponent<VoidAbilityController>().State.TryActivateJump();
        Host.Touch(jumper, Host.Floor);
        Assert.Equal(90f, jumper.data.health);
        Assert.Equal(new Vector2(0f, 20f), Host.Velocity(jumper));
    }

    [Fact]
    public void AJumperBlockingAtTheCeilingGetsAnAirJumpStrongerJumpsAndImmunityOnAFiveSecondCooldown()
    {
        using Match match = new Match();
        Player jumper = match.Spawn(0, Vector2.zero, "Void Jumper");
        VoidAbilityState state = jumper.GetComponent<VoidAbilityController>().State;
        PlayerJump jump = jumper.GetComponent<PlayerJump>();
        jumper.data.block.TryBlock();
        // Blocking and then touching just above the ceiling at 20 starts a 3-second boost and a
        // 5-second cooldown.
        Host.Touch(jumper, new Vector2(0f, 20.5f));
        Assert.Equal((3f, 5f), (state.JumpBoostRemaining, state.JumpCooldown));

        Host.Rest(jumper, Vector2.zero);
        jumper.data.isGrounded = false;
        jumper.data.currentJumps = 0;
        jump.Jump();
        // At rest in mid-air with no jumps left, the extra jump fires at JumpSpeed times √1.2,
        // about 1.095 times normal, and a second try adds nothing.
        Assert.Equal(PlayerJump.JumpSpeed * Mathf.Sqrt(1.2f), Host.Velocity(jumper).y, 4);
        Host.Rest(jumper, Vector2.zero);
        jump.Jump();
        Assert.Equal(Vector2.zero, Host.Velocity(jumper));

        // 25 frames are 0.5 s, so the boost drops from 3 to 2.5 and the floor does no damage. The
        // cooldown stops the next block from restarting the boost, so it stays between 2.4 and
        // 2.5.
        Host.Frames(25);
        Host.Touch(jumper, Host.Floor);
        Assert.Equal(90f, jumper.data.health);
        Host.Rest(jumper, Vector2.zero);
        jumper.data.block.ResetCD(false);
        jumper.data.block.TryBlock();
        Host.Touch(jumper, Host.Floor);
        Assert.InRange(state.JumpBoostRemaining, 2.4f, 2.5f);

        Host.Rest(jumper, Vector2.zero);
        // 150 more frames, 3 s, end the boost. After that a jump gives plain JumpSpeed, and the
        // floor costs the full 20, taking health from 90 to 70.
        Host.Frames(150);
        Assert.Equal(0f, state.JumpBoostRemaining);
        Host.Rest(jumper, Vector2.zero);
        jumper.data.currentJumps = 1;
        jump.Jump();
        Assert.Equal(PlayerJump.JumpSpeed, Host.Velocity(jumper).y, 4);
        Host.Touch(jumper, Host.Floor);
        Assert.Equal(70f, jumper.data.health, 3);
    }

    [Fact]
    public void TheVoidJumpIsDroppedOnLandingKeptByAForcedJumpAndClearedByDeathReviveAndReset()
    {
        using Match match = new Match();
        Player jumper = match.Spawn(0, Vector2.zero, "Void Jumper");
        VoidAbilityState state = jumper.GetComponent<VoidAbilityController>().State;
        PlayerJump jump = jumper.GetComponent<PlayerJump>();
        // Puts the jumper at rest in mid-air with no jumps left and sinceJump at 1, a state where
        // an ordinary jump gives no lift.
        void Airborne()
        {
            Host.Rest(jumper, Vector2.zero);
            jumper.data.isGrounded = false;
            jumper.data.currentJumps = 0;
            jumper.data.sinceJump = 1f;
        }

        state.TryActivateJump();
        // Landing drops the activated jump, so the air jump after it gives no upward velocity.
        jumper.data.TouchGround();
        Airborne();
        jump.Jump();
        Assert.Equal(0f, Host.Velocity(jumper).y);

        state.TryActivateJump(0f, true);
        Airborne();
        // A forced Jump(true) leaves the extra jump ready, and the next ordinary air jump then
        // uses it.
        jump.Jump(true);
        Assert.True(state.ExtraJumpReady);
        Airborne();
        jump.Jump();
        Assert.True(Host.Velocity(jumper).y > 0f);

        // Revive, a stat reset, and death followed by one frame must each zero both jump timers
        // and clear both ready flags.
        foreach (Action clear in new Action[]
        {
            () => jumper.data.healthHandler.Revive(),
            () => jumper.GetComponent<CharacterStatModifiers>().ResetStats(),
            () => { jumper.data.dead = true; Host.Frames(1); },
        })
        {
            state.TryActivateJump(0f, true);
            clear();
            Assert.Equal((0f, 0f, false, false), (state.JumpBoostRemaining, state.JumpCooldown, state.ExtraJumpReady, state.EmpoweredBulletReady));
        }
    }

    [Fact]
    public void ADasherBlockingAtASideWallDashesWithStrongerReboundSpeedAndHealthOnASevenSecondCooldown()
    {
        using Match match = new Match();
        Player dasher = match.Spawn(0, Vector2.zero, "Void Dasher");
        Block block = dasher.data.block;
        block.TryBlock();
        // The counter reads 4.5 right after blocking, and the wall dash sets it back to 0.
        Assert.Equal(4.5f, block.counter);
        Host.Touch(dasher, RightWall);
        Assert.Equal(0f, block.counter);
        // The dash rebound is 1.5 times the ordinary one: -37.5 here against the plain -25 further
        // down. Max and current health both rise to 250.
        Assert.Equal(new Vector2(-37.5f, 0f), Host.Velocity(dasher));
        Assert.Equal((250f, 250f), (dasher.data.maxHealth, dasher.data.health));

        Host.Rest(dasher, Vector2.zero);
        dasher.data.input.direction = new Vector3(1f, 0f, 0f);
        Host.Frames(1);
        // While the speed boost lasts, one 0.02-second frame of input adds 1.3 times the usual
        // acceleration.
        Assert.Equal(1.3f * PlayerMovement.Acceleration * 0.02f, Host.Velocity(dasher).x, 4);
        dasher.data.input.direction = Vector3.zero;

        // The health boost outlasts 115 frames (2.3 s) and is gone by 125 frames (2.5 s), leaving
        // health at 100.
        Host.Frames(115);
        Assert.Equal(250f, dasher.data.maxHealth);
        Host.Frames(10);
        Assert.Equal((100f, 100f), (dasher.data.maxHealth, dasher.data.health));

        Host.Rest(dasher, Vector2.zero);
        // Still inside the 7-second cooldown, a second wall block gives only the plain -25 rebound
        // and no extra health.
        block.TryBlock();
        Host.Touch(dasher, RightWall);
        Assert.Equal(new Vector2(-25f, 0f), Host.Velocity(dasher));
        Assert.Equal(100f, dasher.data.maxHealth);

        Host.Frames(30);
        Host.Rest(dasher, Vector2.zero);
        dasher.data.input.direction = new Vector3(1f, 0f, 0f);
        Host.Frames(1);
        Assert.Equal(PlayerMovement.Acceleration * 0.02f, Host.Velocity(dasher).x, 4);
        dasher.data.input.direction = Vector3.zero;
    }

    [Fact]
    public void ADashReceivedOverTheNetworkWaitsForASideRebound()
    {
        using Match match = new Match();
        Player dasher = match.Spawn(0, Vector2.zero, "Void Dasher");
        VoidAbilityController controller = dasher.GetComponent<VoidAbilityController>();
        // The networked dash waits for a mostly sideways rebound. (2,10) passes unchanged, (10,2)
        // becomes (15,3), which is 1.5 times, and a later (10,2) passes unchanged because the dash
        // is spent.
        dasher.GetComponent<ChildRPC>().CallFunction("TelvaTro_VoidDash", 0);
        Assert.Equal(new Vector2(2f, 10f), controller.EnhanceVoidRebound(new Vector2(2f, 10f)));
        Assert.Equal(new Vector2(15f, 3f), controller.EnhanceVoidRebound(new Vector2(10f, 2f)));
        Assert.Equal(new Vector2(10f, 2f), controller.EnhanceVoidRebound(new Vector2(10f, 2f)));
    }

    [Fact]
    public void ALeaperCrossesToTheOppositeSideKeepingItsSpeedOnceUntilItsChargeComesBack()
    {
        using Match match = new Match();
        Player leaper = match.Spawn(0, Vector2.zero, "Void Leaper");
        Host.SetVelocity(leaper, new Vector2(-5f, 3f));
        // With a charge, the leaper crosses to the right side, keeps its (-5,3) velocity and takes
        // no damage.
        Host.Touch(leaper, new Vector2(-36f, 5f));
        Assert.Equal(34.9056f, leaper.transform.position.x, 3);
        Assert.Equal(5.06f, leaper.transform.position.y, 3);
        Assert.Equal(new Vector2(-5f, 3f), Host.Velocity(leaper));
        Assert.Equal(100f, leaper.data.health);

        Host.Rest(leaper, Vector2.zero);
        // With its only charge spent, it stays at -36 and takes 20 void damage.
        Host.Touch(leaper, new Vector2(-36f, 5f));
        Assert.Equal(-36f, leaper.transform.position.x);
        Assert.Equal(80f, leaper.data.health);

        Host.Rest(leaper, Vector2.zero);
        // 99 frames of 0.1 s make 9.9 s, not enough to recharge, so it takes another 20. One more
        // 0.1 s frame reaches 10 s, and the next touch crosses again without damage.
        Host.Frames(99, 0.1f);
        Host.Touch(leaper, new Vector2(-36f, 5f));
        Assert.Equal(60f, leaper.data.health);
        Host.Rest(leaper, Vector2.zero);
        Host.Frames(1, 0.1f);
        Host.Touch(leaper, new Vector2(-36f, 5f));
        Assert.Equal(34.9056f, leaper.transform.position.x, 3);
        Assert.Equal(60f, leaper.data.health);
    }

    [Fact]
    public void AKingDropsThroughTheFloorChargesOnEachEntryReboundsHarderAndWearsACrown()
    {
        using Match match = new Match();
        Player king = match.Spawn(0, Vector2.zero, "Void King");
        VoidWorldStatus status = king.GetComponent<VoidWorldStatus>();
        GameObject crown = king.transform.GetComponentsInChildren<SpriteRenderer>(true).Single(r => r.gameObject.name == "Void King - royal crown").gameObject;
        Assert.True(crown.activeSelf);

        king.data.input.direction = new Vector3(0f, -1f, 0f);
        Host.SetVelocity(king, new Vector2(0f, -10f));
        // Holding down below the floor, the king drops through to y 19.35 near the top and keeps
        // its downward velocity. This crossing adds no charge.
        Host.Touch(king, new Vector2(40f, -20.5f));
        Assert.Equal(34.9056f, king.transform.position.x, 3);
        Assert.Equal(19.35f, king.transform.position.y, 3);
        Assert.Equal(new Vector2(0f, -10f), Host.Velocity(king));
        Assert.Equal(0, status.King.Touches);

        king.data.input.direction = Vector3.zero;
        Host.Frames(1);
        Host.Touch(king, Host.Floor);
        // A plain floor touch rebounds the king and adds one charge. Staying in contact another
        // frame adds nothing, and a new entry after resting adds the second. Health stays at 80,
        // the King's max.
        Assert.Equal(new Vector2(0f, 10f), Host.Velocity(king));
        Assert.Equal(1, status.King.Touches);
        Host.Frames(1);
        Assert.Equal(1, status.King.Touches);
        Host.Rest(king, Vector2.zero);
        Host.Frames(1);
        Host.Touch(king, Host.Floor);
        Assert.Equal(2, status.King.Touches);
        Assert.Equal(80f, king.data.health);

        Host.Rest(king, Vector2.zero);
        Host.Frames(1);
        king.data.block.TryBlock();
        Host.Touch(king, RightWall);
        Assert.Equal(0f, king.data.block.counter);
        // The King's wall rebound is -32.5, which is 1.3 times the ordinary -25.
        Assert.Equal(new Vector2(-32.5f, 0f), Host.Velocity(king));

        // Once the card list no longer holds the King, the crown is hidden after one frame.
        king.data.currentCards.Clear();
        Host.Frames(1);
        Assert.False(crown.activeSelf);
    }

    [Fact]
    public void AbilityTimersStartShorterByTheNetworkAgeAndNeverRise()
    {
        VoidAbilityState state = new VoidAbilityState();
        // A network age of 0.4 shortens the 5 s cooldown to 4.6 and the 3 s boost to 2.6. Tick(-5)
        // changes nothing. Tick(3) zeroes the boost and both dash timers and lowers the cooldown
        // from 4.6 to 1.6.
        Assert.True(state.TryActivateJump(0.4f));
        Assert.Equal((4.6f, 2.6f), (state.JumpCooldown, state.JumpBoostRemaining));
        Assert.False(state.TryActivateJump());
        Assert.True(state.TryActivateDash());
        Assert.False(state.TryActivateDash());
        state.Tick(-5f);
        Assert.Equal((4.6f, 7f), (state.JumpCooldown, state.DashCooldown));
        state.Tick(3f);
        Assert.Equal((0f, 0f, 0f), (state.JumpBoostRemaining, state.DashSpeedRemaining, state.DashHealthRemaining));
        Assert.False(state.VoidImmune);
        Assert.Equal(1.6f, state.JumpCooldown, 4);
    }

    [Fact]
    public void LeapChargesFollowTheCardsHeldAndRechargeAcrossALongFrame()
    {
        LeapCharges charges = new LeapCharges();
        // With one card there is one charge. Going to three cards while one is spent gives two,
        // and going back to one card caps the count at 1 and clears the recharge.
        charges.Configure(1);
        Assert.True(charges.Consume());
        charges.Configure(3);
        Assert.Equal(2, charges.Available);
        charges.Configure(1);
        Assert.Equal((1, 0f), (charges.Available, charges.RechargeRemaining));

        charges.Configure(3);
        Assert.True(charges.Consume() && charges.Consume() && charges.Consume());
        Assert.False(charges.Consume());
        // With all three charges spent, a single 25-second tick restores two and leaves 5 s on the
        // third.
        charges.Tick(25f);
        Assert.Equal((2, 5f), (charges.Available, charges.RechargeRemaining));
    }

    [Fact]
    public void AKingChargesOncePerEntryUpToTwentyAndWarpsTenTimesInThreeSeconds()
    {
        KingCharge charge = new KingCharge();
        Assert.False(charge.Observe(true, true));
        Assert.False(charge.Observe(true, false));
        // The first two calls both return false. Each following false-then-true pair counts as one
        // entry, 25 entries stop at 20, and Consume returns 3 and resets the count to 0.
        for (int entry = 0; entry < 25; entry++)
        {
            charge.Observe(false, false);
            charge.Observe(true, false);
        }
        Assert.Equal(20, charge.Touches);
        Assert.Equal(3f, charge.Consume());
        Assert.Equal(0, charge.Touches);

        KingWarpWindow window = new KingWarpWindow();
        // Ten warps succeed, then the eleventh fails. After 2.9 s warps still fail, and the window
        // reopens at 3 s.
        Assert.All(Enumerable.Range(0, 10), _ => Assert.True(window.TryUse()));
        Assert.False(window.TryUse());
        window.Tick(2.9f);
        Assert.False(window.TryUse());
        window.Tick(0.1f);
        Assert.True(window.TryUse());
    }
}

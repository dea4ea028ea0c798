/*
 * Plays short matches through Match and Host and checks how the void cards change bullets: warping
 * across the play-area edges, bounces, hunt marks, damage spread over time, slows, the magnet pull
 * and charged shots. Each test spawns players with named cards and fires with Match.Fire. It then
 * steps frames with Host.Until or Host.Frames until a bullet is gone or a state is reached, so
 * every assert reads state after the simulation has run. The last tests call HuntMarks,
 * VoidDamageClock, MagnetCooldown, VoidCombatRules and VoidMagnetPath directly, without firing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace TelvaTro.Tests;

/// <summary>
/// Bullets leave the gun at 40 units a second with 50 damage times the gun's damage. The play area,
/// the main camera's view, runs from (-35.56, -20) to (35.56, 20).
/// </summary>
public class BulletTests
{
    /// <summary>
    /// Finds the one sprite child with the given name, inactive ones included, and reports whether
    /// it is switched on; Single throws if the part is missing or appears twice.
    /// </summary>
    private static bool Shows(Player player, string part) =>
        player.transform.GetComponentsInChildren<SpriteRenderer>(true).Single(r => r.gameObject.name == part).gameObject.activeSelf;

    private static float Slow(Player player) => player.GetComponent<CharacterStatModifiers>().GetSlow();

    [Fact]
    public void WarpingBulletsComeBackInAtTheOppositeEdgeForEachWarpHeldThenBounce()
    {
        using Match match = new Match();
        // Starting at x = 30 and firing right at 40 units a second, the bullet meets the right
        // edge at 35.56 after about 5.56 / 40 = 0.14 s.
        Player horizontal = match.Spawn(0, new Vector2(30f, 15f), "Dimensional Horizontal Warping");
        horizontal.GetComponent<Gun>().reflects = 1;
        GameObject bullet = match.Fire(horizontal, new Vector2(1f, 0f));
        WarpProjectile warp = bullet.GetComponent<WarpProjectile>();
        MoveTransform move = bullet.GetComponent<MoveTransform>();
        RayHitReflect reflect = bullet.GetComponent<RayHitReflect>();
        Host.Until(() => warp.HasWarped);
        // It reappears just inside the left edge, at about -34.99, still moving right; the reflect
        // is kept and the one horizontal warp is spent.
        Assert.Equal(-34.987f, bullet.transform.position.x, 2);
        Assert.Equal((new Vector3(40f, 0f, 0f), 1, 0), (move.velocity, reflect.reflects, warp.HorizontalRemaining));
        // With no horizontal warp left, the next crossing of the right edge is a bounce, which
        // uses up the gun's single reflect.
        Host.Until(() => move.velocity.x < 0f);
        Assert.Equal(0, reflect.reflects);

        // This card does not warp through the top edge, so the upward bullet bounces there,
        // spending its reflect and keeping its horizontal warp.
        GameObject upward = match.Fire(horizontal, new Vector2(0f, 1f));
        Host.Until(() => upward.GetComponent<MoveTransform>().velocity.y < 0f);
        Assert.Equal((0, 1), (upward.GetComponent<RayHitReflect>().reflects, upward.GetComponent<WarpProjectile>().HorizontalRemaining));

        Player vertical = match.Spawn(0, new Vector2(0f, 15f), "Dimensional Vertical Warping");
        bullet = match.Fire(vertical, new Vector2(0f, 1f));
        warp = bullet.GetComponent<WarpProjectile>();
        // The vertical card gives two warps; each time the count drops, the bullet is back at
        // about y = -19.68, just inside the bottom edge at -20.
        for (int remaining = 1; remaining >= 0; remaining--)
        {
            Host.Until(() => warp.VerticalRemaining == remaining);
            Assert.Equal(-19.68f, bullet.transform.position.y, 2);
        }
        // Once both warps are used, the bullet does not bounce but flies past the top edge with
        // its velocity unchanged.
        Host.Until(() => bullet.transform.position.y > 21f);
        Assert.Equal(new Vector3(0f, 40f, 0f), bullet.GetComponent<MoveTransform>().velocity);

        // The king, on the other team at the left, is hit by a bullet that leaves through the
        // right edge and re-enters at the left.
        Player king = match.Spawn(1, new Vector2(-30f, 5f), "Void King");
        Host.Rest(horizontal, new Vector2(30f, 5f));
        bullet = match.Fire(horizontal, new Vector2(1f, 0f));
        Host.Until(() => bullet == null);
        // Expected health is 80 − 50 × 0.9 × 0.5 = 57.5, checked to three decimal places.
        Assert.Equal(80f - 50f * 0.9f * 0.5f, king.data.health, 3);
    }

    [Fact]
    public void AWarpingBulletBouncesOffWallsAndKeepsItsBouncesOnTheEdgesItCanWarpThrough()
    {
        using Match match = new Match();
        Player shooter = match.Spawn(0, Vector2.zero, "Dimensional Vertical Warping");
        // With two reflects, the wall at x = 5 takes one, leaving 1 for the direct DoHitEffect
        // calls below.
        shooter.GetComponent<Gun>().reflects = 2;
        match.Wall(new Vector2(5f, 0f), new Vector2(1f, 4f));
        GameObject bullet = match.Fire(shooter, new Vector2(1f, 0f));
        RayHitReflect reflect = bullet.GetComponent<RayHitReflect>();
        Host.Until(() => bullet == null || bullet.GetComponent<MoveTransform>().velocity.x < 0f);
        Assert.True(bullet != null);
        Assert.Equal(1, reflect.reflects);
        // A hit with a vertical normal, as from the top or bottom edge this card warps through,
        // keeps the reflect and lets the bullet go on; a horizontal normal spends the last reflect
        // and returns hasToReturn.
        Assert.Equal(HasToReturn.canContinue, reflect.DoHitEffect(new HitInfo { normal = new Vector2(0f, -1f) }));
        Assert.Equal(1, reflect.reflects);
        Assert.Equal(HasToReturn.hasToReturn, reflect.DoHitEffect(new HitInfo { normal = new Vector2(-1f, 0f) }));
        Assert.Equal(0, reflect.reflects);
    }

    [Fact]
    public void AHuntersBulletsOnAFoeMarkedByTheVoidDealDoubleOverTwoSecondsAndSlowIt()
    {
        using Match match = new Match();
        Player hunter = match.Spawn(0, new Vector2(-10f, 0f), "Void Hunter");
        Player foe = match.Spawn(1, Vector2.zero);
        // The mark is checked one frame after the foe touches Host.Floor and comes to rest at the
        // origin.
        Host.Touch(foe, Host.Floor);
        Host.Rest(foe, Vector2.zero);
        Host.Frames(1);
        Assert.True(foe.GetComponent<VoidWorldStatus>().Marks.Contains(hunter.playerID));
        Assert.True(Shows(foe, "Void Hunter - bounty mark"));

        // Health is raised to 200 so that the doubled damage, 2 × 50 = 100, lands in full and
        // leaves the foe at 100.
        foe.data.health = 200f;
        GameObject bullet = match.Fire(hunter, new Vector2(1f, 0f));
        Host.Until(() => bullet == null);
        // The hit deals nothing at once and only applies a 0.5 slow.
        Assert.Equal(200f, foe.data.health);
        Assert.Equal(0.5f, Slow(foe));
        // For 12 frames health stays at 200 while the pulse sprite shows. On the next frame 12.5
        // comes off, one eighth of the 100. After 100 more frames the whole 100 is gone and the
        // slow is cleared.
        Host.Frames(12);
        Assert.Equal(200f, foe.data.health);
        Assert.True(Shows(foe, "Void Hunter - damage pulse"));
        Host.Frames(1);
        Assert.Equal(187.5f, foe.data.health);
        Host.Frames(100);
        Assert.Equal(100f, foe.data.health);
        Assert.Equal(0f, Slow(foe));
    }

    [Fact]
    public void KingsAndTeammatesAreNeitherMarkedNorHunted()
    {
        using Match match = new Match();
        Player hunter = match.Spawn(0, new Vector2(-10f, 0f), "Void Hunter");
        Player king = match.Spawn(1, Vector2.zero, "Void King");
        Player mate = match.Spawn(0, new Vector2(0f, 10f));
        // Each target is placed at the origin in the hunter's line and moved up to y = 10
        // afterwards, clearing the way for the next shot.
        foreach (Player target in new[] { king, mate })
        {
            Host.Touch(target, Host.Floor);
            Host.Rest(target, Vector2.zero);
            Host.Rest(hunter, new Vector2(-10f, 0f));
            float health = target.data.health;
            GameObject bullet = match.Fire(hunter, new Vector2(1f, 0f));
            Host.Until(() => bullet == null);
            // Neither target gets a mark or a slow, and the plain 50 damage lands at once.
            Assert.False(target.GetComponent<VoidWorldStatus>().Marks.Any);
            Assert.Equal(health - 50f, target.data.health);
            Assert.Equal(0f, Slow(target));
            Host.Rest(target, new Vector2(0f, 10f));
        }
    }

    [Fact]
    public void WeakenedBulletsDealTheirDamageOverTwoSecondsWithASlowUnlessBlocked()
    {
        using Match match = new Match();
        Player holder = match.Spawn(0, new Vector2(-5f, 0f), "Weakened Void Bullets");
        Player king = match.Spawn(1, Vector2.zero, "Void King");
        // The king starts at 80. The hit leaves health unchanged and applies a 0.3 slow. After 105
        // frames, 75 has been dealt, 1.5 times the bullet's 50, and the slow is gone.
        GameObject bullet = match.Fire(holder, new Vector2(1f, 0f));
        Host.Until(() => bullet == null);
        Assert.Equal((80f, 0.3f), (king.data.health, Slow(king)));
        Host.Frames(105);
        Assert.Equal((80f - 75f, 0f), (king.data.health, Slow(king)));

        // A foe who blocks takes neither the damage nor the slow, so its health stays at 100 after
        // the same wait.
        Player blocker = match.Spawn(1, new Vector2(0f, 10f));
        Host.Rest(holder, new Vector2(-5f, 10f));
        blocker.data.block.TryBlock();
        bullet = match.Fire(holder, new Vector2(1f, 0f));
        Host.Until(() => bullet == null);
        Host.Frames(105);
        Assert.Equal((100f, 0f), (blocker.data.health, Slow(blocker)));
    }

    [Fact]
    public void AMagnetHitPullsTheFoeTowardTheNearestOpenVoidThenCoolsDown()
    {
        using Match match = new Match();
        Player holder = match.Spawn(0, new Vector2(20f, -10f), "Void Magnet");
        Player foe = match.Spawn(1, new Vector2(10f, -10f));
        // On the first hit the foe gets the plain knockback along x plus a downward pull of
        // MagnetImpulse(0), and the holder's magnet cooldown starts at 10.
        GameObject bullet = match.Fire(holder, new Vector2(-1f, 0f));
        Host.Until(() => bullet == null);
        // This is the plain knockback derived from Gun.BulletForce, and it is the only velocity
        // left whenever the magnet does not act.
        Vector2 knock = new Vector2(-Gun.BulletForce * 16f / 9f / 100f, 0f);
        Assert.Equal(knock.x, Host.Velocity(foe).x, 3);
        Assert.Equal(-VoidCombatRules.MagnetImpulse(0f), Host.Velocity(foe).y, 3);
        Assert.Equal(10f, holder.GetComponent<VoidWorldStatus>().Magnet.Remaining, 1);

        // The second shot lands while the cooldown is running, so only the knockback applies.
        Host.Rest(foe, new Vector2(10f, -10f));
        bullet = match.Fire(holder, new Vector2(-1f, 0f));
        Host.Until(() => bullet == null);
        Assert.Equal(knock, Host.Velocity(foe));

        Player boxed = match.Spawn(0, new Vector2(5f, 10f), "Void Magnet");
        Player prisoner = match.Spawn(1, new Vector2(0f, 10f));
        // Four walls close the prisoner in between x = -3 and 8 and between y = 5.5 and 14.5. With
        // no open way out there is no pull, and the magnet stays ready.
        match.Wall(new Vector2(-3f, 10f), new Vector2(1f, 10f));
        match.Wall(new Vector2(8f, 10f), new Vector2(1f, 10f));
        match.Wall(new Vector2(2.5f, 14.5f), new Vector2(12f, 1f));
        match.Wall(new Vector2(2.5f, 5.5f), new Vector2(12f, 1f));
        bullet = match.Fire(boxed, new Vector2(-1f, 0f));
        Host.Until(() => bullet == null);
        Assert.Equal(knock, Host.Velocity(prisoner));
        Assert.True(boxed.GetComponent<VoidWorldStatus>().Magnet.Ready);
    }

    [Fact]
    public void AVoidJumpAndAKingsTouchesChargeTheNextBulletThatUsesAmmo()
    {
        using Match match = new Match();
        // Two floor touches and a third after TryBlock are counted as three touches for the King.
        Player player = match.Spawn(0, Vector2.zero, "Void Jumper", "Void King");
        for (int touch = 0; touch < 2; touch++)
        {
            Host.Touch(player, Host.Floor);
            Host.Rest(player, Vector2.zero);
            Host.Frames(1);
        }
        player.data.block.TryBlock();
        Host.Touch(player, Host.Floor);
        Host.Rest(player, Vector2.zero);
        Assert.Equal(3, player.GetComponent<VoidWorldStatus>().King.Touches);

        // Fired with false, the bullet deals a plain 50 and leaves the charge in place. The next
        // shot deals 50 × 1.3 × 2 = 130 and uses the charge up, so the third shot is plain again.
        Assert.Equal(50f, match.Fire(player, new Vector2(1f, 0f), false).GetComponent<ProjectileHit>().damage);
        Assert.Equal(50f * 1.3f * 2f, match.Fire(player, new Vector2(1f, 0f)).GetComponent<ProjectileHit>().damage, 3);
        Assert.Equal(50f, match.Fire(player, new Vector2(1f, 0f)).GetComponent<ProjectileHit>().damage);
    }

    [Fact]
    public void MarksDamageClocksAndTheMagnetCooldownKeepTheirTimes()
    {
        // Read together, these asserts fit a mark lasting 8 seconds, with the second argument as
        // time already passed. 2 + 5.9 = 7.9 keeps it; marking again at 0 restarts it, so 7.9
        // keeps it and 8.1 drops it; 8.5 is already too old to be added.
        HuntMarks marks = new HuntMarks();
        marks.Mark(7, 2f);
        marks.Tick(5.9f);
        Assert.True(marks.Contains(7));
        marks.Mark(7, 0f);
        marks.Tick(7.9f);
        Assert.True(marks.Contains(7));
        marks.Tick(0.2f);
        Assert.False(marks.Any);
        marks.Mark(7, 8.5f);
        Assert.False(marks.Any);

        // Two pulses on the first tick and six on a long one make eight in all, after which
        // Finished is set and further ticks yield nothing; eight matches the 12.5 × 8 = 100 of the
        // hunter test.
        VoidDamageClock clock = new VoidDamageClock(0.6f);
        Assert.Equal(2, clock.Tick(0f));
        Assert.Equal(6, clock.Tick(10f));
        Assert.True(clock.Finished);
        Assert.Equal(0, clock.Tick(1f));

        // A second TryStart fails while the cooldown runs; Receive(2) takes 10 down to 8, and
        // ticking 8 more makes it ready.
        MagnetCooldown cooldown = new MagnetCooldown();
        Assert.True(cooldown.TryStart());
        Assert.False(cooldown.TryStart());
        cooldown.Receive(2f);
        Assert.Equal(8f, cooldown.Remaining);
        cooldown.Tick(8f);
        Assert.True(cooldown.Ready);

        // With all three flags set, the multiplier is 1.
        Assert.Equal(1f, VoidCombatRules.HitMultiplier(true, true, true));
        Assert.Equal(160f, VoidCombatRules.MagnetImpulse(-20f));
    }

    [Fact]
    public void TheMagnetsPathGoesAroundWallsButThroughPlayersAndTriggers()
    {
        using Match match = new Match();
        // The wall under the origin blocks the way straight down, while the trigger and the
        // newcomer to its left do not count as obstacles.
        Vector2 lower = new Vector2(-10f, -10f), upper = new Vector2(10f, 10f), origin = new Vector2(0f, -6f);
        match.Wall(new Vector2(0f, -8f), new Vector2(2f, 0.5f));
        match.Wall(new Vector2(-1.5f, -8f), new Vector2(0.5f, 0.5f)).GetComponent<Collider2D>().isTrigger = true;
        match.Newcomer(1, new Vector2(-2.25f, -9f));
        // The result (-0.6, -0.8) points from (0, -6) to (-3, -10) on the lower bound, a 3-4-5
        // triangle of length 5.
        Assert.True(VoidMagnetPath.TryFind(origin, lower, upper, -1, null, out Vector2 direction));
        Assert.Equal(-0.6f, direction.x, 4);
        Assert.Equal(-0.8f, direction.y, 4);

        // These four walls close the origin in a box from x = -3.5 to 3.5 and y = -9.5 to -3, so
        // no path exists and the direction comes back as zero.
        match.Wall(new Vector2(0f, -3f), new Vector2(8f, 1f));
        match.Wall(new Vector2(-3.5f, -6f), new Vector2(1f, 8f));
        match.Wall(new Vector2(3.5f, -6f), new Vector2(1f, 8f));
        match.Wall(new Vector2(0f, -9.5f), new Vector2(8f, 1f));
        Assert.False(VoidMagnetPath.TryFind(origin, lower, upper, -1, null, out direction));
        Assert.Equal(Vector2.zero, direction);
    }
}

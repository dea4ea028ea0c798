/*
 * Holds the void ability timers in seconds and two one-shot flags. Activations set them, Tick
 * counts the timers down to zero, and each Consume method returns its flag once and then clears
 * it.
 */
using System;

namespace TelvaTro;

/// <summary>
/// Timers and one-shot flags of the void jump and the void dash.
/// </summary>
internal sealed class VoidAbilityState
{
    internal float JumpCooldown { get; private set; }
    internal float DashCooldown { get; private set; }
    internal float JumpBoostRemaining { get; private set; }
    internal float DashSpeedRemaining { get; private set; }
    internal float DashHealthRemaining { get; private set; }
    internal bool ExtraJumpReady { get; private set; }
    internal bool EmpoweredBulletReady { get; private set; }

    internal bool VoidImmune => JumpBoostRemaining > 0f;
    internal bool DashHealthActive => DashHealthRemaining > 0f;

    internal bool TryActivateJump(float age = 0f, bool fromOwner = false)
    {
        // A running cooldown blocks only non-owner calls; fromOwner always restarts the timers.
        if (JumpCooldown > 0f && !fromOwner)
        {
            return false;
        }
        // Durations are shortened by the event's age and floored at zero; age 6 gives a 0 s
        // cooldown and no boost.
        JumpCooldown = Math.Max(0f, 5f - age);
        JumpBoostRemaining = Math.Max(0f, 3f - age);
        // Each jump arms one extra air jump and one doubled bullet.
        ExtraJumpReady = true;
        EmpoweredBulletReady = true;
        return true;
    }

    internal bool TryActivateDash(float age = 0f, bool fromOwner = false)
    {
        if (DashCooldown > 0f && !fromOwner)
        {
            return false;
        }
        DashCooldown = Math.Max(0f, 7f - age);
        DashSpeedRemaining = Math.Max(0f, 3f - age);
        // Age 1 leaves 1.5 s of health, 2 s of speed and a 6 s cooldown.
        DashHealthRemaining = Math.Max(0f, 2.5f - age);
        return true;
    }

    internal void Tick(float dt)
    {
        // Negative steps count as zero, so the timers never grow.
        dt = Math.Max(0f, dt);
        JumpCooldown = Math.Max(0f, JumpCooldown - dt);
        DashCooldown = Math.Max(0f, DashCooldown - dt);
        JumpBoostRemaining = Math.Max(0f, JumpBoostRemaining - dt);
        DashSpeedRemaining = Math.Max(0f, DashSpeedRemaining - dt);
        DashHealthRemaining = Math.Max(0f, DashHealthRemaining - dt);
    }

    internal bool ConsumeExtraJump()
    {
        // Returns true only on the first call after arming.
        bool was = ExtraJumpReady;
        ExtraJumpReady = false;
        return was;
    }

    internal bool ConsumeBullet()
    {
        bool was = EmpoweredBulletReady;
        EmpoweredBulletReady = false;
        return was;
    }

    internal void Land()
    {
        ExtraJumpReady = false;
    }

    internal void Reset()
    {
        JumpCooldown = DashCooldown = JumpBoostRemaining = DashSpeedRemaining = DashHealthRemaining = 0f;
        ExtraJumpReady = EmpoweredBulletReady = false;
    }
}

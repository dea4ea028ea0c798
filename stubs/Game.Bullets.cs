// Stand-in for the game's own gun and bullet types (global namespace): firing, moving, hitting walls, players and the screen edge.
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// A gun; on a card, what the card does to the player's gun.
/// </summary>
public class Gun : MonoBehaviour
{
    public const float BulletDamage = 50f;
    public const float BulletForce = 1000f;
    public const float BulletSpeed = 40f;
    public float damage = 1f;
    public float attackSpeed = 1f;
    public float knockback = 1f;
    public float reloadTimeAdd;
    public int reflects;

    /// <summary>
    /// Fires one bullet from the gun's position along direction.
    /// </summary>
    public GameObject Fire(Vector2 direction, bool useAmmo = true)
    {
        GameObject bullet = new GameObject("Bullet", typeof(ProjectileHit), typeof(MoveTransform), typeof(RayCastTrail), typeof(ChildRPC), typeof(PhotonView),
            typeof(ScreenEdgeBounce), typeof(RayHitReflect));
        bullet.transform.position = transform.position;
        BulletInit(bullet, direction, useAmmo);
        return bullet;
    }

    /// <summary>
    /// Gives the bullet its owner, damage, push, speed and bounces from this gun.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BulletInit(GameObject bullet, Vector2 direction, bool useAmmo)
    {
        Player owner = GetComponent<Player>();
        ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
        hit.ownPlayer = owner;
        hit.damage = BulletDamage * damage;
        hit.force = BulletForce * knockback;
        bullet.GetComponent<MoveTransform>().velocity = direction.normalized * BulletSpeed;
        bullet.GetComponent<RayHitReflect>().reflects = reflects;
        bullet.GetComponent<RayCastTrail>().MoveRay();
        bullet.GetComponent<PhotonView>().IsMine = owner.data.view.IsMine;
    }
}

public class GunAmmo : MonoBehaviour
{
}

public class Gravity : MonoBehaviour
{
}

public class ProjectileHit : MonoBehaviour
{
    public Player ownPlayer;
    public float damage;
    public float force;
    public Color projectileColor = Color.white;

    /// <summary>
    /// The bullet's first frame; the game sets up its look here, which the stand-in does not draw.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
    }

    /// <summary>
    /// A player hit is pushed by the bullet's force and takes its damage along its flight; any other
    /// damagable only takes the damage. The bullet is spent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_DoHit(Vector2 hitPoint, Vector2 hitNormal, Vector2 vel, Damagable target)
    {
        Vector2 direction = vel.normalized;
        if (target is HealthHandler health)
        {
            health.CallTakeForce(direction * force, ForceMode2D.Impulse, false, false, 0f);
            health.CallTakeDamage(direction * damage, hitPoint, gameObject, ownPlayer, true);
        }
        else if (target != null)
        {
            target.CallTakeDamage(direction * damage, hitPoint, gameObject, ownPlayer, true);
        }
        Object.Destroy(gameObject);
    }
}

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;

    private void Update()
    {
        transform.position += velocity * TimeHandler.deltaTime;
    }
}

/// <summary>
/// Sweeps the bullet's path since the last frame for what it hits.
/// </summary>
public class RayCastTrail : MonoBehaviour
{
    public const float Radius = 0.2f;
    private Vector2 lastPosition;

    /// <summary>
    /// Starts the next sweep from where the bullet is now.
    /// </summary>
    public void MoveRay()
    {
        lastPosition = transform.position;
    }

    /// <summary>
    /// The first solid thing on the path, other than the shooter, is hit: a live player through
    /// ProjectileHit, anything else as a wall through RayHitReflect, which spends the bullet unless
    /// it bounces.
    /// </summary>
    private void Update()
    {
        Vector2 from = lastPosition;
        Vector2 path = (Vector2)transform.position - from;
        MoveRay();
        float distance = path.magnitude;
        if (distance <= 0f)
        {
            return;
        }
        ProjectileHit projectile = GetComponent<ProjectileHit>();
        foreach (RaycastHit2D hit in Physics2D.CircleCastAll(from, Radius, path / distance, distance, -1))
        {
            Player target = hit.collider.GetComponentInParent<Player>();
            if (hit.collider.isTrigger || (target != null && (target == projectile.ownPlayer || target.data.dead)))
            {
                continue;
            }
            if (target != null)
            {
                projectile.RPCA_DoHit(hit.point, hit.normal, GetComponent<MoveTransform>().velocity, target.data.healthHandler);
            }
            else if (GetComponent<RayHitReflect>().DoHitEffect(new HitInfo { transform = hit.collider.transform, normal = hit.normal, point = hit.point }) == HasToReturn.canContinue)
            {
                Object.Destroy(gameObject);
            }
            return;
        }
    }
}

/// <summary>
/// Bounces a bullet off the edge of the main camera's view when it leaves it moving outward. The
/// screen edge is a hit with no transform.
/// </summary>
public class ScreenEdgeBounce : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        Vector3 edge = MainCam.instance.GetComponent<Camera>().WorldToViewportPoint(transform.position);
        Vector3 velocity = GetComponent<MoveTransform>().velocity;
        Vector2 normal = new Vector2(edge.x <= 0f && velocity.x < 0f ? 1f : edge.x >= 1f && velocity.x > 0f ? -1f : 0f,
            edge.y <= 0f && velocity.y < 0f ? 1f : edge.y >= 1f && velocity.y > 0f ? -1f : 0f).normalized;
        if (normal != Vector2.zero)
        {
            GetComponent<RayHitReflect>().DoHitEffect(new HitInfo { normal = normal, point = transform.position });
        }
    }
}

/// <summary>
/// Bounces the bullet while it has bounces left.
/// </summary>
public class RayHitReflect : MonoBehaviour
{
    public int reflects;

    /// <summary>
    /// With a bounce left, uses it: the bullet is put at the hit point, its velocity mirrored on
    /// the normal, and the hit ends there. With none, the hit goes on.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public HasToReturn DoHitEffect(HitInfo hit)
    {
        if (reflects <= 0)
        {
            return HasToReturn.canContinue;
        }
        reflects--;
        MoveTransform move = GetComponent<MoveTransform>();
        Vector2 velocity = move.velocity;
        move.velocity = velocity - hit.normal * (2f * Vector2.Dot(velocity, hit.normal));
        transform.position = hit.point;
        GetComponent<RayCastTrail>().MoveRay();
        return HasToReturn.hasToReturn;
    }
}

public class HitInfo
{
    public Transform transform;
    public Vector2 normal;
    public Vector2 point;
}

public enum HasToReturn
{
    hasToReturn,
    canContinue
}

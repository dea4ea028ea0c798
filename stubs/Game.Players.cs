// Stand-in for the game's own player types (global namespace): a player's parts, the match's players, and the void edge around the play area.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// The game's clock for play: the engine's frame step.
/// </summary>
public static class TimeHandler
{
    public static float deltaTime => Time.deltaTime;
}

/// <summary>
/// Holds the main camera, whose view is the play area.
/// </summary>
public class MainCam : MonoBehaviour
{
    public static MainCam instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }
}

public class Player : MonoBehaviour
{
    public CharacterData data;
    public int playerID;
    public int teamID;

    private void OnDestroy()
    {
        PlayerManager.instance.players.Remove(this);
    }
}

public class PlayerManager : MonoBehaviour
{
    private static PlayerManager current;
    private static int nextID;
    public List<Player> players = new List<Player>();

    public static PlayerManager instance => current != null ? current : current = new GameObject("Player manager").AddComponent<PlayerManager>();

    /// <summary>
    /// Spawns a player at position, playing and alive: one object with every part and its main
    /// collider, and its own void-edge handler below it. isMine is false for a player that another
    /// client owns.
    /// </summary>
    public Player SpawnPlayer(int teamID, Vector2 position, bool isMine = true)
    {
        GameObject body = new GameObject("Player", typeof(Player), typeof(CharacterData), typeof(CharacterStatModifiers), typeof(PlayerVelocity),
            typeof(HealthHandler), typeof(Block), typeof(PlayerJump), typeof(PlayerMovement), typeof(PlayerCollision), typeof(PlayerSkinHandler),
            typeof(SyncPlayerMovement), typeof(ChildRPC), typeof(PhotonView), typeof(Collider2D), typeof(Gun), typeof(GunAmmo), typeof(Gravity));
        body.transform.position = position;
        Player player = body.GetComponent<Player>();
        CharacterData data = body.GetComponent<CharacterData>();
        player.playerID = nextID++;
        player.teamID = teamID;
        player.data = data;
        data.player = player;
        data.view = body.GetComponent<PhotonView>();
        data.view.IsMine = isMine;
        data.playerVel = body.GetComponent<PlayerVelocity>();
        data.healthHandler = body.GetComponent<HealthHandler>();
        data.block = body.GetComponent<Block>();
        data.mainCol = body.GetComponent<Collider2D>();
        new GameObject("Out of bounds handler", typeof(OutOfBoundsHandler)).transform.SetParent(body.transform, false);
        players.Add(player);
        return player;
    }
}

/// <summary>
/// What the player holds on its controls.
/// </summary>
public class CharacterInput
{
    public Vector3 direction;
    public bool jumpIsPressed;
}

public class CharacterData : MonoBehaviour
{
    public const float BaseHealth = 100f;
    public Player player;
    public PhotonView view;
    public PlayerVelocity playerVel;
    public HealthHandler healthHandler;
    public Block block;
    public Collider2D mainCol;
    public CharacterInput input = new CharacterInput();
    public List<CardInfo> currentCards = new List<CardInfo>();
    public bool dead;
    public bool isPlaying = true;
    public bool isGrounded = true;
    public float sinceJump = 1f;
    public float sinceWallGrab = 1f;
    public int jumps = 1;
    public int currentJumps = 1;
    public float health = BaseHealth;
    public float maxHealth = BaseHealth;

    /// <summary>
    /// The player's first frame fills its health.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        health = maxHealth;
    }

    private void Update()
    {
        sinceJump += TimeHandler.deltaTime;
        sinceWallGrab += TimeHandler.deltaTime;
    }

    /// <summary>
    /// Landing gives the jumps back.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TouchGround()
    {
        isGrounded = true;
        currentJumps = jumps;
    }
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float health = 1f;
    public float movementSpeed = 1f;
    public float jump = 1f;

    /// <summary>
    /// The game's own slow, 0 to 1.
    /// </summary>
    public float slow;

    /// <summary>
    /// Back to the base stats: no card's multiplier, no slow, full base health.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetStats()
    {
        health = movementSpeed = jump = 1f;
        slow = 0f;
        CharacterData data = GetComponent<CharacterData>();
        if (data != null)
        {
            data.health = data.maxHealth = CharacterData.BaseHealth;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetSlow()
    {
        return slow;
    }
}

/// <summary>
/// The body: it moves by its velocity each frame while simulated.
/// </summary>
public class PlayerVelocity : MonoBehaviour
{
    private bool simulated = true;
    private Vector2 velocity;
    private float mass = 100f;

    public Vector2 position
    {
        get => transform.position;
        set => transform.position = value;
    }

    private void Update()
    {
        if (simulated)
        {
            position += velocity * TimeHandler.deltaTime;
        }
    }

    /// <summary>
    /// Changes the velocity by the force over the mass, or over 100 when the mass is ignored; a
    /// plain force acts for one frame step, an impulse at once.
    /// </summary>
    internal void AddForce(Vector2 force, ForceMode2D mode, bool ignoreMass)
    {
        velocity += force / (ignoreMass ? 100f : mass) * (mode == ForceMode2D.Impulse ? 1f : TimeHandler.deltaTime);
    }

    internal void Push(Vector2 change)
    {
        velocity += change;
    }

    internal void SetVerticalSpeed(float speed)
    {
        velocity.y = speed;
    }
}

public class PlayerJump : MonoBehaviour
{
    public const float JumpSpeed = 20f;
    public const float HoldAcceleration = 30f;
    public const float HoldTime = 0.2f;
    private CharacterData data => GetComponent<CharacterData>();
    private CharacterStatModifiers stats => GetComponent<CharacterStatModifiers>();

    /// <summary>
    /// Holding jump early in a jump carries the body higher, by the jump stat.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (data.input.jumpIsPressed && data.sinceJump < HoldTime)
        {
            data.playerVel.Push(new Vector2(0f, stats.jump * HoldAcceleration * TimeHandler.deltaTime));
        }
    }

    /// <summary>
    /// Jumps if a jump is left, using it up, or always when forced; the upward speed comes from the
    /// jump stat.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Jump(bool forceJump = false, float multiplier = 1f)
    {
        if (!forceJump && data.currentJumps <= 0)
        {
            return;
        }
        if (!forceJump)
        {
            data.currentJumps--;
        }
        data.isGrounded = false;
        data.sinceJump = 0f;
        data.playerVel.SetVerticalSpeed(stats.jump * JumpSpeed * multiplier);
    }
}

public class PlayerMovement : MonoBehaviour
{
    public const float Acceleration = 60f;
    private CharacterData data => GetComponent<CharacterData>();
    private CharacterStatModifiers stats => GetComponent<CharacterStatModifiers>();

    private void Update()
    {
        if (data.input.direction.x != 0f)
        {
            Move(data.input.direction);
        }
    }

    /// <summary>
    /// Speeds the body up along the held direction for one frame step, by the movement speed stat
    /// less the slow.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Move(Vector3 direction)
    {
        data.playerVel.Push(new Vector2(direction.x * stats.movementSpeed * (1f - stats.GetSlow()) * Acceleration * TimeHandler.deltaTime, 0f));
    }
}

public class PlayerCollision : MonoBehaviour
{
    /// <summary>
    /// The layers the player collides with.
    /// </summary>
    public LayerMask mask = -1;

    /// <summary>
    /// Lets the body pass through walls for a few frames; the stand-in's bodies do not collide.
    /// </summary>
    public void IgnoreWallForFrames(int frames)
    {
    }
}

/// <summary>
/// Colours the player's skin; the stand-in draws nothing.
/// </summary>
public class PlayerSkinHandler : MonoBehaviour
{
    public void BlinkColor(Color blinkColor)
    {
    }
}

/// <summary>
/// One movement update received from the player's owner.
/// </summary>
public class PlayerSyncPackage
{
}

/// <summary>
/// Applies the owner's movement updates on other clients; offline none arrive.
/// </summary>
public class SyncPlayerMovement : MonoBehaviour
{
#pragma warning disable CS0414 // read and cleared by the mod through reflection
    private List<PlayerSyncPackage> syncPackages = new List<PlayerSyncPackage>();
#pragma warning restore CS0414
}

public class Block : MonoBehaviour
{
    public const float BlockTime = 0.3f;
    public float cooldown = 4f;

    /// <summary>
    /// Seconds added to the block cooldown; on a card, what it adds to the player's.
    /// </summary>
    public float cdAdd;

    /// <summary>
    /// Seconds until the next block.
    /// </summary>
    public float counter;
    public float sinceBlock = 10f;

    /// <summary>
    /// Blocks if the cooldown has run out, and starts it again.
    /// </summary>
    public void TryBlock()
    {
        if (counter > 0f)
        {
            return;
        }
        sinceBlock = 0f;
        counter = cooldown + cdAdd;
    }

    public bool IsBlocking()
    {
        return sinceBlock < BlockTime;
    }

    public void ResetCD(bool soundPlay)
    {
        counter = 0f;
    }

    private void Update()
    {
        sinceBlock += TimeHandler.deltaTime;
        counter = Math.Max(0f, counter - TimeHandler.deltaTime);
    }
}

public abstract class Damagable : MonoBehaviour
{
    public abstract void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true);
}

public class HealthHandler : Damagable
{
    public bool isRespawning;
    private CharacterData data => GetComponent<CharacterData>();

    /// <summary>
    /// A hit as the game deals it; a blocking player takes none.
    /// </summary>
    public override void CallTakeDamage(Vector2 damage, Vector2 damagePosition, GameObject damagingWeapon = null, Player damagingPlayer = null, bool lethal = true)
    {
        DoDamage(damage, damagePosition, Color.white, damagingWeapon, damagingPlayer, false, lethal, false);
    }

    /// <summary>
    /// Takes the damage's length from health, unless the player blocks it; a lethal hit that leaves
    /// none kills.
    /// </summary>
    public void DoDamage(Vector2 damage, Vector2 position, Color blinkColor, GameObject damagingWeapon = null, Player damagingPlayer = null,
        bool healthRemoval = false, bool lethal = true, bool ignoreBlock = false)
    {
        if (data.dead || (!ignoreBlock && data.block.IsBlocking()))
        {
            return;
        }
        data.health -= damage.magnitude;
        if (data.health <= 0f && lethal)
        {
            data.health = 0f;
            data.dead = true;
        }
    }

    /// <summary>
    /// Pushes the body, unless the player blocks it.
    /// </summary>
    public void CallTakeForce(Vector2 force, ForceMode2D forceMode = ForceMode2D.Force, bool forceIgnoreMass = false, bool ignoreBlock = false, float setFlying = 0f)
    {
        if (!ignoreBlock && data.block.IsBlocking())
        {
            return;
        }
        data.playerVel.AddForce(force, forceMode, forceIgnoreMass);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Revive()
    {
        data.dead = false;
        isRespawning = false;
        data.health = data.maxHealth;
    }
}

/// <summary>
/// Runs an object's events by key. Offline a call runs at once what is registered under its key
/// on this object; a key nothing registered does nothing.
/// </summary>
public class ChildRPC : MonoBehaviour
{
    public Dictionary<string, Action> childRPCs = new Dictionary<string, Action>();
    public Dictionary<string, Action<int>> childRPCsInt = new Dictionary<string, Action<int>>();
    public Dictionary<string, Action<Vector2, Vector2, int, int>> childRPCsVector2Vector2IntInt = new Dictionary<string, Action<Vector2, Vector2, int, int>>();

    public void CallFunction(string key)
    {
        if (childRPCs.TryGetValue(key, out Action action))
        {
            action();
        }
    }

    public void CallFunction(string key, int value)
    {
        if (childRPCsInt.TryGetValue(key, out Action<int> action))
        {
            action(value);
        }
    }

    public void CallFunction(string key, Vector2 first, Vector2 second, int third, int fourth)
    {
        if (childRPCsVector2Vector2IntInt.TryGetValue(key, out Action<Vector2, Vector2, int, int> action))
        {
            action(first, second, third, fourth);
        }
    }
}

/// <summary>
/// Watches one player against the edge of the play area, the void.
/// </summary>
public class OutOfBoundsHandler : MonoBehaviour
{
    public const float VoidDamage = 20f;
    public const float PushForce = 2000f;
    public const float ReboundForce = 2500f;
    private CharacterData data;

    private void Start()
    {
        data = GetComponentInParent<CharacterData>();
    }

    /// <summary>
    /// A corner of the play area, the main camera's view: zero gives the lower one, one the upper.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private Vector3 GetPoint(Vector3 point)
    {
        Vector3 world = MainCam.instance.GetComponent<Camera>().ViewportToWorldPoint(point);
        return new Vector3(world.x, world.y, 0f);
    }

    /// <summary>
    /// On or past an edge, the handler turns up to the edge's inward normal. A blocking player then
    /// sends the shield event and rebounds; any other takes the void's damage, is pushed back and
    /// sends the touch event.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        if (data == null || data.dead || !data.isPlaying)
        {
            return;
        }
        Vector3 lower = GetPoint(Vector3.zero);
        Vector3 upper = GetPoint(Vector3.one);
        Vector3 position = data.transform.position;
        Vector2 normal = new Vector2(position.x <= lower.x ? 1f : position.x >= upper.x ? -1f : 0f,
            position.y <= lower.y ? 1f : position.y >= upper.y ? -1f : 0f).normalized;
        if (normal == Vector2.zero)
        {
            return;
        }
        transform.up = normal;
        HealthHandler health = data.healthHandler;
        ChildRPC rpc = data.GetComponent<ChildRPC>();
        if (data.block.IsBlocking())
        {
            rpc.CallFunction("ShieldOutOfBounds");
            health.CallTakeForce(normal * ReboundForce, ForceMode2D.Impulse, true, true, 0f);
            return;
        }
        health.CallTakeDamage(normal * VoidDamage, position, null, null, true);
        health.CallTakeForce(normal * PushForce, ForceMode2D.Impulse, true, true, 0f);
        rpc.CallFunction("OutOfBounds");
    }
}

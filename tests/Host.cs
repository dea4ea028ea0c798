using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Patches are global to the process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelvaTro.Tests;

/// <summary>
/// Loads the plug-in once for the whole run, as the example does, beside the main camera whose
/// view is the play area: 71.1 by 40 around the origin.
/// </summary>
internal static class Host
{
    static Host()
    {
        new GameObject("Main camera", typeof(Camera), typeof(MainCam)).GetComponent<Camera>().orthographicSize = 20f;
        new GameObject("Mod loader").AddComponent<Plugin>();
        Engine.RunFrame();
    }

    internal static CardInfo[] Deck => CardChoice.instance.cards;

    internal static CardInfo Card(string title) => Deck.Single(c => c.cardName == title);

    internal static void Frames(int count, float step = 0.02f)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.RunFrame(step);
        }
    }

    /// <summary>
    /// Runs frames until done, failing after the limit.
    /// </summary>
    internal static void Until(Func<bool> done, int limit = 500)
    {
        for (int frame = 0; !done(); frame++)
        {
            Assert.True(frame < limit, "still waiting after " + limit + " frames");
            Engine.RunFrame(0.02f);
        }
    }

    /// <summary>
    /// A point in the void below the play area.
    /// </summary>
    internal static readonly Vector2 Floor = new Vector2(0f, -20.5f);

    /// <summary>
    /// Puts the player at a point and runs the frame in which the game looks at the edge.
    /// </summary>
    internal static void Touch(Player player, Vector2 at)
    {
        player.transform.position = at;
        Frames(1);
    }

    /// <summary>
    /// Puts the player at a point, standing still.
    /// </summary>
    internal static void Rest(Player player, Vector2 at)
    {
        player.transform.position = at;
        SetVelocity(player, Vector2.zero);
    }

    internal static Vector2 Velocity(Player player) => AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity")(player.data.playerVel);

    internal static void SetVelocity(Player player, Vector2 velocity) => AccessTools.FieldRefAccess<PlayerVelocity, Vector2>("velocity")(player.data.playerVel) = velocity;
}

/// <summary>
/// The players of one test, spawned and given their cards through the game's pick; all are
/// destroyed when the test ends.
/// </summary>
internal sealed class Match : IDisposable
{
    private readonly List<GameObject> objects = new List<GameObject>();

    /// <summary>
    /// A player that has not had its first frame yet.
    /// </summary>
    internal Player Newcomer(int team, Vector2 position)
    {
        Player player = PlayerManager.instance.SpawnPlayer(team, position);
        objects.Add(player.gameObject);
        return player;
    }

    /// <summary>
    /// A player given the cards, after its first frame.
    /// </summary>
    internal Player Spawn(int team, Vector2 position, params string[] cards)
    {
        Player player = Newcomer(team, position);
        foreach (string card in cards)
        {
            CardChoice.instance.Pick(player, Host.Card(card));
        }
        Host.Frames(1);
        return player;
    }

    internal GameObject Wall(Vector2 center, Vector2 size)
    {
        GameObject wall = new GameObject("Wall", typeof(Collider2D));
        wall.transform.position = center;
        wall.GetComponent<Collider2D>().size = size;
        objects.Add(wall);
        return wall;
    }

    internal GameObject Fire(Player shooter, Vector2 direction, bool useAmmo = true)
    {
        GameObject bullet = shooter.GetComponent<Gun>().Fire(direction, useAmmo);
        objects.Add(bullet);
        return bullet;
    }

    public void Dispose()
    {
        objects.ForEach(UnityEngine.Object.Destroy);
    }
}

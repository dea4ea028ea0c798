// Stand-in for Photon PUN, the network library: offline mode, the server clock and a view's ownership. No network is joined.
using System;
using UnityEngine;

namespace Photon.Pun;

public static class PhotonNetwork
{
    /// <summary>
    /// True while the game plays without a server, as it does here.
    /// </summary>
    public static bool OfflineMode = true;

    /// <summary>
    /// The server's clock in milliseconds; without a server, this machine's.
    /// </summary>
    public static int ServerTimestamp => Environment.TickCount;
}

public sealed class PhotonView : MonoBehaviour
{
    /// <summary>
    /// True on the client that owns the object.
    /// </summary>
    public bool IsMine { get; set; } = true;
}

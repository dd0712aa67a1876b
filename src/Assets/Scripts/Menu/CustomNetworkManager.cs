/*
 * NetworkManager subclass that reacts when the server sees a client disconnect during a game by
 * stopping discovery and shutting down the host, ending the match for both sides.
 */
using UnityEngine;
using Mirror;
using Mirror.Discovery;

public class CustomNetworkManager : NetworkManager
{
    /// <summary>
    /// This is set on the first server-side disconnect and never cleared, so the block below runs
    /// at most once per manager instance.
    /// </summary>
    private bool antiOverflow = false;

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);
        
    }

    public override void OnServerDisconnect(NetworkConnection conn)
    {
        base.OnServerDisconnect(conn);
        Debug.Log("On Server Disconnect");
        if (!antiOverflow)
        {
            
            antiOverflow = true;
            // A GameManager in the scene marks a running match; a disconnect without one leaves
            // the host running.
            if (FindObjectOfType<GameManager>())
            {
                NetworkManager.singleton.GetComponent<NetworkDiscovery>().StopDiscovery();
                NetworkManager.singleton.StopHost();
            }
        }
    }
}

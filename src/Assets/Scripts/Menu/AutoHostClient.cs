/*
 * Menu button handlers for the network lobby. One connects a client to a server on the same
 * machine through the scene's NetworkManager; the other stops LAN discovery and returns to the
 * MainMenu scene.
 */
using UnityEngine;
using Mirror;
using UnityEngine.SceneManagement;
using Mirror.Discovery;

public class AutoHostClient : MonoBehaviour
{
    private NetworkManager manager;

    private void Awake()
    {
        manager = FindObjectOfType<NetworkManager>();
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    public void JoinLocal()
    {
        manager.networkAddress = "localhost";
        manager.StartClient();
    }

    public void ReturnToMainMenu()
    {
        // The singleton manager must carry a NetworkDiscovery component for this call to reach it.
        NetworkManager.singleton.GetComponent<NetworkDiscovery>().StopDiscovery();
        SceneManager.LoadScene("MainMenu");
    }
}

using Mirror;
using UnityEngine;

public class OfflineModeDummyManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Starts a server only, with no local client; a NetworkManager must be on this GameObject.
        GetComponent<NetworkManager>().StartServer();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

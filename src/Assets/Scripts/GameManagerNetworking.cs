/*
 * Server-side matchmaker for a two-seat online duel. Each joining NetworkPlayer is bound to the
 * scene's Player1 or Player2 object in join order. When both seats are filled, it swaps sleeve
 * textures, builds and shuffles both decks and flags the GameManager as ready. The same seat
 * references are used to relay chat to both clients and to pass custom sleeve image requests and
 * their byte segments to the other seat. Awake must have found the scene objects before any server
 * call.
 */
using UnityEngine;
using Mirror;

public class GameManagerNetworking : NetworkBehaviour
{
    private GameManager game;
    private Player player1;
    private Player player2;
    /// <summary>
    /// Seat slots, where null means free; the first free slot decides whether a joining player
    /// becomes player 1 or player 2.
    /// </summary>
    private NetworkPlayer networkPlayer1;
    private NetworkPlayer networkPlayer2;

    // Start is called before the first frame update
    void Awake()
    {
        // The lookups go by object name, so the scene must contain objects named Manager, Player1
        // and Player2 carrying these components.
        game = GameObject.Find("Manager").GetComponent<GameManager>();
        player1 = GameObject.Find("Player1").GetComponent<Player>();
        player2 = GameObject.Find("Player2").GetComponent<Player>();
    }

    #region Server Functions

    [Server]
    public void PlayerJoins(NetworkPlayer me)
    {
        if (networkPlayer1 == null)
        {
            networkPlayer1 = me;
            me.myPlayer = player1;
            player1.myNetworkPlayer = me;

            Debug.Log("Player 1 Joined");
            // The bool tells the client whether it holds the second seat; only that seat also gets
            // its camera rotated below.
            me.Target_CreateReferences(me.GetComponent<NetworkIdentity>().connectionToClient, me.myPlayer, false);
            me.Target_SetUIMessage("Waiting for opponent...");
        }
        else if (networkPlayer2 == null)
        {
            networkPlayer2 = me;
            me.myPlayer = player2;
            player2.myNetworkPlayer = me;

            Debug.Log("Player 2 Joined");
            me.Target_CreateReferences(me.GetComponent<NetworkIdentity>().connectionToClient, me.myPlayer, true);
            me.Target_RotateP2Camera(me.GetComponent<NetworkIdentity>().connectionToClient);
        }
        else
        {
            // A third join is ignored: it gets no seat and no messages, and the two-seat setup
            // below is skipped.
            Debug.LogWarning("Game is full, but a player tried to join");
            return;
        }

        // This runs on the join that fills the second seat, so deck creation and shuffling happen
        // once per pairing. Each client receives its own sleeve file name first and the opponent's
        // second.
        if (networkPlayer1 && networkPlayer2)
        {
            networkPlayer1.Target_ApplySleeveTexture(networkPlayer1.sleeveFileName, networkPlayer2.sleeveFileName);
            networkPlayer2.Target_ApplySleeveTexture(networkPlayer2.sleeveFileName, networkPlayer1.sleeveFileName);
            networkPlayer1.myPlayer.CreateDeck_Online(networkPlayer1.deckString, this);
            networkPlayer2.myPlayer.CreateDeck_Online(networkPlayer2.deckString, this);
            networkPlayer1.myPlayer.deck.Shuffle();
            networkPlayer2.myPlayer.deck.Shuffle();
            game.readyToStartMultiplayer = true;
        }
    }

    [Server]
    public void StartRematchGame()
    {
        // Both seats are cleared before re-joining so PlayerJoins assigns them in the same order
        // again. The old player 1 retakes seat 1, and the pairing setup (new decks, shuffles,
        // ready flag) runs again.
        NetworkPlayer one = networkPlayer1;
        NetworkPlayer two = networkPlayer2;

        networkPlayer1 = null;
        networkPlayer2 = null;

        PlayerJoins(one);
        PlayerJoins(two);
        // Player 1 always takes the first turn in a rematch.
        game.turnPlayer = player1;
        game.defendingPlayer = player2;

        game.StartCoroutine(game.StartMultiplayerGame());
    }

    [Server]
    public void RelayChatMessage(string msg)
    {
        // Each seat is checked on its own, so chat sent while waiting for an opponent reaches only
        // the seated player.
        if (networkPlayer1)
        {
            networkPlayer1.Target_ReceiveChat(msg);
        }
        if (networkPlayer2)
        {
            networkPlayer2.Target_ReceiveChat(msg);
        }
    }

    [Server]
    public void RelaySleeveDataRequest(string fileName, bool requestFromPlayer2)
    {
        Debug.Log("Got sleeve data request from player " + (requestFromPlayer2 ? "2" : "1"));
        if (requestFromPlayer2)
        {
            //Player 2 wants from player 1
            networkPlayer1.Target_RequestCustomSleeveRawImageData(fileName);
        }
        else
        {
            //player 1 wants from player 2
            networkPlayer2.Target_RequestCustomSleeveRawImageData(fileName);
        }
    }

    /// <summary>
    /// Segments are forwarded unchanged with their index and total count, so reassembly is up to
    /// the receiving NetworkPlayer. The flag names the sender, and the segment goes to the other
    /// seat.
    /// </summary>
    [Server]
    public void RelaySleeveDataResponseSegment(byte[] segment, int segmentNumber, int totalSegmentCount, bool responseFromPlayer2)
    {
        if (responseFromPlayer2)
        {
            //Player 1 is requesting from player 2
            networkPlayer1.Target_ReceiveSegmentedByteForSleeveImage(segment, segmentNumber, totalSegmentCount);
        }
        else
        {
            //player 2 is requesting from player 1
            networkPlayer2.Target_ReceiveSegmentedByteForSleeveImage(segment, segmentNumber, totalSegmentCount);
        }
    }
    #endregion
}

/*
 * Carries a player's ball hits, ball control and soul-strike effects across the network with
 * Mirror. Client-side methods send a Command to the server and also apply the result locally at
 * once; on the server the Command repeats the work and, for hits, hands the ball's client
 * authority to the hitting player's connection.
 */
using Mirror;
using System.Linq;
using UnityEngine;

using Random = UnityEngine.Random;

public class PlayerCommands : NetworkBehaviour
{

    private Player player;

    void Awake()
    {
        player = GetComponent<Player>();
    }


    public void BallHit(NetworkIdentity netPlayer, Ball ball, float dirRads)
    {
        CmdHit(netPlayer, ball.gameObject, ball.Rigidbody.position, dirRads);

        // On a pure client the hit is applied locally too, so it shows without waiting for the
        // server; on a host the Command already ran it here, so it is skipped.
        if (!isServer)
        {
            player.GetComponentInChildren<Racket>().HandleBallHit(ball);
            ball.DoHit(ball.gameObject,player.gameObject, ball.Rigidbody.position, dirRads);
        }
    }

    [Command]
    public void CmdHit(NetworkIdentity netPlayer, GameObject ballObj, Vector2 ballPos, float dirRads)
    {
        player.GetComponentInChildren<Racket>().HandleBallHit(ballObj.GetComponent<Ball>());
        ballObj.GetComponent<Ball>().FireOnBallHit(player.gameObject, ballPos, dirRads);

        NetworkIdentity netBall = ballObj.GetComponent<NetworkIdentity>();
        NetworkConnectionToClient conn = netPlayer.GetComponent<NetworkPlayer>().NetworkInfo.connectionToClient;

        // Authority goes only to the calling client's own connection.
        if (netBall.clientAuthorityOwner != conn && conn == connectionToClient)
        {
            // The current owner is removed before the new connection is assigned, so authority
            // moves from whoever holds it to this player.
            netBall.RemoveClientAuthority(netBall.clientAuthorityOwner);
            netBall.AssignClientAuthority(conn);
        }
    }

    /// <summary>
    /// Same authority hand-over as CmdHit, for any networked object, logged each time it happens.
    /// </summary>
    [Command]
    public void CmdAssignAuthority(GameObject netObj, NetworkIdentity netPlayer)
    {
        NetworkIdentity identity = netObj.GetComponent<NetworkIdentity>();
        NetworkConnectionToClient conn = netPlayer.GetComponent<NetworkPlayer>().NetworkInfo.connectionToClient;

        // Authority goes only to the calling client's own connection.
        if (identity.clientAuthorityOwner != conn && conn == connectionToClient)
        {
            Debug.LogError("Assigning authority for '" + identity.netId + "' from " + identity.clientAuthorityOwner?.connectionId + " to " + conn.connectionId);
            identity.RemoveClientAuthority(identity.clientAuthorityOwner);
            identity.AssignClientAuthority(conn);
        }
    }

    public void SetBallInfluencingInput(Ball ball)
    {
        // Sent to the server and set locally at once, so the ball reacts without a round trip.
        CmdSetInfluencingInput(ball.gameObject, player.gameObject);
        ball.SetInfluencingInput(player);
    }

    [Command]
    public void CmdSetInfluencingInput(GameObject ballObj, GameObject playerObj)
    {
        ballObj.GetComponent<Ball>().SetInfluencingInput(playerObj.GetComponent<Player>());
    }

    [Command]
    public void CmdFireSoulStrikeEffect(GameObject spiritObj)
    {
        // The RPC reaches the clients, while the server runs the effect itself directly.
        RpcFireSoulStrikeEffect(spiritObj);
        spiritObj.GetComponent<SoulStrikeSpirit>().DoFireSoulStrikeEffect(player);
    }

    [ClientRpc]
    public void RpcFireSoulStrikeEffect(GameObject spiritObj)
    {
        // The server, the host included, has fired it already.
        if (!isServer)
            spiritObj.GetComponent<SoulStrikeSpirit>().DoFireSoulStrikeEffect(player);
    }
}

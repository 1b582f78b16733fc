/*
 * Spawns the character of the player assigned to this goal slot, on the server only. The first
 * playing pack whose GoalSlot matches gives a 1-based player id. The character prefab is
 * instantiated, configured and placed here. The coroutine then waits until that player's network
 * object exists and its client connection is ready, and spawns the character with that client's
 * authority.
 */
using System.Collections;
using Mirror;
using UnityEngine;
using UnityEngine.Serialization;

public class SpawnPoint : NetworkBehaviour
{
    public GoalSlot slot;
    public Direction initialFacing;

    private CharacterManager characterManager;
    private PlayerManager playerManager;
    private PlayerPack playerPack;
    private int playerId;

    private IEnumerator Start()
    {
        // On clients the spawn point deactivates itself and does nothing.
        if (!isServer)
        {
            gameObject.SetActive(false);
            yield break;
        }
        characterManager = Manager<CharacterManager>.Inst;
        playerManager = Manager<PlayerManager>.Inst;
        for (int i = 0; i < playerManager.PlayerPacks.Length; i++)
        {
            if (playerManager.PlayerPacks[i].Status != PlayerStatus.NotPlaying && playerManager.PlayerPacks[i].GoalSlot == slot)
            {
                // Ids are 1-based: pack index 0 becomes player 1, so 0 stays free as the "no
                // player" value checked below.
                playerId = i + 1;
                break;
            }
        }
        if (playerId == 0)
        {
            gameObject.SetActive(false);
            yield break;
        }
        playerPack = playerManager[playerId];
        if (playerPack != null)
        {
            GameObject playerObject = Instantiate(characterManager[playerPack.Character].PlayerPrefab);
            Player player = playerObject.GetComponent<Player>();
            player.Id = playerId;
            player.InitialFacing = initialFacing;
            player.transform.position = transform.position;
            NetworkPlayer ownerPlayer = BELTETRANetworkManager.Inst.GetNetworkPlayer(playerId);
            // Polled every frame; until this wait and the readiness wait end, the instantiated
            // character exists only locally.
            while (ownerPlayer == null)
            {
                yield return null;
                ownerPlayer = BELTETRANetworkManager.Inst.GetNetworkPlayer(playerId);
            }
            while (!ownerPlayer.NetworkInfo.connectionToClient.isReady)
            {
                yield return null;
            }
            // Spawned only after the client connection reports ready.
            NetworkServer.SpawnWithClientAuthority(playerObject, ownerPlayer.NetworkInfo.connectionToClient);
        }
    }
}

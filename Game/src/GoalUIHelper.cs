/*
 * Fills the goal bar for one player: portrait, PLAYER or CPU label, color and pendant. It also
 * records that player's goal id. On the server, SetCurrentPlayer sends a ClientRpc so clients show
 * the same player, and it then applies the change locally. Awake caches the bar's children by
 * fixed paths, so those must exist.
 */
using UnityEngine;
using Mirror;

// Requirements:
// * Show CPU or Player text
// * Highlight player colour when scoring goal
public class GoalUIHelper : NetworkBehaviour
{
    public SpriteRenderer PlayerPortrait { get; private set; }
    public TextMesh PlayerText { get; private set; }
    public SpriteRenderer PlayerPendant { get; private set; }
    public SpriteRenderer PlayerPendantBackground { get; private set; }
    public SpriteRenderer GoalText { get; private set; }

    [Range(0, 5)]
    public int InitialPlayerToShow = 0;
    /// <summary>
    /// Overwritten from the player's goal slot each time a player is shown.
    /// </summary>
    public int GoalRecentlyMade { get; private set; }
    static readonly string[] PLAYER_TEXTS = new[] { "PLAYER 1", "PLAYER 2", "PLAYER 3", "PLAYER 4" };
    static readonly string[] CPU_TEXTS = new[] { "CPU 1", "CPU 2", "CPU 3", "CPU 4" };

    void Awake()
    {
        PlayerPortrait = transform.Find("UI/GoalBar/PlayerPortrait").GetComponent<SpriteRenderer>();
        PlayerText = transform.Find("UI/GoalBar/PlayerText").GetComponent<TextMesh>();
        PlayerPendant = transform.Find("UI/GoalBar/Pendant").GetComponent<SpriteRenderer>();
        PlayerPendantBackground = transform.Find("UI/GoalBar/PendantBackground").GetComponent<SpriteRenderer>();
        GoalText = transform.Find("UI/GoalBar/GoalText").GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        // A value of 0 leaves the bar as authored at start.
        if (InitialPlayerToShow != 0)
            SetCurrentPlayer(InitialPlayerToShow);
    }

    public void SetCurrentPlayer(int playerToShowOnAnimation)
    {
        // Only the server broadcasts. A client calling this method changes only its own view.
        if (isServer)
        {
            RpcSetCurrentPlayer(playerToShowOnAnimation);
        }
        DoSetCurrentPlayer(playerToShowOnAnimation);
    }

    [ClientRpc]
    public void RpcSetCurrentPlayer(int playerToShowOnAnimation)
    {
        DoSetCurrentPlayer(playerToShowOnAnimation);
    }

    private void DoSetCurrentPlayer(int playerToShowOnAnimation)
    {
        var playerPack = Manager<PlayerManager>.Inst[playerToShowOnAnimation];
        var characterPack = Manager<CharacterManager>.Inst[playerPack.Character];
        PlayerPortrait.sprite = characterPack.GoalPortrait;
        // Player ids are 1-based, so id 1 reads index 0 and shows "CPU 1" for an AI and "PLAYER 1"
        // otherwise.
        PlayerText.text = (playerPack.Status == PlayerStatus.AI ? CPU_TEXTS : PLAYER_TEXTS)[playerToShowOnAnimation - 1];
        PlayerText.color = playerPack.Color;
        PlayerPendant.sprite = characterPack.PendantSprite;
        PlayerPendantBackground.color = playerPack.Color;
        GoalRecentlyMade = playerPack.GoalSlot.getGoalId();
    }
}

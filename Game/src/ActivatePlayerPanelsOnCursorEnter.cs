/*
 * While a cursor is on this target, AI player panels below PlayerCount play "Join" and the rest
 * play "Hide"; when the cursor leaves, every AI panel hides.
 */
using UnityEngine;

public class ActivatePlayerPanelsOnCursorEnter : MonoBehaviour {

	public Animator[] PlayerPanels;
	[Range(1, 4)]
	public int PlayerCount = 2;

	private PlayerManager playerManager;

	private void Start() {
		playerManager = Manager<PlayerManager>.Inst;
	}

	private void OnCursorEnter(Cursor cursor) {
		SetActiveAIPlayerPanels(PlayerCount);
	}

	private void OnCursorExit(Cursor cursor) {
		SetActiveAIPlayerPanels(0);
	}

	private void SetActiveAIPlayerPanels(int activePlayerPanels) {
		for(int i = 0; i < PlayerPanels.Length; i++) {
			// Panel i maps to player i + 1; panels of players who are not AI are left as they are.
			if(playerManager[i + 1].Status == PlayerStatus.AI) {
				PlayerPanels[i].PlayAtEnd(i < activePlayerPanels ? "Join" : "Hide");
			}
		}
	}
}

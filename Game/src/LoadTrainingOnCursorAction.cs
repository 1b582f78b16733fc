/*
 * On Action1, loads the training scene named TrainingName and logs a start_cup analytics event
 * with player 1's character and that name.
 */
using UnityEngine;

public class LoadTrainingOnCursorAction : MonoBehaviour
{
	public string TrainingName;

	void OnCursorInputAction1()
	{
		Manager<LevelManager>.Inst.Load(TrainingName);

		AnalyticsHelper.Event("start_cup",
			"character", Manager<PlayerManager>.Inst[1].Character,
			"training", TrainingName
		);
	}
}

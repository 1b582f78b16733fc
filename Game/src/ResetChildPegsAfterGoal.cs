/*
 * Once all players are ready, collects child PegLoaders and subscribes to the ScoreManager's
 * ResetGoal to reload every child peg that has lost health.
 */
using System.Collections;
using UnityEngine;

public class ResetChildPegsAfterGoal : MonoBehaviour
{
    private PegLoader[] relatedPegs;

    private IEnumerator Start()
    {
        // Polls once per frame; the child list is captured only after this wait.
        while (!BELTETRANetworkManager.Inst.AllPlayersReady)
        {
            yield return null;
        }
        relatedPegs = GetComponentsInChildren<PegLoader>();
        ScoreManager.GetScoreManager(delegate (ScoreManager scoreManager)
        {
            scoreManager.ResetGoal += delegate
            {
                for (int i = 0; i < relatedPegs.Length; i++)
                {
                    PegLoader pegLoader = relatedPegs[i];
                    // Skips loaders without a peg and pegs still at full health.
                    if (pegLoader.peg && pegLoader.peg.CurrentHealth < pegLoader.peg.InitialHealth)
                    {
                        pegLoader.PegReload();
                    }
                }
            };
        });
    }
}

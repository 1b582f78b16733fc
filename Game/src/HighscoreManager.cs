/*
 * Converts a score into a rank by counting how many ascending thresholds it reaches.
 */
using System;

public class HighscoreManager : Manager<HighscoreManager>
{
    [Serializable]
    public class HighscoreRanking
    {
        public string Name;
        public float[] Ranks;
    }

    public HighscoreRanking[] HighscoreRankings;

    public int GetRank(string highscoreName, float highscore)
    {
        // Ranks {10, 20, 30} with score 25 gives 2. A score equal to a threshold counts as
        // reaching it.
        var ranks = HighscoreRankings.Find(highscoreName, (s, name) => s.Name == name).Ranks;

        var i = 0;
        foreach (var rank in ranks)
        {
            if (highscore < rank) break;
            i++;
        }

        return i;
    }
}

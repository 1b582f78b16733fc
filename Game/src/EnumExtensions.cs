/*
 * Maps a goal slot to a one-based goal id, returning -1 for None.
 */
using UnityEngine;

public static class EnumExtensions
{
    public const int SLOTS_PER_GOAL = 2;

    public static int getGoalId(this GoalSlot goalSlot)
    {
        if (goalSlot == GoalSlot.None)
        {
            return -1;
        }

        // Two slots share each goal: underlying values 0 and 1 give goal 1, and 2 and 3 give goal
        // 2.
        return (int)goalSlot / SLOTS_PER_GOAL + 1;
    }
}

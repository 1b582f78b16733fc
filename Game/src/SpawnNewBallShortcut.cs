/*
 * Shortcut key: on the server, pressing SpawnKey takes a new ball from the BallManager and starts
 * it moving in a random direction.
 */
using UnityEngine;

public class SpawnNewBallShortcut : MonoBehaviour
{
    public KeyCode SpawnKey = KeyCode.Alpha6;

    private void Update()
    {
        if (NetworkInfo.LocalInfo && Manager<BallManager>.Inst && NetworkInfo.LocalInfo.isServer
            && Input.GetKeyDown(SpawnKey))
        {
            Manager<BallManager>.Inst.GetNewBall().StartMovingInRandomDirection();
        }
    }
}

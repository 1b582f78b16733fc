/*
 * Keeps the number of balls in step with a schedule: one ball at first, plus one for each entry of
 * TimesToAddNewBall already passed. The clock starts when any ball gets a direction and resets
 * when any ball resets. Only a connected server spawns the missing balls, and each one starts
 * moving in a random direction.
 */
using Mirror;
using UnityEngine;

public class IntensityEscalatorMultiBall : MonoBehaviour {
    public float TimeSinceGameStart = 0f;
    public bool GameStarted = false;
    public float[] TimesToAddNewBall;
    BallManager ballManager;

    private void Start() {
        ballManager = Manager<BallManager>.Inst;
        ballManager.RegisterOnBallInstantiated((ball) => {
            ball.OnBallReset += theBall => {
                TimeSinceGameStart = 0f;
                GameStarted = false;
            };
            ball.OnBallSetDirection += (theBall, dir, racket) => {
                GameStarted = true;
            };
        });
    }

    private void Update() {
        if (GameStarted) {
            TimeSinceGameStart += Time.deltaTime;
        }

        int numBallsNow = ballManager.Balls.Count;
        int numBallsShouldExist = 1;
        // The loop stops at the first time not yet reached, so the entries need to be in ascending
        // order. With times {10, 30}, at 15 seconds two balls should exist.
        for (int i = 0; i < TimesToAddNewBall.Length && TimeSinceGameStart >= TimesToAddNewBall[i]; i++) {
            numBallsShouldExist++;
        }
        if (numBallsNow < numBallsShouldExist && BELTETRANetworkManager.Inst.Connected && NetworkInfo.LocalInfo.isServer) {
            int numNewBalls = numBallsShouldExist - numBallsNow;
            for (int i = 0; i < numNewBalls; i++) {
                Ball newBall = ballManager.GetNewBall();
                newBall.StartMovingInRandomDirection();
            }
        }
    }
}

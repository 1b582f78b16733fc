/*
 * Raises every ball's base speed by a bonus read from a curve of the time since play began. The
 * clock starts once any ball is given a direction, and it resets when any ball resets. Each frame
 * the previous bonus is taken off before the new one is added, so the bonuses from past frames do
 * not pile up.
 */
using UnityEngine;

public class IntensityEscalatorBallSpeed : MonoBehaviour {
    public float TimeSinceGameStart = 0f;
    public bool GameStarted = false;
    public AnimationCurve ExtraMinBallSpeedOverTime;
    float previousExtraMinBallSpeed = 0f;

    private void Start() {
        Manager<BallManager>.Inst.RegisterOnBallInstantiated((ball) => {
            // A new ball gets the current bonus, which Update takes off again before adding the next.
            ball.NetworkCurrentBaseSpeed += previousExtraMinBallSpeed;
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
        float extraMinBallSpeed = ExtraMinBallSpeedOverTime.Evaluate(TimeSinceGameStart);

        foreach (var ball in Manager<BallManager>.Inst.Balls) {
            // For example, a base of 10 with an old bonus of 1 and a new bonus of 1.5 gives 9 +
            // 1.5 = 10.5.
            ball.NetworkCurrentBaseSpeed = (ball.CurrentBaseSpeed - previousExtraMinBallSpeed) + extraMinBallSpeed;
        }

        previousExtraMinBallSpeed = extraMinBallSpeed;
    }
}

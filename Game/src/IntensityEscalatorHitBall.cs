/*
 * On each hit, adds a fixed amount to a ball's base speed. A per-ball tally of the added speed
 * stops the growth once the cap is reached, and a ball reset sets the tally back to zero.
 */
using UnityEngine;

public class IntensityEscalatorHitBall : MonoBehaviour {
    [Range(0, 10)]
    public float ExtraBaseSpeedPerHit = .5f;
    [Range(0, 40)]
    public float MaxExtraBaseSpeed = 20f;
    readonly ListDict<Ball, float> extraBaseSpeeds = new ListDict<Ball, float>(10);

    private void Awake() {
        Manager<BallManager>.Inst.RegisterOnBallInstantiated((b) => {
            b.EventOnBallHit += Ball_OnBallHit;
            b.OnBallReset += ball => extraBaseSpeeds[ball] = 0f;
        });
    }
        
    void Ball_OnBallHit(GameObject ballObj, GameObject playerObj, Vector2 ballPos, float dirRads) {
        Ball ball = ballObj.GetComponent<Ball>();
        // Stores the existing or default tally, so the += below always has an entry to update.
        extraBaseSpeeds[ball] = extraBaseSpeeds.GetOrDefault(ball);
        if (extraBaseSpeeds[ball] < MaxExtraBaseSpeed) {
            extraBaseSpeeds[ball] += ExtraBaseSpeedPerHit;
            ball.NetworkCurrentBaseSpeed = ball.CurrentBaseSpeed + ExtraBaseSpeedPerHit;
        }
    }
}

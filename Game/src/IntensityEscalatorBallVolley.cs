/*
 * Builds up a volley. Each time a racket sends a ball off, the ball's ExtraSpeed2 and its
 * pause-on-hit multiplier grow, up to a cap. Any collision, or a direction set without a racket,
 * puts both back to their defaults.
 */
using Mirror;
using UnityEngine;

public class IntensityEscalatorBallVolley : MonoBehaviour {
    [Range(0, 40)]
    public float MaxExtraSpeed2 = 20f;
    [Range(0, 10)]
    public float ExtraSpeed2PerVolley = 2f;
    [Range(0, 2)]
    public float SecondsPausedMultiplierPerVolley = .3f;


    readonly ListDict<Ball, float> extraBaseSpeeds = new ListDict<Ball, float>(10);

    void Awake() {
        Manager<BallManager>.Inst.RegisterOnBallInstantiated((ball) => {
            ball.OnBallSetDirection += OnBallSetDirection;
            ball.OnBallCollide += (theBall, collision) => {
                theBall.NetworkExtraSpeed2 = 0f;
                theBall.NetworkOnHitSecondsPausedMultiplier = 1f;
            };
        });
    }

    void OnBallSetDirection(Ball ball, Vector2 dir, Racket racket) {
        if (racket) {
            // The first racket hit only sets a tiny nonzero value to mark the volley as started,
            // so the next hit takes the growth branch.
            if (ball.ExtraSpeed2 == 0f) {
                ball.NetworkExtraSpeed2 = 0.00001f;
            } else if (ball.ExtraSpeed2 < MaxExtraSpeed2) {
                ball.NetworkExtraSpeed2 = ball.ExtraSpeed2 + ExtraSpeed2PerVolley;
                ball.NetworkOnHitSecondsPausedMultiplier = ball.OnHitSecondsPausedMultiplier + SecondsPausedMultiplierPerVolley;
            }
        } else {
            ball.NetworkExtraSpeed2 = 0f;
            ball.NetworkOnHitSecondsPausedMultiplier = 1f;
        }
    }
}

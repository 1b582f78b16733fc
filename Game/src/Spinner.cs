/*
 * Swallows the first ball that hits it and hides it for CaptureDuration. It then puts the ball
 * back at SpitOutRange from the spinner's centre in a random direction and sends it that way, with
 * SpitOutSpeed added to its extra speed. OccupiedWith holds the captured ball, so any other ball
 * is ignored until the release.
 */
using System.Collections;
using UnityEngine;

public class Spinner : MonoBehaviour
{
	[Range(0.1f, 5f)]
	public float CaptureDuration = 1f;
	[Range(0f, 10f)]
	public float SpitOutRange = 1.5f;
	[Range(1f, 50f)]
	public float SpitOutSpeed = 20f;
	public GameObject OccupiedWith;

	void OnCollisionEnter2D(Collision2D collision)
	{
		if (!OccupiedWith) {
			var ball = collision.gameObject.GetComponent<Ball>();
			if (ball) {
				OccupiedWith = ball.gameObject;
				StartCoroutine(CaptureBallThenWaitAndSpitOut(ball, CaptureDuration, SpitOutRange, Random.insideUnitCircle, SpitOutSpeed));
			}
		}
	}

	IEnumerator CaptureBallThenWaitAndSpitOut(Ball ball, float captureDuration, float spitOutRange, Vector2 spitOutDirection, float spitOutSpeed)
	{
		ball.gameObject.SetActive(false);
		yield return new WaitForSeconds(captureDuration);

		ball.gameObject.SetActive(true);
		OccupiedWith = null;
		var postCapturePosition = (Vector2)transform.position;
		postCapturePosition += spitOutDirection.normalized * spitOutRange;
		ball.transform.position = new Vector3(postCapturePosition.x, postCapturePosition.y, ball.transform.position.z);
		ball.SetDirectionVector(spitOutDirection);
		ball.NetworkExtraSpeed = ball.ExtraSpeed + spitOutSpeed;
	}
}

/*
 * Animates a wave made of a head and a stretched trail. FireEffect sets the targets, places the
 * trail at the head target and plays the head animation. Update then keeps the head on its moving
 * target and aims and scales the trail until Die clears the target, hides the trail and plays the
 * death animation.
 */
using UnityEngine;

public class WaveEffect : MonoBehaviour {
	public Transform WaveHeadTarget;
	public GameObject WaveHead;
	public SpriteRenderer WaveHeadSprite;
	public Animator WaveHeadAnimator;
	public string HeadAnimation;
	public string HeadDieAnimation;

	public Vector2 WaveTrailTarget;
	public float WaveTrailSize = 15.2f;
	public GameObject WaveTrail;

	private void Update() {
		if (WaveHeadTarget) {
			var dirToTarget = (Vector2)WaveHeadTarget.position - (Vector2)WaveTrail.transform.position;
			// The head is aimed along the line from the trail's origin to its target. Adding 90
			// turns the atan2 angle so that the sprite faces along that line.
			var angleToTarget = Mathf.Atan2(dirToTarget.y, dirToTarget.x) * Mathf.Rad2Deg + 90;
			WaveHead.transform.position = WaveHeadTarget.position.withZ(WaveHead.transform.position.z);
			WaveHead.transform.rotation = Quaternion.Euler(0, 0, angleToTarget);

			var dirToTrailTarget = WaveTrailTarget - (Vector2)WaveTrail.transform.position;
			var angleToTrailTarget = Mathf.Atan2(dirToTrailTarget.y, dirToTrailTarget.x) * Mathf.Rad2Deg + 90;
			var distToTrailTarget = dirToTrailTarget.magnitude;
			// WaveTrailSize is the trail's unscaled length, so a target 30.4 away gives a Y scale
			// of 2 at the default.
			WaveTrail.transform.localScale = new Vector3(1, distToTrailTarget/WaveTrailSize, 1);
			WaveTrail.transform.rotation = Quaternion.Euler(0, 0, angleToTrailTarget);
		}
	}

	public void FireEffect(Transform headTarget, Vector2 trailTarget) {
		WaveHeadTarget = headTarget;
		WaveTrailTarget = trailTarget;

		WaveTrail.gameObject.SetActive(true);
		// This must come after WaveHeadTarget is set, because it reads that value.
		WaveTrail.transform.position = WaveHeadTarget.position.withZ(WaveTrail.transform.position.z);

		WaveHeadAnimator.PlayFromBeginning(HeadAnimation);
	}

	public void Die() {
		WaveHeadTarget = null;
		WaveTrail.gameObject.SetActive(false);
		WaveHeadAnimator.PlayFromBeginning(HeadDieAnimation);
	}
}

/*
 * Squashes and stretches a quad mesh along the velocity of a rigidbody. Each frame it eases a
 * stretch angle toward the velocity direction and rebuilds the four corners with a
 * rotate-scale-unrotate matrix. Impact snaps the angle to a collision normal and restarts the time
 * fed to the impact curve that multiplies the stretch.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class StretchTowardsVelocity : MonoBehaviour {
	public Rigidbody2D RigidbodyToUse;
	private Smooth.SmoothSyncMirror smoothSyncToUse;
	public float OriginalWidth = 1;
	public float OriginalHeight = 1;
	public AnimationCurve VelocityToStretchiness;
	[Range(0, 1)]
	public float StretchAngleLerp = 0.9f;
	public float CurrentStretchAngle;
	public AnimationCurve ImpactStretchinessMultiplier;
	public float TimeSinceImpact;

	/// <summary>
	/// Corners run top-left, top-right, bottom-right, bottom-left, which matches the UVs and the
	/// triangles 3-0-1 and 3-1-2.
	/// </summary>
	private Vector3[] verts = { new Vector3(0, 0), new Vector3(0, 0), new Vector3(0, 0), new Vector3(0, 0) };
	private Mesh quad;

	private void Awake() {
		if (RigidbodyToUse == null) RigidbodyToUse = GetComponent<Rigidbody2D>();
		smoothSyncToUse = RigidbodyToUse.GetComponent<Smooth.SmoothSyncMirror>();

		quad = new Mesh {
			vertices = verts,
			uv = new Vector2[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) },
			triangles = new int[] { 3, 0, 1, 3, 1, 2 }
		};
		GetComponent<MeshFilter>().mesh = quad;
	}

	public void Impact(Vector2 normal) {
		CurrentStretchAngle = normal.angleDeg();
		TimeSinceImpact = 0f;
	}

	private void Update() {
		TimeSinceImpact += Time.deltaTime;

		// When the rigidbody reports zero velocity, the last velocity received by smooth sync is
		// used instead.
		var velocity = RigidbodyToUse.velocity == Vector2.zero && smoothSyncToUse ? smoothSyncToUse.latestReceivedVelocity.to2() : RigidbodyToUse.velocity;
		var desiredAngle = velocity.angle() * Mathf.Rad2Deg;
		// With the default of 0.9, the angle closes 90% of the remaining gap each frame.
		CurrentStretchAngle = Mathf.LerpAngle(CurrentStretchAngle, desiredAngle, StretchAngleLerp);
		var stretchiness = VelocityToStretchiness.Evaluate(velocity.magnitude) * ImpactStretchinessMultiplier.Evaluate(TimeSinceImpact);

		// The Y scale is the inverse of the X scale, so the area stays constant: a stretchiness of
		// 0.25 gives 1.25 by 0.8.
		var xScale = 1 + stretchiness;
		var yScale = 1 / xScale;

		// Rotating, scaling, then rotating back stretches only along the angle and leaves the quad
		// otherwise unrotated.
		var matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(CurrentStretchAngle, Vector3.forward), Vector3.one) *
		             Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(xScale, yScale, 1)) *
		             Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(-CurrentStretchAngle, Vector3.forward), Vector3.one);

		verts[0] = matrix.MultiplyVector(new Vector3(-OriginalWidth / 2, OriginalHeight / 2));
		verts[1] = matrix.MultiplyVector(new Vector3(OriginalWidth / 2, OriginalHeight / 2));
		verts[2] = matrix.MultiplyVector(new Vector3(OriginalWidth / 2, -OriginalHeight / 2));
		verts[3] = matrix.MultiplyVector(new Vector3(-OriginalWidth / 2, -OriginalHeight / 2));

		quad.vertices = verts;
		// Bounds are recalculated so that culling sees the stretched corners.
		quad.RecalculateBounds();
	}

	private void OnDrawGizmosSelected() {
	}
}

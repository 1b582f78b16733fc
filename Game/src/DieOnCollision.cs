using System;
using UnityEngine;

/// <summary>
/// A pooled projectile: it goes back to its pool on its first collision, after telling OnCollide,
/// or once Life seconds have passed.
/// </summary>
public class DieOnCollision : MonoBehaviour
{
	public float Life;
	public Action<Collision2D> OnCollide;

	private void Update()
	{
		Life -= Time.deltaTime;
		if (Life <= 0) Die();
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (OnCollide != null) OnCollide(collision);
		Die();
	}

	/// <summary>
	/// One already back in its pool stays there.
	/// </summary>
	public void Die()
	{
		if (gameObject.activeSelf) gameObject.Release();
	}
}

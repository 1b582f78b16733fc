using UnityEngine;

/// <summary>
/// Sprite swaps for this object's SpriteRenderer; a Breakable shows Sprites[health - 1].
/// </summary>
public class AnimationUtilities : MonoBehaviour
{
	public Sprite[] Sprites = new Sprite[2];

	/// <summary>
	/// Indices past either end show the nearest sprite.
	/// </summary>
	public void SetSprite(int index)
	{
		GetComponent<SpriteRenderer>().sprite = Sprites[Mathf.Clamp(index, 0, Sprites.Length - 1)];
	}
}

/*
 * Shows the current Level as a coloured digit and briefly shakes that digit whenever Level
 * changes. Update rewrites the text and colour every frame and compares Level with the value it
 * saw on the previous frame.
 */
using System;
using UnityEngine;

public class DifficultyPanel : MonoBehaviour
{
	private readonly static string[] NUMS = {"1", "2", "3", "4", "5", "6", "7", "8", "9"};

	/// <summary>
	/// Both NUMS and DifficultyColors are indexed with Level - 1, so Level must stay between 1 and
	/// 9 or Update throws.
	/// </summary>
	[Range(1, 9)]
	public int Level = 3;

	public Color[] DifficultyColors = new[]{
		Color.white,
		Color.white,	
		Color.white,
		Color.white,
		Color.white,
		Color.white,
		Color.white,
		Color.white,
		Color.white
	};

	[Range(0f, 0.2f)]
	public float MinShake = 0.01f;
	[Range(0f, 0.2f)]
	public float MaxShake = 0.25f;

	private int prevLevel;
	private TextMesh numberText;
	private Shaker shaker;

	void Start()
	{
		numberText = transform.Find("NumberText").GetComponent<TextMesh>();
		shaker = numberText.GetComponent<Shaker>();

		prevLevel = Level;
	}

	void Update()
	{
		numberText.text = NUMS[Level - 1];
		numberText.color = DifficultyColors[Level - 1];

		if(Level != prevLevel)
		{
			// The shake strength grows along a curve with the level. Level 3 gives t = 0.3^1.7 ≈
			// 0.129 and Lerp(0.01, 0.25, 0.129) ≈ 0.041. Level 9 gives t ≈ 0.836 and a strength of
			// about 0.21.
			shaker.Strength = Mathf.Lerp(MinShake, MaxShake, Mathf.Pow((float)Level * 0.1f, 1.7f));
			shaker.ShakeForFrames(8);
		}
		prevLevel = Level;
	}
}

/*
 * Keeps a gap of PegGapSize deactivated pegs and slides it one peg every 0.3 s toward
 * DesiredGapIndex. StartCoordinating starts that loop and picks a random target. RandomizePegGap
 * can be called again to retarget a moving gap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PegCoordinator : MonoBehaviour
{
	public GameObject[] Pegs;
	[Range(1, 10)]
	public int PegGapSize = 2;
	[Range(0, 20)]
	public int DesiredGapIndex;
	/// <summary>
	/// Starts at -1, so the first step makes the gap visible; with a target of 0, one step brings
	/// it to 0.
	/// </summary>
	int GapIndex = -1;
	readonly WaitForSeconds wfs = new WaitForSeconds(0.3f);

	void Awake()
	{

	}

	public void StartCoordinating()
	{
		StartCoroutine(MovePegGap());
		RandomizePegGap();
	}

	IEnumerator MovePegGap()
	{
		while (true)
		{
			int dir = (DesiredGapIndex - GapIndex).sign();
			if (dir == 0) yield return null;
			else
			{
				GapIndex += dir;
				int size = PegGapSize;
				int index = GapIndex;
				// For example, index 3 with size 2 hides pegs 3 and 4 and shows the rest.
				for (int i = 0; i < Pegs.Length; i++) Pegs[i].SetActive(i < index || i >= index + size);
				yield return wfs;
			}
		}
	}

	public void RandomizePegGap()
	{
		int size = Mathf.Min(PegGapSize, Pegs.Length);
		// With 10 pegs and a size of 2 the target is in 0..8, so the gap always fits inside the
		// array.
		DesiredGapIndex = Mathf.FloorToInt(Random.value * (Pegs.Length - size));
	}
}

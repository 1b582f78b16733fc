/*
 * On wake, writes the score at position Rank of the named highscore ranking into this TextMesh,
 * using the invariant culture so the digits do not depend on locale.
 */
using System.Globalization;
using UnityEngine;

public class SetHighscoreText : MonoBehaviour
{
	public string HighscoreName;
	[Range(0, 5)]
	public int Rank;

	void Awake()
	{
		GetComponent<TextMesh>().text = Manager<HighscoreManager>.Inst.HighscoreRankings.Find(HighscoreName, (r, name) => r.Name == name).Ranks[Rank].ToString(CultureInfo.InvariantCulture);
	}
}

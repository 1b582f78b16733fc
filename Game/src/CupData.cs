/*
 * Serializable data for one cup: its name, its levels with their thumbnails, a results background
 * and victory music.
 */
using UnityEngine;

[System.Serializable]
public class CupData
{
	public string Name;
	public string[] Levels;
	public Sprite[] LevelThumbnails;
	public Sprite ResultsBackground;
	public AudioClip VictoryMusic;
}

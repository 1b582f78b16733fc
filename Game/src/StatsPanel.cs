/*
 * Draws a stats panel. Start caches the child renderers and texts, plus seven speed blocks and
 * seven strength blocks named Block1..Block7. Each frame, Update applies Alpha to all of them,
 * shows the first Speed and Strength blocks, and sets the turbo text.
 */
using UnityEngine;

public class StatsPanel : MonoBehaviour
{
	public const int STAT_BLOCKS = 7;

	[Range(0, 1)]
	public float Alpha;
	[Range(0, STAT_BLOCKS)]
	public int Speed, Strength;
	public string TurboText;

	/// <summary>
	/// The block arrays are sized to STAT_BLOCKS at construction; Start fills them.
	/// </summary>
	SpriteRenderer[] sprites, speedBlocks = new SpriteRenderer[STAT_BLOCKS], strengthBlocks = new SpriteRenderer[STAT_BLOCKS];
	TextMesh[] texts;
	StrokedText[] strokes;
	TextMesh turboText;

	void Start()
	{
		sprites = GetComponentsInChildren<SpriteRenderer>();
		texts = GetComponentsInChildren<TextMesh>();
		strokes = GetComponentsInChildren<StrokedText>();
		for (int i = 0; i < speedBlocks.Length; i++) speedBlocks[i] = transform.Find("Speed/Block" + (i + 1)).GetComponent<SpriteRenderer>();
		for (int i = 0; i < strengthBlocks.Length; i++) strengthBlocks[i] = transform.Find("Strength/Block" + (i + 1)).GetComponent<SpriteRenderer>();
		turboText = transform.Find("Turbo/Text").GetComponent<TextMesh>();
	}

	void Update()
	{
		for (int i = 0; i < sprites.Length; i++) sprites[i].color = sprites[i].color.withAlpha(Alpha);
		for (int i = 0; i < texts.Length; i++) texts[i].color = texts[i].color.withAlpha(Alpha);
		for (int i = 0; i < strokes.Length; i++) strokes[i].StrokeColor = strokes[i].StrokeColor.withAlpha(Alpha);
		// Speed 3 shows blocks 0–2 and hides the other four.
		for (int i = 0; i < speedBlocks.Length; i++) speedBlocks[i].gameObject.SetActive(i < Speed);
		for (int i = 0; i < strengthBlocks.Length; i++) strengthBlocks[i].gameObject.SetActive(i < Strength);
		turboText.text = TurboText;
	}
}

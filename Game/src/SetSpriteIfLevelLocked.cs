/*
 * Shows the lock art for one level option. This item's own Overlay child is refreshed every frame
 * from the level's Locked flag. The shared preview is tinted and given an overlay when a cursor
 * enters.
 */
using UnityEngine;

public class SetSpriteIfLevelLocked : MonoBehaviour
{
	public Color PreviewLockedColor = Color.gray;
	public Sprite LockedOverlaySprite;

	public SpriteRenderer PreviewOverlay;
	public Sprite PreviewOverlayLockedSprite;

	public SpriteRenderer Preview;
	
	private SpriteRenderer overlay;
	private LevelSelect.LevelOptionData data;

	void Start()
	{
		data = FindObjectOfType<LevelSelect>().LevelOptionDatas.Find(d => d.LevelOption == gameObject);
		overlay = transform.Find("Overlay").GetComponent<SpriteRenderer>();
	}

	void OnCursorEnter(Cursor cursor)
	{
		PreviewOverlay.sprite = (data.Locked ? PreviewOverlayLockedSprite : null);
		Preview.color = data.Locked ? PreviewLockedColor : Color.white;
	}

	void Update()
	{
		// This runs every frame, so a level that unlocks during the scene updates without needing
		// another enter.
		overlay.sprite = data.Locked ? LockedOverlaySprite : null;
	}
}

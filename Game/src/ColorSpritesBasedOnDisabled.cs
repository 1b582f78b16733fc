/*
 * Greys out a set of sprites while the sibling CursorTarget is disabled: Awake records each
 * sprite's starting colour, and Update reapplies either that colour or DisabledColor every frame.
 */
using UnityEngine;

public class ColorSpritesBasedOnDisabled : MonoBehaviour {

	[System.Serializable]
	public class SpriteToColor {
		public SpriteRenderer Target;
		/// <summary>
		/// Not serialized, so its value comes only from the colour captured in Awake.
		/// </summary>
		[System.NonSerialized]
		public Color OriginalColor;
		public Color DisabledColor = Color.gray;
	}

	public SpriteToColor[] SpritesToColor;

	private CursorTarget target;
	void Awake() {
		target = GetComponent<CursorTarget>();

		foreach(var s in SpritesToColor) {
			s.OriginalColor = s.Target.color;
		}
	}

	void Update() {
		bool disabled = target.Disabled;

		foreach(var s in SpritesToColor) {
			s.Target.color = disabled ? s.DisabledColor : s.OriginalColor;
		}
	}


}

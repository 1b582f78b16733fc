/*
 * Outlines a TextMesh with eight copies placed around it at the compass offsets. Every frame, in
 * the editor as well, it repositions the copies by StrokeThickness. It also copies the main mesh's
 * text and formatting onto them and tints them StrokeColor.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class StrokedText : MonoBehaviour {
	[Range(0, 5)]
	public float StrokeThickness = 1;
	public Color StrokeColor = Color.white;

	public TextMesh Top;
	public TextMesh TopRight;
	public TextMesh Right;
	public TextMesh BottomRight;
	public TextMesh Bottom;
	public TextMesh BottomLeft;
	public TextMesh Left;
	public TextMesh TopLeft;

	private TextMesh textMesh;
	/// <summary>
	/// Refilled from the eight fields on every Update, so reassigning a field in the inspector
	/// takes effect.
	/// </summary>
	private TextMesh[] strokeMeshes = new TextMesh[8];

	private void Start() {
		// Update dereferences this mesh and all eight stroke fields, so each one must be assigned.
		textMesh = GetComponent<TextMesh>();
	}

	private void Update() {
		// Each copy sits half the thickness out from the center. A thickness of 1 puts Top at 0.5
		// up and TopRight at 0.5, 0.5, and the tiny Z offset separates the copies in depth.
		Top.transform.localPosition = new Vector3(0, StrokeThickness / 2, 0.00001f);
		TopRight.transform.localPosition = new Vector3(StrokeThickness / 2, StrokeThickness / 2, 0.00001f);
		Right.transform.localPosition = new Vector3(StrokeThickness / 2, 0, 0.00001f);
		BottomRight.transform.localPosition = new Vector3(StrokeThickness / 2, -StrokeThickness / 2, 0.00001f);
		Bottom.transform.localPosition = new Vector3(0, -StrokeThickness / 2, 0.00001f);
		BottomLeft.transform.localPosition = new Vector3(-StrokeThickness / 2, -StrokeThickness / 2, 0.00001f);
		Left.transform.localPosition = new Vector3(-StrokeThickness / 2, 0, 0.00001f);
		TopLeft.transform.localPosition = new Vector3(-StrokeThickness / 2, StrokeThickness / 2, 0.00001f);

		strokeMeshes[0] = Top;
		strokeMeshes[1] = TopRight;
		strokeMeshes[2] = Right;
		strokeMeshes[3] = BottomRight;
		strokeMeshes[4] = Bottom;
		strokeMeshes[5] = BottomLeft;
		strokeMeshes[6] = Left;
		strokeMeshes[7] = TopLeft;

		for (var i = 0; i < strokeMeshes.Length; i++) {
			var strokeMesh = strokeMeshes[i];
			strokeMesh.text = textMesh.text;
			strokeMesh.offsetZ = textMesh.offsetZ;
			strokeMesh.characterSize = textMesh.characterSize;
			strokeMesh.lineSpacing = textMesh.lineSpacing;
			strokeMesh.anchor = textMesh.anchor;
			strokeMesh.alignment = textMesh.alignment;
			strokeMesh.tabSize = textMesh.tabSize;
			strokeMesh.fontSize = textMesh.fontSize;
			strokeMesh.fontStyle = textMesh.fontStyle;
			strokeMesh.richText = textMesh.richText;
			strokeMesh.font = textMesh.font;
			// Every setting copied above comes from the main mesh, while the color comes from
			// StrokeColor.
			strokeMesh.color = StrokeColor;
		}
	}
}

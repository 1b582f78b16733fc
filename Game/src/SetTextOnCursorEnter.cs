/*
 * Replaces TargetText's text with TextToSet when a cursor enters; the text is not reset on exit.
 */
using UnityEngine;

public class SetTextOnCursorEnter : MonoBehaviour
{
	public TextMesh TargetText;

	[TextArea]
	public string TextToSet;

	void OnCursorEnter(Cursor cursor)
	{
		TargetText.text = TextToSet;
	}
}

// Stand-in for UnityEngine.UI: texts hold what is set; an input field takes typing while it has focus.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = "";
	}

	public class InputField : MonoBehaviour
	{
		public string text = "";
		public UnityEvent<string> onEndEdit = new UnityEvent<string>();

		public bool isFocused { get; private set; }

		public void Select() { }

		public void ActivateInputField() => isFocused = true;

		// The characters typed into the focused field, then Enter, which ends the edit.
		public void Type(string characters)
		{
			text += characters;
			isFocused = false;
			onEndEdit.Invoke(text);
		}

		void OnDisable() => isFocused = false;
	}
}

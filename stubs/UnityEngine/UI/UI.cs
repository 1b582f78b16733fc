// Stand-in for UnityEngine.UI: texts hold what is set; there is no keyboard focus to give.
namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = "";
	}

	public class InputField : MonoBehaviour
	{
		public void Select() { }

		public void ActivateInputField() { }
	}
}

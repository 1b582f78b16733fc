// Stand-in for UnityEngine: ScriptableObject and TextAsset, data assets.
namespace UnityEngine
{
	public class ScriptableObject : Object { }

	public class TextAsset : Object
	{
		public TextAsset(string text) => this.text = text;
		public string text { get; }
	}
}

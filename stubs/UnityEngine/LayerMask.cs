// Stand-in for UnityEngine: LayerMask; layer names take free user layers (8 and up) as they are first asked for.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
		static readonly System.Collections.Generic.List<string> layers = new System.Collections.Generic.List<string>(names);

		int mask;

		public int value { get => mask; set => mask = value; }

		public static implicit operator int(LayerMask m) => m.mask;
		public static implicit operator LayerMask(int i) => new LayerMask { mask = i };

		// Stand-in only: a layer the project's settings name (as Unity's tag manager holds them), before it is asked for.
		public static void SetLayerName(int layer, string layerName)
		{
			while (layers.Count <= layer) layers.Add(null);
			layers[layer] = layerName;
		}

		public static int NameToLayer(string layerName)
		{
			if (!layers.Contains(layerName)) layers.Add(layerName);
			return layers.IndexOf(layerName);
		}
	}
}

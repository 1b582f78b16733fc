// Stand-in for UnityEngine rendering: renderers, materials, meshes, text meshes and cameras hold what is set; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object { }

	public class Texture2D : Texture { }

	public class Shader : Object { }

	public class Font : Object { }

	public class Sprite : Object
	{
		public Texture2D texture;
	}

	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void SetColor(string name, Color value) => values[name] = value;
		public void SetFloat(string name, float value) => values[name] = value;
		public void SetVector(string name, Vector4 value) => values[name] = value;
		public void SetTexture(string name, Texture value) => values[name] = value;
	}

	public class Material : Object
	{
		public Shader shader;
		readonly MaterialPropertyBlock values = new MaterialPropertyBlock();

		public Material(Shader shader) => this.shader = shader;

		public Material(Material source) : this(source.shader)
		{
			name = source.name;
			foreach (var v in source.values.values) values.values[v.Key] = v.Value;
		}

		public void SetColor(string name, Color value) => values.SetColor(name, value);
		public void SetFloat(string name, float value) => values.SetFloat(name, value);
		public void SetVector(string name, Vector4 value) => values.SetVector(name, value);
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		MaterialPropertyBlock block;

		public void GetPropertyBlock(MaterialPropertyBlock into)
		{
			into.values.Clear();
			if (block != null) foreach (var v in block.values) into.values[v.Key] = v.Value;
		}

		public void SetPropertyBlock(MaterialPropertyBlock from)
		{
			block = from == null ? null : new MaterialPropertyBlock();
			if (block != null) foreach (var v in from.values) block.values[v.Key] = v.Value;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		static readonly Material spritesDefault = new Material((Shader)null) { name = "Sprites-Default" };
		public Sprite sprite;
		public Color color = Color.white;
		public Vector2 size = Vector2.one;

		public SpriteRenderer() => sharedMaterial = spritesDefault;
	}

	public class Mesh : Object
	{
		/// <summary>
		/// These are plain fields, so changing an element of the array changes the mesh at once. In
		/// Unity the vertices, uv and triangles getters return copies, which change nothing until
		/// they are assigned back.
		/// </summary>
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		// Nothing is drawn, so no bounds are kept.
		public void RecalculateBounds() { }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum TextAlignment { Left, Center, Right }

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public float offsetZ, characterSize = 1, lineSpacing = 1, tabSize = 4;
		public int fontSize;
		public FontStyle fontStyle;
		public bool richText = true;
		public Font font;
	}

	// An orthographic camera looking down +z without rotation.
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;

		public static Camera main
		{
			get
			{
				foreach (var c in FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			var d = p - transform.position;
			var h = 2 * orthographicSize;
			return new Vector3(d.x / (h * Screen.width / Screen.height) + 0.5f, d.y / h + 0.5f, d.z);
		}
	}

	public static class Cursor
	{
		public static bool visible = true;
	}
}

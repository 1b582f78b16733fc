using UnityEngine;

/// <summary>
/// A colour as hue, saturation and brightness (each 0 to 1) and alpha.
/// </summary>
[System.Serializable]
public struct HSBColor
{
	public float h, s, b, a;

	public HSBColor(float h, float s, float b, float a = 1f)
	{
		this.h = h;
		this.s = s;
		this.b = b;
		this.a = a;
	}

	public Color ToColor()
	{
		// The hue picks one of six sectors of the colour wheel; f is the place within it.
		float sector = (h - Mathf.FloorToInt(h)) * 6f;
		int i = Mathf.FloorToInt(sector);
		float f = sector - i;
		float p = b * (1 - s), q = b * (1 - s * f), t = b * (1 - s * (1 - f));
		switch (i % 6)
		{
			case 0: return new Color(b, t, p, a);
			case 1: return new Color(q, b, p, a);
			case 2: return new Color(p, b, t, a);
			case 3: return new Color(p, q, b, a);
			case 4: return new Color(t, p, b, a);
			default: return new Color(b, p, q, a);
		}
	}
}

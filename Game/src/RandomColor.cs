/*
 * Tints the object's sprite once on Awake with a random hue at the configured saturation and
 * brightness.
 */
using UnityEngine;

public class RandomColor : MonoBehaviour
{
    public float Saturation = 1f;
    public float Brightness = 1f;

    private void Awake()
    {
        GetComponent<SpriteRenderer>().color = new HSBColor(Random.value, Saturation, Brightness).ToColor();
    }
}

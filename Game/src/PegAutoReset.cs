/*
 * Reloads a peg a set time after it breaks. The timer counts down only while the peg is not
 * invincible and at zero health; any other state refills it to ResetTime.
 */
using UnityEngine;

[RequireComponent(typeof(PegLoader))]
public class PegAutoReset : MonoBehaviour
{
    /// <summary>
    /// Starts at 0, so a peg already broken on the first frame reloads at once.
    /// </summary>
    private float resetTime;
    private PegLoader pegLoader;

    [Range(0f, 30f)]
    public float ResetTime = 6f;

    private void Start()
    {
        pegLoader = GetComponent<PegLoader>();
    }

    private void Update()
    {
        if (!pegLoader.peg.Invincible && pegLoader.peg.CurrentHealth == 0)
        {
            resetTime -= Time.deltaTime;
            if (resetTime <= 0f)
            {
                pegLoader.PegReload();
                resetTime = ResetTime;
            }
        }
        else
        {
            resetTime = ResetTime;
        }
    }
}

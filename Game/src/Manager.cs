using UnityEngine;

/// <summary>
/// Base of the scene's single managers. Inst finds the live instance on first use, and again once
/// the old one is destroyed (a destroyed object compares equal to null), e.g. after a scene change.
/// </summary>
public class Manager<T> : MonoBehaviour where T : MonoBehaviour
{
	static T inst;

	public static T Inst
	{
		get
		{
			if (inst == null) inst = FindObjectOfType<T>();
			return inst;
		}
	}
}

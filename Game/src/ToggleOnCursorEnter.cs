/*
 * Shows or hides Target when a cursor enters or leaves, according to four flags. By default it
 * shows on enter and hides on exit.
 */
using UnityEngine;

public class ToggleOnCursorEnter : MonoBehaviour
{
	public GameObject Target;
	public bool EnableOnEnter = true;
	public bool DisableOnExit = true;
	public bool DisableOnEnter;
	public bool EnableOnExit;

	void Start()
	{
	}

	void OnCursorEnter(Cursor cursor)
	{
		// Disable is applied before enable, so if both enter flags are set Target ends up active.
		// The exit pair works the same way.
		if(DisableOnEnter)
		{
			Target.SetActive(false);
		}
		if(EnableOnEnter)
		{
			Target.SetActive(true);
		}
	}

	void OnCursorExit(Cursor cursor)
	{
		if(DisableOnExit)
		{
			Target.SetActive(false);
		}
		if(EnableOnExit)
		{
			Target.SetActive(true);
		}
	}
}

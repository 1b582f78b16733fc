/*
 * Gives the sibling InputField keyboard focus every time this object becomes enabled, so the
 * player can start typing at once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class FocusOnEnable : MonoBehaviour
{
	private InputField input;

	void Awake()
	{
		input = GetComponent<InputField>();
	}

	void OnEnable()
	{
		input.Select();
		input.ActivateInputField();
	}
}

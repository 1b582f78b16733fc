/*
 * Action1 starts a timer. After Delay seconds it joins player 1 on the character select screen
 * with InControl's currently active device. Both are looked up only when the delay ends.
 */
using System;
using UnityEngine;
using InControl;

public class JoinPlayer1OnCursorAction : MonoBehaviour
{
	[Range(0, 2)]
	public float Delay = 1f;

	void OnCursorInputAction1()
	{
		Manager<EventManager>.Inst.Delay(
			()=>FindObjectOfType<CharacterSelect>().JoinPlayer(1, InputManager.ActiveDevice),
			Delay
		);
	}
}

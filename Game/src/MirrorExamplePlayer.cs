using UnityEngine;
using Mirror;
using DraraNor;
using DraraNor.Mirror;

public class MirrorExamplePlayer : NetworkBehaviour
{
	//Note that you don't need to do anything with the NobleNetworkManager here, the ExampleMirrorNobleNetworkLobbyManager sets it up for us

	private void Update()
	{
		//If this is the Player, we control it
		if (!isLocalPlayer)
		{
			// Only the owning client's copy reads the keyboard. Every other copy returns here.
			return;
		}

		// The else-if chain allows one direction at a time, with Up winning, so there are no
		// diagonals. Speed is 5 units per second.
		Vector3 movement = Vector3.zero;

		//Get our directional input
		if (Input.GetKey(KeyCode.UpArrow))
		{
			movement = Vector3.up;
		}
		else if (Input.GetKey(KeyCode.DownArrow))
		{
			movement = Vector3.down;
		}
		else if (Input.GetKey(KeyCode.LeftArrow))
		{
			movement = Vector3.left;
		}
		else if (Input.GetKey(KeyCode.RightArrow))
		{
			movement = Vector3.right;
		}

		//Move our player
		transform.position += movement * Time.deltaTime * 5.0f;
	}

	//This function never gets called, it is here because NetworkBehaviour doesn't compile if you dont have it even if Mirror is processed before May 2019.
	void MirrorProcessed() { }
}

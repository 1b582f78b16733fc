using Mirror;
using UnityEngine;

/// <summary>
/// Commands any peer sends about this puck.
/// </summary>
public class BallCommands : NetworkBehaviour
{
	private Ball ball;

	private void Awake()
	{
		ball = GetComponent<Ball>();
	}

	/// <summary>
	/// Ends the soul strike on every peer and leaves the spirit where it last stood, so its outro
	/// plays there rather than on the puck.
	/// </summary>
	[Command]
	public void CmdDisableSoulStrikeOnSpirit(Vector3 position, float rotation)
	{
		RpcDisableSoulStrikeOnSpirit(position, rotation);
	}

	[ClientRpc]
	public void RpcDisableSoulStrikeOnSpirit(Vector3 position, float rotation)
	{
		var spirit = ball.SoulStrikeSpirit;
		spirit.SoulStrikeActive = false;
		spirit.transform.position = position;
		spirit.transform.rotation = Quaternion.Euler(0, 0, rotation);
	}
}

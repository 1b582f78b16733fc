using Mirror;
using UnityEngine;

/// <summary>
/// A goal mouth: its trigger reports each puck that can still score, on the server only.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class Goal : MonoBehaviour
{
	[Range(1, 4)]
	public int GoalId = 1;

	private void OnTriggerEnter2D(Collider2D other)
	{
		var ball = other.GetComponent<Ball>();
		if (ball && ball.CanMakeGoal && NetworkServer.active)
		{
			ScoreManager.Inst.ReportGoal(GoalId, ball);
		}
	}

	/// <summary>
	/// Closes an eliminated goal: the mouth turns solid, so pucks bounce off it.
	/// </summary>
	public void BlockOff()
	{
		GetComponent<Collider2D>().isTrigger = false;
	}
}

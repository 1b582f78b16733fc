/*
 * Describes AI behaviours as data. Each State pairs a precondition with an act function, both
 * taking world data, config and a player id, plus a priority, cooldown and duration. The static
 * instances are the available behaviours: when a precondition holds, GetAct returns an Act to
 * move, swing or curve the puck. Helper functions find the nearest ball, a ball whose path reaches
 * the player's own defense zone, or the ball steered by the player's input device. Every physics
 * query writes into the shared HITS buffer, so each cast's hits are read fully before the next
 * cast.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace AI
{
	[DebuggerDisplay("{Description}")]
	public class State
	{
		public string Description;
		public Priority Priority;
		public PreconditionFunc Precondition;
		public ActFunc GetAct;
		public float Cooldown;
		public float Duration;

		private const int AI_LAYERMASK = 1 << 0 | 1 << 28; //Default & AI
		private static readonly ContactFilter2D AI_CONTACTFILTER = new ContactFilter2D
		{
			layerMask = AI_LAYERMASK,
			useLayerMask = true,
		};

		/// <summary>
		/// Used by the curve casts, so walls on layers 8 to 10 count as obstacles there but not in
		/// the defense-zone raycast.
		/// </summary>
		private const int ALL_OBSTACLES_LAYERMASK = 1 << 0 | 1 << 8 | 1 << 9 | 1 << 10 | 1 << 28; //Default, Top, Right, Bottom & Ai
		private static readonly ContactFilter2D ALL_OBSTACLES_CONTACTFILTER = new ContactFilter2D
		{
			layerMask = ALL_OBSTACLES_LAYERMASK,
			useLayerMask = true,
		};

		/// <summary>
		/// Caps each cast at 100 reported hits, and is overwritten by every cast.
		/// </summary>
		private static readonly RaycastHit2D[] HITS = new RaycastHit2D[100];

		/// <summary>
		/// Also serves as the step between intercept candidates in INTERCEPT_PUCK_TOWARDS_GOAL.
		/// </summary>
		private const float BALL_RADIUS = .5f;


		#region default state
		/// <summary>
		/// Its precondition always holds, so this Default-priority state is the fallback; it moves
		/// in a zero direction.
		/// </summary>
		public static readonly State STAND_STILL = new State
		{
			Description = "Stand still",
			Priority = Priority.Default,
			Precondition = (data, config, p) => true,
			GetAct = (data, config, p) => new Act{ Type = ActType.MoveDir, VectorData = Vector2.zero },
		};
		/// <summary>
		/// Same instance as STAND_STILL, not a copy.
		/// </summary>
		public static readonly State DEFAULT = STAND_STILL;
		#endregion

		#region normal states
		/// <summary>
		/// With no balls the nearest distance is infinity, so this never fires. Otherwise it
		/// targets the nearest ball's current position.
		/// </summary>
		public static readonly State MOVE_TO_NEAREST_PUCK = new State
		{
			Description = "Move to nearest puck for offense",
			Priority = Priority.Medium,
			Precondition = (data, config, p) => getNearestBallDistance(data.Balls, data.Players.Find(p).transform.position) <= config.PuckOffenseDistance,
			GetAct = (data, config, p) => new Act { Type = ActType.MoveTo, VectorData = getNearestBall(data.Balls, data.Players.Find(p).transform.position).transform.position },
			Duration = .5f,
		};
		/// <summary>
		/// Requires a defense zone for the player's goal and no ball within PuckOffenseDistance, so
		/// for the same data it cannot hold together with MOVE_TO_NEAREST_PUCK.
		/// </summary>
		public static readonly State MOVE_TO_DEFEND_GOAL = new State
		{
			Description = "Move to defend goal area",
			Priority = Priority.Medium,
			Precondition = (data, config, p) => data.GoalDefenseZones.Any(Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId(), (z, g) => z.IsForGoal(g))
			                                    && getNearestBallDistance(data.Balls, data.Players.Find(p).transform.position) > config.PuckOffenseDistance,
			GetAct = (data, config, p) => new Act { Type = ActType.MoveTo, VectorData = data.GoalDefenseZones.RandomWhere(Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId(), (z, g) => z.IsForGoal(g)).GetRandomPoint(), },
			Cooldown = .7f,
			Duration = .7f,
		};

		/// <summary>
		/// Needs a racket that can swing, is charging or can chain a swing, an attack zone for the
		/// player's goal, and a ball within MinSwingDistance. The swing aims at a random point in a
		/// matching attack zone.
		/// </summary>
		public static readonly State HIT_TO_ATTACK_ZONE = new State
		{
			Description = "Hit puck towards a random attack zone",
			Priority = Priority.OMG,
			Precondition = (data, config, p) => (data.Players.Find(p).ChargeRacket.CanSwing || data.Players.Find(p).ChargeRacket.Charging || data.Players.Find(p).ChargeRacket.CanChainSwing)
				&& data.AttackZones.Any(Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId(), (z, g) => z.IsForGoal(g))
				&& getNearestBallDistance(data.Balls, data.Players.Find(p).transform.position) <= config.MinSwingDistance,
			GetAct = (data, config, p) => new Act { Type = ActType.SwingTo, VectorData = data.AttackZones.RandomWhere(Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId(), (z, g) => z.IsForGoal(g)).GetRandomPoint(), },
			Cooldown = 0,
		};

		public static readonly State INTERCEPT_PUCK_TOWARDS_GOAL = new State
		{
			Description = "Intercept puck which is going towards your goal",
			Priority = Priority.High,
			Precondition = (data, config, p) => getBallHeadingTowardDefenseZone(data, Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId()) != null,
			GetAct = (data, config, p) =>
			{
				// If the heading ball is gone by the time the act runs, the player's own position
				// is the target.
				var target = (Vector2)data.Players.Find(p).transform.position;
				var redBallTowardsGoal = getBallHeadingTowardDefenseZone(data, Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId());
				if (redBallTowardsGoal != null)
				{
					var ballPosition = redBallTowardsGoal.Rigidbody.position;
					var ballDirection = redBallTowardsGoal.Rigidbody.velocity.normalized;
					var playerPos = data.Players.Find(p).transform.position.to2();
					float playerSpeed = data.Players.Find(p).Speed;
					float minTime = float.PositiveInfinity;
					// Tries 10 points along the ball's path, 0 to 4.5 units ahead. The speed is
					// the same for every candidate, so the point nearest the player wins. For a
					// ball at (0,0) moving +x and a player at (3,1), the target is (3,0). If the
					// speed is 0, every time is infinite and the target stays at the player.
					for (int i = 0; i < 10; i++)
					{
						var possibleIntercept = ballPosition + ballDirection * BALL_RADIUS * i;
						var distanceToPlayer = (possibleIntercept - playerPos).magnitude;
						float timeToReach = distanceToPlayer / playerSpeed;
						if (timeToReach < minTime)
						{
							target = possibleIntercept;
							minTime = timeToReach;
						}
					}
				}

				return new Act { Type = ActType.MoveTo, VectorData = target };
			},
		};

		public static readonly State CURVE_TO_GOAL_ZONE = new State
		{
			Description = "Curve influenced puck around obstacles to enemy goal",
			Priority = Priority.Critical,
			Precondition = (data, config, p) =>
			{
				// Fires only when this player's device steers a ball and a cast along its velocity
				// meets a solid obstacle. Teammates, the ball itself, AI zones and teleporters are
				// ignored.
				var ball = getInfluencedBall(data, Manager<PlayerManager>.Inst[p].InputDevice);
				if (ball)
				{
					int count = Physics2D.CircleCast(ball.Rigidbody.position, BALL_RADIUS, ball.Rigidbody.velocity, ALL_OBSTACLES_CONTACTFILTER, HITS, 100f);
					for (int i = 0; i < count; i++)
					{
						var hit2d = HITS[i];
						var player = hit2d.collider.GetComponent<Player>();
						if (player && Manager<PlayerManager>.Inst[player.Id].GoalSlot.getGoalId() == Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId())
						{
							continue;
						}

						if (hit2d.collider.gameObject != ball.gameObject
						    && !hit2d.collider.GetComponent<AIZone>()
						    && !hit2d.collider.GetComponent<Teleporter>())
						{
							return true;
						}
					}
				}

				return false;
			},
			GetAct = (data, config, p) =>
			{
				var ball = getInfluencedBall(data, Manager<PlayerManager>.Inst[p].InputDevice);
				var target = Vector2.zero;
				var min = float.PositiveInfinity;
				var ballDirection = ball.Rigidbody.velocity.normalized;
				for (int j = 0; j < 36; j++)
				{
					// Angles fan out on alternating sides in 10° steps: 0, 0, 10, -10, 20 … -170.
					float angle = (j % 2 == 0 ? 1 : -1) * (j / 2) * 10;
					var direction = ballDirection.Rotate(angle);
					int count = Physics2D.CircleCast(ball.Rigidbody.position, BALL_RADIUS, direction, ALL_OBSTACLES_CONTACTFILTER, HITS, 100f);
					for (int i = 0; i < count; i++)
					{
						var hit2d = HITS[i];
						var player = hit2d.collider.GetComponent<Player>();
						// An opposing player or another solid collider in this direction stops
						// scanning it.
						if (player && Manager<PlayerManager>.Inst[player.Id].GoalSlot.getGoalId() != Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId())
						{
							break;
						}

						if (hit2d.collider.gameObject != ball.gameObject
						    && !hit2d.collider.GetComponent<AIZone>()
						    && !hit2d.collider.GetComponent<Teleporter>())
						{
							break;
						}
						
						foreach (var defenseZone in data.PuckDefenseZones)
						{
							if (defenseZone.IsForGoal(Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId()))
							{
								continue;
							}

							// A hit on a defense zone that is not for this player's goal gives a
							// unit direction toward the hit point.
							if (defenseZone.Collider == hit2d.collider)
							{
								min = (hit2d.point - ball.transform.position.to2()).magnitude;
								target = (hit2d.point - ball.transform.position.to2()).normalized;
							}
						}
					}

					// The first direction that reaches an enemy defense zone ends the search.
					if (min != float.PositiveInfinity) break;
				}

				// Otherwise it aims straight at the nearest attack zone for the player's goal.
				// With none, the direction stays zero.
				if (min == float.PositiveInfinity)
				{
					foreach (var attackZone in data.AttackZones)
					{
						if (attackZone.IsForGoal(Manager<PlayerManager>.Inst[p].GoalSlot.getGoalId()))
						{
							float distance = (attackZone.transform.position.to2() - ball.transform.position.to2()).magnitude;
							if (distance < min)
							{
								min = distance;
								target = (attackZone.transform.position.to2() - ball.transform.position.to2()).normalized;
							}
						}
					}
				}

				return new Act { Type = ActType.CurveDir, VectorData = target };
			},
			Duration = 1,
		};
		#endregion

		#region act funcs
		/// <summary>
		/// Linear scan: returns null for an empty list, and on ties keeps the earlier ball.
		/// </summary>
		private static Ball getNearestBall(List<Ball> balls, Vector2 position)
		{
			Ball target = null;
			float minDistance = float.PositiveInfinity;
			foreach (var ball in balls)
			{
				var distance = (position - ball.transform.position.to2()).magnitude;
				if (distance < minDistance)
				{
					minDistance = distance;
					target = ball;
				}
			}

			return target;
		}

		/// <summary>
		/// Returns the zero vector when there is no ball.
		/// </summary>
		private static Vector2 getNearestBallVector(List<Ball> balls, Vector2 position)
		{
			Ball target = getNearestBall(balls, position);
			if (!target)
			{
				return Vector2.zero;
			}

			return target.transform.position.to2() - position;
		}

		/// <summary>
		/// Returns infinity when there is no ball, so "within distance" checks fail.
		/// </summary>
		private static float getNearestBallDistance(List<Ball> balls, Vector2 position)
		{
			Ball target = getNearestBall(balls, position);
			if (!target)
			{
				return float.PositiveInfinity;
			}

			return (target.transform.position.to2() - position).magnitude;
		}

		private static Ball getBallHeadingTowardDefenseZone(WorldData data, int goal)
		{
			foreach (var ball in data.Balls)
			{
				// Casts along each ball's velocity for up to 100 units. A Default-layer hit ends
				// that ball's check, since it blocks the path before any zone.
				int count = Physics2D.Raycast(ball.Rigidbody.position, ball.Rigidbody.velocity, AI_CONTACTFILTER, HITS, 100f);
				for (int i = 0; i < count; i++)
				{
					var hit = HITS[i];
					if (hit.collider.gameObject.layer == 0)
					{
						break;
					}
					foreach (var defenseZone in data.PuckDefenseZones)
					{
						if (defenseZone.IsForGoal(goal) && defenseZone.Collider == hit.collider)
						{
							return ball;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first ball whose InfluencingInput equals the device, or null.
		/// </summary>
		private static Ball getInfluencedBall(WorldData data, InControl.InputDevice device)
		{
			foreach (var ball in data.Balls)
			{
				if (ball.InfluencingInput == device)
				{
					return ball;
				}
			}

			return null;
		}
		#endregion

		public delegate bool PreconditionFunc(WorldData worldData, Config config, int playerId);
		public delegate Act ActFunc(WorldData worldData, Config config, int playerId);
	}
}

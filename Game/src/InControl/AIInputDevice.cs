/*
 * Lets the computer drive a player's virtual gamepad, in one of two modes picked at random over
 * time. Outside random mode, the CalculateActions coroutine asks the player's action engine for an
 * act on each fixed step and turns it into a stick direction and two button flags. In random mode,
 * Update rerolls those same fields on a short timer. Either way, Update pushes the fields into the
 * controls each tick and Commit finalizes them. The coroutine must be started by its owner, and it
 * only acts while Enabled is set and a CurrentPlayer is assigned.
 */
using UnityEngine;
using System.Collections;
using InControl;
namespace InControl
{
	
	[System.Serializable]
	public class AIInputDevice : InputDevice {
		
		public bool Enabled;
		public bool UseRandom;
		
		private float randomnessCheckTime;
		[Range(0, 1)] 
		public float TimeToNextRandomization;
		private Vector2 currentDirection;
		private bool currentAction;
		private bool currentAction2;
		
		public int NavTickInterval;
		public int NavTick;
		
		private InputControl ActionControl;
		private InputControl Action2Control;
		private InputControl StartControl;
		private InputControl MoveLControl;
		private InputControl MoveRControl;
		private InputControl MoveUControl;
		private InputControl MoveDControl;
		[Range(0, 1)]
		public float RandomnessChance = 0.35f;
		[Range(0, 5)]
		public float RandomnessCheckInterval = 0.25f;

		public AIInputDevice( string name )
			: base( name ) {
			ActionControl   = AddControl(InputControlType.Action1,       "Action AI");
			Action2Control  = AddControl(InputControlType.Action2,       "Back AI");
			StartControl    = AddControl(InputControlType.Start,         "Start AI");
			MoveLControl    = AddControl(InputControlType.LeftStickLeft, "Left Stick Left AI");
			MoveRControl    = AddControl(InputControlType.LeftStickRight, "Left Stick Right AI");
			MoveUControl    = AddControl(InputControlType.LeftStickUp,    "Left Stick Up AI");
			MoveDControl    = AddControl(InputControlType.LeftStickDown,  "Left Stick Down AI");
			new []{MoveLControl, MoveRControl, MoveUControl, MoveDControl}.ForEach(control => control.Raw = false);
		}

		public Player CurrentPlayer;
		private AI.Act previousAct;
		/// <summary>
		/// Runs forever, yielding once per fixed update. During a swing the loop is held until the
		/// swing ends, so no new act is fetched meanwhile.
		/// </summary>
		public IEnumerator CalculateActions() {
			while(true) {
				if (this.Enabled && this.CurrentPlayer && this.UseRandom == false) {
					// With an interval of 3, NavTick runs 1, 2, 0, so MoveTo recomputes its path
					// every third step. The interval must be positive, because zero throws on the
					// integer modulo.
					this.NavTick = (NavTick + 1) % NavTickInterval;
					var act = this.CurrentPlayer.GetComponent<AI.ActionEngine>().GetAct(Manager<AIManager>.Inst.WorldData, Manager<AIManager>.Inst.Config, this.CurrentPlayer.Id);
					switch (act.Type) {
						case AI.ActType.MoveTo:
							// Between recomputations the previous direction is kept.
							if (this.NavTick == 0) {
								this.currentDirection = Navigation.GetDir(
									this.CurrentPlayer.Collider.gameObject,
									this.CurrentPlayer.transform.position,
									act.VectorData,
									this.CurrentPlayer.Collider.size * 0.95f,
									minDistanceToTarget: 0.25f,
									positionRandomness: 0.5f);
							}
							this.currentAction = false;
							this.currentAction2 = false;
							break;

						case AI.ActType.MoveDir:
							this.currentDirection = act.VectorData.normalized;
							this.currentAction = false;
							this.currentAction2 = false;
							break;

						case AI.ActType.SwingTo:
						case AI.ActType.SwingDir:
							// SwingDir carries a direction, while SwingTo carries a world position
							// that is turned into an offset from the player.
							var vectorToTarget = act.Type == AI.ActType.SwingDir 
								? act.VectorData
								: act.VectorData - ((Vector2)this.CurrentPlayer.transform.position);
							var angleToTarget = vectorToTarget.normalized.angleDeg();
							// Shifts the aim by up to half the variance either way: a variance of
							// 20 gives -10 to +10 degrees.
							angleToTarget += Manager<AIManager>.Inst.Config.SwingAngleVariance * (Random.value - 0.5f);
							this.currentDirection = angleToTarget.toVectorDeg();
							// Action is pressed for one fixed step and then released. One more
							// step passes before ChargeRacket.Swinging is polled.
							currentAction = true;
							currentAction2 = false;
							yield return waitForFixedUpdate;
							currentAction = false;
							yield return waitForFixedUpdate;
							while (CurrentPlayer.ChargeRacket.Swinging) {
								yield return waitForFixedUpdate;
							}
							break;
							
						case AI.ActType.CurveDir:
							this.currentAction = true;
							this.currentAction2 = false;
							// Unlike MoveDir, this vector is not normalized.
							this.currentDirection = act.VectorData;
							break;
						
						case AI.ActType.None:
							break;
					}
					this.previousAct = act;
				}
				yield return waitForFixedUpdate;
			}
		}
		
		private static readonly WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
		private static readonly WaitForSeconds      sec = new WaitForSeconds(1f);

		public override void Update( ulong updateTick, float deltaTime ) {
			if (Enabled == false) { 
				return;
			}

			// Rerolls UseRandom every RandomnessCheckInterval seconds. With the defaults of 0.35
			// and 0.25, random mode is on with 35% chance about four times a second.
			this.randomnessCheckTime -= deltaTime;
			if (this.randomnessCheckTime <= 0) {
				this.UseRandom = Random.value < this.RandomnessChance;
				this.randomnessCheckTime = RandomnessCheckInterval;
			}
				
			// Counts down even outside random mode, so the timer is often already negative on
			// entering it, and a fresh input is drawn at once.
			this.TimeToNextRandomization -= deltaTime;
			if (UseRandom) {
				if (TimeToNextRandomization < 0) {
					var balls = Manager<AIManager>.Inst.WorldData.Balls;
					if (CurrentPlayer != null && balls.Count > 0) {
						// Starts at infinity so that the first ball always wins. Because of <=, a
						// later ball at equal distance replaces an earlier one.
						var closestBallPosition = Vector2.one * float.PositiveInfinity;
						foreach (var ball in balls) {
							if ((ball.transform.position.to2() - CurrentPlayer.transform.position.to2()).sqrMagnitude <= 
								(closestBallPosition - CurrentPlayer.transform.position.to2()).sqrMagnitude) {
								closestBallPosition = ball.transform.position;
							}
						}
						var vectorToBall = (closestBallPosition - (Vector2) CurrentPlayer.transform.position);
						// Points at the nearest ball, turned by -45 to +45 degrees.
						this.currentDirection = vectorToBall.normalized.Rotate((Random.value - 0.5f) * 90);
					} else {
						currentDirection = Random.insideUnitCircle.normalized;
					}
					// Action is held half the time and Action2 four times in five. The next reroll
					// comes after 0.1 to 0.8 seconds.
					currentAction  = Random.value >= 0.5f;
					currentAction2 = Random.value >= 0.2f;
					TimeToNextRandomization = Random.value * 0.7f + 0.1f;
				}
				// Splits the direction into four non-negative half-axes: (0.6, -0.8) gives Right
				// 0.6, Down 0.8, and zero for Left and Up.
				MoveLControl.UpdateWithValue(Mathf.Max(-currentDirection.x, 0), updateTick, deltaTime);
				MoveRControl.UpdateWithValue(Mathf.Max( currentDirection.x, 0), updateTick, deltaTime);
				MoveUControl.UpdateWithValue(Mathf.Max( currentDirection.y, 0), updateTick, deltaTime);
				MoveDControl.UpdateWithValue(Mathf.Max(-currentDirection.y, 0), updateTick, deltaTime);
				ActionControl.UpdateWithState(currentAction, updateTick, deltaTime);
				Action2Control.UpdateWithState(currentAction2, updateTick, deltaTime);
			} else {
				MoveLControl.UpdateWithValue(Mathf.Max(-currentDirection.x, 0), updateTick, deltaTime);
				MoveRControl.UpdateWithValue(Mathf.Max( currentDirection.x, 0), updateTick, deltaTime);
				MoveUControl.UpdateWithValue(Mathf.Max( currentDirection.y, 0), updateTick, deltaTime);
				MoveDControl.UpdateWithValue(Mathf.Max(-currentDirection.y, 0), updateTick, deltaTime);
				ActionControl.UpdateWithState(currentAction, updateTick, deltaTime);
				Action2Control.UpdateWithState(currentAction2, updateTick, deltaTime);
			}
		}
		
		/// <summary>
		/// Stick and d-pad processing runs before each driven control commits its value for this
		/// tick.
		/// </summary>
		public override void Commit(ulong updateTick, float deltaTime) {
			if (Enabled == false) { 
				return;
			}
			ProcessLeftStick(updateTick, deltaTime);
			ProcessRightStick(updateTick, deltaTime);
			ProcessDPad(updateTick, deltaTime);
			MoveLControl.Commit();
			MoveRControl.Commit();
			MoveUControl.Commit();
			MoveDControl.Commit();
			ActionControl.Commit();
			Action2Control.Commit();
		}
	}
}

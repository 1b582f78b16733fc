/*
 * Moves a menu cursor along the Up, Down, Left and Right links between CursorTarget objects and
 * delivers input to them. Each Update reads one device, sends an OnCursorInput message to the
 * current target and raises OnCursorInput, then follows a link, skipping unusable pass-through
 * targets. If the target changed, it sends OnCursorExit and OnCursorEnter and raises OnCursorMove.
 * Copies of the flags and target from the previous frame are compared against the current ones.
 */
using System;
using InControl;
using UnityEngine;

public class Cursor : MonoBehaviour {

	public CursorTarget CurrentTarget;
	private CursorTarget previousTarget;

	[Range(0, 4)]
	public int PlayerId; // 0 is global, uses active device
	public InputDevice InputDevice;

	public bool IgnoreMovement; // cursor won't move
	private bool previousIgnoreMovement;
	public bool IgnoreMovementEvents; // events won't fire
	private bool previousIgnoreMovementEvents;
	public bool IgnoreActionEvents; // events won't fire
	private bool previousIgnoreActionEvents;
	/// <summary>
	/// True only when both IgnoreMovement and IgnoreActionEvents are set; IgnoreMovementEvents is
	/// left out of both the getter and the setter.
	/// </summary>
	public bool IgnoreAllInput {
		get { return IgnoreMovement && IgnoreActionEvents; }
		set { IgnoreMovement = IgnoreActionEvents = value; }
	}

	public bool IgnoreInputWhenLoading;

	private PlayerManager playerManager;


	[Range(0, 100)]
	public int PassThroughLimit = 5; // if cursor reaches a row of all disabled cursor targets, keep going

	public event Action<Cursor, CursorTarget, CursorTarget> OnCursorMove = (a,b,c) => { };
	public event Action<Cursor, CursorInput> OnCursorInput = (a,b) => { };

	private void Start() {
		playerManager = Manager<PlayerManager>.Inst;
		// A cursor needs a starting target; without one it disables itself, so its Update never
		// runs.
		if(CurrentTarget == null) {
			Debug.LogError("Cursor must have an initial CurrentTarget set!");
			enabled = false;
		}
	}

	private void Update() {

		if(IgnoreInputWhenLoading && Manager<LevelManager>.Inst.IsLoading) {
			return;
		}

		// Players 1–4 take their device from PlayerManager every frame; player 0 follows
		// InControl's active device.
		if(PlayerId >= 1 && PlayerId <= 4) {
			InputDevice = playerManager[PlayerId].InputDevice;

		} else {
			InputDevice = InputManager.ActiveDevice;
		}

		Direction presses = InputDevice.dominantWasPressedDirection();


		#region Input Events

		// Each check also needs the previous frame's flag to be clear, so input in the frame where
		// a flag is cleared is still ignored and handling resumes one frame later.
		if(!IgnoreMovementEvents && !previousIgnoreMovementEvents) {
			// Direction messages go to the target held before moving, because the movement step
			// runs afterwards.
			switch(presses) {
			case Direction.Up:
				CurrentTarget.SendMessage("OnCursorInputUp", this, SendMessageOptions.DontRequireReceiver);
				OnCursorInput(this, CursorInput.Up);
				break;

			case Direction.Down:
				CurrentTarget.SendMessage("OnCursorInputDown", this, SendMessageOptions.DontRequireReceiver);
				OnCursorInput(this, CursorInput.Down);
				break;

			case Direction.Left:
				CurrentTarget.SendMessage("OnCursorInputLeft", this, SendMessageOptions.DontRequireReceiver);
				OnCursorInput(this, CursorInput.Left);
				break;

			case Direction.Right:
				CurrentTarget.SendMessage("OnCursorInputRight", this, SendMessageOptions.DontRequireReceiver);
				OnCursorInput(this, CursorInput.Right);
				break;
			}
		}

		if(!IgnoreActionEvents && !previousIgnoreActionEvents) {
			// A disabled target gets no action input; action buttons pressed in the same frame are
			// all delivered, in the order Action1–4 and then Menu.
			if(!CurrentTarget || !CurrentTarget.Disabled) {
				if(InputDevice.Action1.WasPressed) {
					CurrentTarget.SendMessage("OnCursorInputAction1", this, SendMessageOptions.DontRequireReceiver);
					OnCursorInput(this, CursorInput.Action1);
				}

				if(InputDevice.Action2.WasPressed) {
					CurrentTarget.SendMessage("OnCursorInputAction2", this, SendMessageOptions.DontRequireReceiver);
					OnCursorInput(this, CursorInput.Action2);
				}

				if(InputDevice.Action3.WasPressed) {
					CurrentTarget.SendMessage("OnCursorInputAction3", this, SendMessageOptions.DontRequireReceiver);
					OnCursorInput(this, CursorInput.Action3);
				}

				if(InputDevice.Action4.WasPressed) {
					CurrentTarget.SendMessage("OnCursorInputAction4", this, SendMessageOptions.DontRequireReceiver);
					OnCursorInput(this, CursorInput.Action4);
				}

				if(InputDevice.CommandWasPressed) {
					CurrentTarget.SendMessage("OnCursorInputMenu", this, SendMessageOptions.DontRequireReceiver);
					OnCursorInput(this, CursorInput.Menu);
				}
			}
		}
		#endregion

		#region Cursor Target Movement

		if(!IgnoreMovement && !previousIgnoreMovement) {
			switch(presses) {
			case Direction.Up:
				// After the first step, a target that is disabled, inactive or has its component
				// turned off is skipped only if its PassThroughWhenDisabled is set. The counter
				// rises by 2, so with PassThroughLimit 5 it passes at 0, 2 and 4, allowing at most
				// three extra hops.
				CurrentTarget = CurrentTarget.Up;

				for(int i = 0;
					CurrentTarget &&
					(CurrentTarget.Disabled || !CurrentTarget.gameObject.activeInHierarchy || !CurrentTarget.enabled) &&
					CurrentTarget.PassThroughWhenDisabled &&
					i <= PassThroughLimit; i += 2, CurrentTarget = CurrentTarget.Up) {
				}
				break;

			case Direction.Down:
				CurrentTarget = CurrentTarget.Down;

				for(int i = 0;
					CurrentTarget &&
					(CurrentTarget.Disabled || !CurrentTarget.gameObject.activeInHierarchy || !CurrentTarget.enabled) &&
					CurrentTarget.PassThroughWhenDisabled &&
					i <= PassThroughLimit; i += 2, CurrentTarget = CurrentTarget.Down) {
				}
				break;

			case Direction.Left:
				CurrentTarget = CurrentTarget.Left;

				for(int i = 0; 
					CurrentTarget &&
					(CurrentTarget.Disabled || !CurrentTarget.gameObject.activeInHierarchy || !CurrentTarget.enabled) &&
					CurrentTarget.PassThroughWhenDisabled &&
					i <= PassThroughLimit; i += 2, CurrentTarget = CurrentTarget.Left) {
				}
				break;

			case Direction.Right:
				CurrentTarget = CurrentTarget.Right;

				for(int i = 0; 
					CurrentTarget &&
					(CurrentTarget.Disabled || !CurrentTarget.gameObject.activeInHierarchy || !CurrentTarget.enabled) &&
					CurrentTarget.PassThroughWhenDisabled &&
					i <= PassThroughLimit; i += 2, CurrentTarget = CurrentTarget.Right) {
				}
				break;

			}

			// Landing on a missing or unusable target falls back to last frame's target; in the
			// first Update after enabling, that target is null and the move stands.
			if(CurrentTarget == null || CurrentTarget.Disabled || !CurrentTarget.gameObject.activeInHierarchy || !CurrentTarget.enabled) {
				if(previousTarget != null) {
					CurrentTarget = previousTarget;
				}
			}
		}
		#endregion


		// The old target gets OnCursorExit before the new one gets OnCursorEnter, and then
		// OnCursorMove passes both to listeners.
		if(CurrentTarget != previousTarget) {
			if(previousTarget) {
				previousTarget.SendMessage("OnCursorExit", this, SendMessageOptions.DontRequireReceiver);
			}
			CurrentTarget.SendMessage("OnCursorEnter", this, SendMessageOptions.DontRequireReceiver);
			OnCursorMove(this, previousTarget, CurrentTarget);
		}

		previousTarget = CurrentTarget;
		previousIgnoreMovement = IgnoreMovement;
		previousIgnoreMovementEvents = IgnoreMovementEvents;
		previousIgnoreActionEvents = IgnoreActionEvents;
	}
		


	private void OnEnable() {
		// Clearing previousTarget makes the next Update treat the current target as new, so it
		// sends OnCursorEnter a second time and raises OnCursorMove with a null previous target.
		previousTarget = null;
		if(CurrentTarget) {
			CurrentTarget.SendMessage("OnCursorEnter", this, SendMessageOptions.DontRequireReceiver);
			CurrentTarget.SendMessage("OnCursorEnable", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnDisable() {
		if(CurrentTarget) {
			CurrentTarget.SendMessage("OnCursorExit", this, SendMessageOptions.DontRequireReceiver);
			CurrentTarget.SendMessage("OnCursorDisable", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnDrawGizmosSelected() {
	}
}

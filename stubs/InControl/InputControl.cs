// Stand-in for InControl: controls whose values and edge states are committed once per input tick.
using UnityEngine;

namespace InControl
{
	// Buttons first, then the stick halves: InputDevice.AnyButton relies on the order.
	public enum InputControlType
	{
		Action1,
		Action2,
		Action3,
		Action4,
		Start,
		Menu,
		LeftStickLeft,
		LeftStickRight,
		LeftStickUp,
		LeftStickDown,
	}

	public class InputControl
	{
		public static readonly InputControl Null = new InputControl(null);

		/// <summary>
		/// Raw is never read in this stub, so values pass unchanged either way; in InControl, Raw
		/// skips the dead-zone and smoothing processing of the value.
		/// </summary>
		public bool Raw;
		readonly InputDevice device;
		internal float NextValue;
		bool lastState;
		ulong commitTick;

		internal InputControl(InputDevice device)
		{
			this.device = device;
		}

		public float Value { get; private set; }
		public bool IsPressed => Value != 0;
		// Edges hold only for the tick that committed them.
		public bool WasPressed => IsPressed && !lastState && commitTick == InputManager.CurrentTick;
		public bool WasReleased => !IsPressed && lastState && commitTick == InputManager.CurrentTick;

		// Several updates in one tick keep the strongest value.
		public void UpdateWithValue(float value, ulong updateTick, float deltaTime)
		{
			if (Mathf.Abs(value) > Mathf.Abs(NextValue))
				NextValue = value;
		}

		public void UpdateWithState(bool state, ulong updateTick, float deltaTime)
		{
			UpdateWithValue(state ? 1 : 0, updateTick, deltaTime);
		}

		public void Commit()
		{
			if (device == null)
				return;
			float last = Value;
			lastState = IsPressed;
			Value = NextValue;
			NextValue = 0;
			commitTick = InputManager.CurrentTick;
			if (Value != 0 && Value != last)
				device.LastChangeTick = commitTick;
		}

		public void CommitWithState(bool state, ulong updateTick, float deltaTime)
		{
			UpdateWithState(state, updateTick, deltaTime);
			Commit();
		}

		internal void CommitWithValue(float value)
		{
			NextValue = value;
			Commit();
		}
	}

	public class TwoAxisInputControl
	{
		public readonly InputControl Left, Right, Up, Down;
		bool lastState;
		ulong commitTick;

		internal TwoAxisInputControl(InputDevice device)
		{
			Left = new InputControl(device);
			Right = new InputControl(device);
			Up = new InputControl(device);
			Down = new InputControl(device);
		}

		public float X { get; private set; }
		public float Y { get; private set; }
		public Vector2 Vector => new Vector2(X, Y);
		public bool WasPressed => (X != 0 || Y != 0) && !lastState && commitTick == InputManager.CurrentTick;

		internal void Commit(float x, float y)
		{
			lastState = X != 0 || Y != 0;
			X = x;
			Y = y;
			commitTick = InputManager.CurrentTick;
			Left.CommitWithValue(Mathf.Max(0, -x));
			Right.CommitWithValue(Mathf.Max(0, x));
			Up.CommitWithValue(Mathf.Max(0, y));
			Down.CommitWithValue(Mathf.Max(0, -y));
		}
	}
}

// Stand-in for InControl: devices, the per-frame input tick and the manager component that drives it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl
{
	public class InputDevice
	{
		public static readonly InputDevice Null = new InputDevice("None");

		public string Name { get; protected set; }
		public int SortOrder = int.MaxValue;
		internal ulong LastChangeTick;
		internal readonly Dictionary<InputControlType, InputControl> Controls = new Dictionary<InputControlType, InputControl>();
		public readonly InputControl Command;
		public readonly TwoAxisInputControl Direction;

		public InputDevice(string name)
		{
			Name = name;
			Command = new InputControl(this);
			Direction = new TwoAxisInputControl(this);
		}

		public InputControl Action1 => GetControl(InputControlType.Action1);
		public InputControl Action2 => GetControl(InputControlType.Action2);
		public InputControl Action3 => GetControl(InputControlType.Action3);
		public InputControl Action4 => GetControl(InputControlType.Action4);
		public bool CommandWasPressed => Command.WasPressed;
		public bool MenuWasPressed => Command.WasPressed;

		public InputControl AnyButton
		{
			get
			{
				foreach (var pair in Controls)
					if (pair.Key < InputControlType.LeftStickLeft && pair.Value.IsPressed)
						return pair.Value;
				return InputControl.Null;
			}
		}

		public InputControl GetControl(InputControlType type)
		{
			return Controls.TryGetValue(type, out InputControl control) ? control : InputControl.Null;
		}

		public InputControl AddControl(InputControlType type, string handle)
		{
			// The handle argument is ignored in this stub, unlike InControl, which keeps it as the
			// new control's name.
			return Controls[type] = new InputControl(this);
		}

		public virtual void Update(ulong updateTick, float deltaTime)
		{
		}

		public virtual void Commit(ulong updateTick, float deltaTime)
		{
		}

		// Reads the stick halves before they are committed; each half counts by its magnitude.
		protected void ProcessLeftStick(ulong updateTick, float deltaTime)
		{
			Direction.Commit(
				Mathf.Abs(GetControl(InputControlType.LeftStickRight).NextValue) - Mathf.Abs(GetControl(InputControlType.LeftStickLeft).NextValue),
				Mathf.Abs(GetControl(InputControlType.LeftStickUp).NextValue) - Mathf.Abs(GetControl(InputControlType.LeftStickDown).NextValue));
		}

		// No device here has right-stick or d-pad controls: Direction follows the left stick alone.
		protected void ProcessRightStick(ulong updateTick, float deltaTime)
		{
		}

		protected void ProcessDPad(ulong updateTick, float deltaTime)
		{
		}
	}

	public static class InputManager
	{
		static readonly List<InputDevice> devices = new List<InputDevice>();
		internal static ulong CurrentTick;

		public static IReadOnlyList<InputDevice> Devices => devices;
		public static InputDevice ActiveDevice { get; private set; } = InputDevice.Null;

		public static void AttachDevice(InputDevice device)
		{
			if (devices.Contains(device))
				return;
			devices.Add(device);
			var sorted = devices.OrderBy(d => d.SortOrder).ToList();
			devices.Clear();
			devices.AddRange(sorted);
		}

		// One input tick: every device updates then commits; the last device with new input becomes active.
		public static void Update()
		{
			CurrentTick++;
			foreach (var device in devices.ToArray()) {
				device.Update(CurrentTick, Time.deltaTime);
				device.Commit(CurrentTick, Time.deltaTime);
			}
			foreach (var device in devices)
				if (device.LastChangeTick > ActiveDevice.LastChangeTick)
					ActiveDevice = device;
		}

		// For Engine.Reset: a fresh boot attaches its devices again.
		internal static void Reset()
		{
			devices.Clear();
			ActiveDevice = InputDevice.Null;
		}
	}

	public class InControlManager : MonoBehaviour
	{
		public static InControlManager Instance { get; private set; }
		/// <summary>
		/// Nothing reads this flag in this stub, so setting it changes no bindings; in InControl it
		/// picks DualShock 4 bindings for Bluetooth pads on Windows.
		/// </summary>
		public bool UseBluetoothDS4BindsOnWindows;

		void OnEnable()
		{
			Instance = this;
		}

		void Update()
		{
			InputManager.Update();
		}
	}
}

// Stand-in for InControl: device profiles (key mappings) and the device that reads the shared key state through one.
using UnityEngine;

namespace InControl
{
	public struct InputRange
	{
		public static readonly InputRange ZeroToOne = new InputRange(0, 1);
		public static readonly InputRange ZeroToMinusOne = new InputRange(0, -1);

		readonly float value0, value1;

		InputRange(float value0, float value1)
		{
			this.value0 = value0;
			this.value1 = value1;
		}

		internal float Map(float value, InputRange target)
		{
			return Mathf.Lerp(target.value0, target.value1, Mathf.InverseLerp(value0, value1, value));
		}
	}

	public interface InputControlSource
	{
		float GetValue(InputDevice device);
	}

	public class UnityKeyCodeSource : InputControlSource
	{
		readonly KeyCode keyCode;

		/// <summary>
		/// This stub takes a single key, unlike InControl's UnityKeyCodeSource, which takes a list
		/// of keys and reads 1 while any of them is held.
		/// </summary>
		public UnityKeyCodeSource(KeyCode keyCode)
		{
			this.keyCode = keyCode;
		}

		public float GetValue(InputDevice device)
		{
			return Input.GetKey(keyCode) ? 1 : 0;
		}
	}

	public class InputControlMapping
	{
		public string Handle;
		public InputControlType Target;
		public InputControlSource Source;
		public InputRange SourceRange = InputRange.ZeroToOne;
		public InputRange TargetRange = InputRange.ZeroToOne;
	}

	public abstract class InputDeviceProfile
	{
		public string Name;
		public string Meta;
		public string[] IncludePlatforms;
		public float Sensitivity = 1;
		public float LowerDeadZone;
		public float UpperDeadZone = 1;
		public InputControlMapping[] ButtonMappings = new InputControlMapping[0];
		public InputControlMapping[] AnalogMappings = new InputControlMapping[0];
	}

	public class UnityInputDeviceProfile : InputDeviceProfile
	{
	}

	public class CustomInputDeviceProfile : InputDeviceProfile
	{
	}

	// A device for one profile, e.g. InputManager.AttachDevice(new UnityInputDevice(new KeyboardWASDProfile())).
	public class UnityInputDevice : InputDevice
	{
		readonly InputDeviceProfile profile;

		public UnityInputDevice(InputDeviceProfile profile) : base(profile.Name)
		{
			this.profile = profile;
			foreach (var mapping in profile.ButtonMappings)
				AddControl(mapping.Target, mapping.Handle);
			foreach (var mapping in profile.AnalogMappings)
				AddControl(mapping.Target, mapping.Handle);
		}

		public override void Update(ulong updateTick, float deltaTime)
		{
			foreach (var mapping in profile.ButtonMappings)
				GetControl(mapping.Target).UpdateWithState(mapping.Source.GetValue(this) > 0, updateTick, deltaTime);
			foreach (var mapping in profile.AnalogMappings) {
				float value = mapping.SourceRange.Map(mapping.Source.GetValue(this), mapping.TargetRange);
				float magnitude = Mathf.InverseLerp(profile.LowerDeadZone, profile.UpperDeadZone, Mathf.Abs(value));
				GetControl(mapping.Target).UpdateWithValue(Mathf.Sign(value) * Mathf.Clamp01(magnitude * profile.Sensitivity), updateTick, deltaTime);
			}
		}

		public override void Commit(ulong updateTick, float deltaTime)
		{
			ProcessLeftStick(updateTick, deltaTime);
			foreach (var control in Controls.Values)
				control.Commit();
			Command.CommitWithState(GetControl(InputControlType.Start).IsPressed || GetControl(InputControlType.Menu).IsPressed, updateTick, deltaTime);
		}
	}
}

/*
 * Extension helpers for InControl devices: a null test that also matches the library's Null
 * device, picking the one direction pressed this frame, reading a two-axis control as a Vector2,
 * and telling networked devices apart.
 */
using InControl;
using UnityEngine;

public static class InControlExtensions
{
	public static bool isNull(this InputDevice inputDevice)
	{
		return inputDevice == null || inputDevice == InputDevice.Null;
	}

    public static Direction dominantWasPressedDirection(this InputDevice inputDevice)
    {
        // Starts from the stronger axis magnitude, so a pressed direction wins only if it is at
        // least as strong as that axis.
        float max = Mathf.Max(Mathf.Abs(inputDevice.Direction.Vector.x), Mathf.Abs(inputDevice.Direction.Vector.y));
        Direction direction = Direction.None;

        // The checks run Up, Down, Left, Right, and each winner replaces max with its value, so on
        // a tie the later check wins: Up and Right both pressed at 1 give Right.
        if (inputDevice.Direction.Up.WasPressed && Mathf.Abs(inputDevice.Direction.Up.Value) >= max)
        {
            max = inputDevice.Direction.Up.Value;
            direction = Direction.Up;
        }
        if (inputDevice.Direction.Down.WasPressed && Mathf.Abs(inputDevice.Direction.Down.Value) >= max)
        {
            max = inputDevice.Direction.Down.Value;
            direction = Direction.Down;
        }
        if (inputDevice.Direction.Left.WasPressed && Mathf.Abs(inputDevice.Direction.Left.Value) >= max)
        {
            max = inputDevice.Direction.Left.Value;
            direction = Direction.Left;
        }
        if (inputDevice.Direction.Right.WasPressed && Mathf.Abs(inputDevice.Direction.Right.Value) >= max)
        {
            max = inputDevice.Direction.Right.Value;
            direction = Direction.Right;
        }

        // Stays None when nothing was pressed this frame or when no pressed direction reaches max.
        return direction;
    }

    public static Vector2 to2(this TwoAxisInputControl control)
    {
        return control.Vector;
    }

    public static bool isNetworked(this InputDevice inputDevice)
    {
        // This is a type test, so subclasses of NetworkInputDevice also count.
        return inputDevice is NetworkInputDevice;
    }
}

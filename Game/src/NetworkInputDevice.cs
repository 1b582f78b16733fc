/*
 * Exposes a networked player's latest received input as an InControl input device. Update copies
 * the NetworkPlayer's direction and button states into the device's controls, and Commit then
 * commits them, so the rest of the game reads remote input like a local controller. When no
 * NetworkPlayer is attached, Update writes nothing.
 */
using InControl;
using UnityEngine;

[System.Serializable]
public class NetworkInputDevice : InputDevice
{
    public string Name;
    public NetworkPlayer NetworkPlayer;

    InputControl ActionControl;
    InputControl Action2Control;
    InputControl MenuControl;
    InputControl MoveLControl;
    InputControl MoveRControl;
    InputControl MoveUControl;
    InputControl MoveDControl;

    public NetworkInputDevice(string name) : base(name)
    {
        Name = name;

        ActionControl = AddControl(InputControlType.Action1, "Action NET");
        Action2Control = AddControl(InputControlType.Action2, "Back NET");
        MenuControl = AddControl(InputControlType.Menu, "Start NET");
        MoveLControl = AddControl(InputControlType.LeftStickLeft, "Left Stick Left NET");
        MoveRControl = AddControl(InputControlType.LeftStickRight, "Left Stick Right NET");
        MoveUControl = AddControl(InputControlType.LeftStickUp, "Left Stick Up NET");
        MoveDControl = AddControl(InputControlType.LeftStickDown, "Left Stick Down NET");
    }

    public override void Update(ulong updateTick, float deltaTime)
    {
        // The signed direction is split into four non-negative stick halves. For example, an x of
        // -0.6 gives Left 0.6 and Right 0, and a y of 0.4 gives Up 0.4 and Down 0.
        if (NetworkPlayer != null)
        {
            MoveLControl.UpdateWithValue(Mathf.Max(-NetworkPlayer.LatestDir.x,0), updateTick, deltaTime);
            MoveRControl.UpdateWithValue(Mathf.Max(NetworkPlayer.LatestDir.x, 0), updateTick, deltaTime);
            MoveUControl.UpdateWithValue(Mathf.Max(NetworkPlayer.LatestDir.y,0), updateTick, deltaTime);
            MoveDControl.UpdateWithValue(Mathf.Max(-NetworkPlayer.LatestDir.y,0), updateTick, deltaTime);

            MenuControl.UpdateWithState(NetworkPlayer.LatestMenu, updateTick, deltaTime);

            ActionControl.UpdateWithState(NetworkPlayer.LatestAction, updateTick, deltaTime);
            Action2Control.UpdateWithState(NetworkPlayer.LatestAction2, updateTick, deltaTime);
        }
    }

    public override void Commit(ulong updateTick, float deltaTime)
    {
        ProcessLeftStick(updateTick, deltaTime);
        ProcessRightStick(updateTick, deltaTime);
        ProcessDPad(updateTick, deltaTime);

        MoveLControl.Commit();
        MoveRControl.Commit();
        MoveUControl.Commit();
        MoveDControl.Commit();

        MenuControl.Commit();

        ActionControl.Commit();
        Action2Control.Commit();

        // The generic Command control follows the Menu button's pressed state.
        Command.CommitWithState(MenuControl.IsPressed, updateTick, deltaTime);
    }
}

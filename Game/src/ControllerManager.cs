/*
 * Maps input devices to a controller family each frame and serves the matching button prompt
 * sprites. The family is guessed from a substring of the device name. LateUpdate stores one family
 * per slot, and the indexer turns a slot and a button into a sprite from that family's pack.
 */
using System;
using System.Globalization;
using InControl;
using UnityEngine;

public enum ControllerType
{
    Playstation,
    Xbox,
    Nintendo,
    JoyConLeft,
    JoyConRight
}

public class ControllerManager : Manager<ControllerManager>
{
    [Serializable]
    public class ButtonPack
    {
        public Sprite AcceptSprite;
        public Sprite BackSprite;
        public Sprite ExtraSprite;
        public Sprite StartSprite;
        public Sprite SpecialActiveSprite;
    }
    
    

    public ButtonPack PlaystationButtons;
    public ButtonPack XboxButtons;
    public ButtonPack NintendoButtons;
    public ButtonPack JoyConLButtons;
    public ButtonPack JoyConRButtons;

    /// <summary>
    /// Slot 0 is the active device; slots 1 and up follow player numbers from PlayerManager.
    /// </summary>
    private readonly ControllerType[] controllerTypes = new ControllerType[5];

    public Sprite this[int controllerIndex, ControllerButton button]
    {
        get
        {
            ButtonPack pack;
            // Any value outside the five named families falls back to the Playstation pack.
            switch (controllerTypes[controllerIndex])
            {
                case ControllerType.Playstation: pack = PlaystationButtons;
                    break;
                case ControllerType.Xbox: pack = XboxButtons;
                    break;
                case ControllerType.Nintendo: pack = NintendoButtons;
                    break;
                case ControllerType.JoyConLeft: pack = JoyConLButtons;
                    break;
                case ControllerType.JoyConRight: pack = JoyConRButtons;
                    break;
                default: pack = PlaystationButtons;
                    break;
            }

            switch (button)
            {
                case ControllerButton.Accept: return pack.AcceptSprite;
                case ControllerButton.Back: return pack.BackSprite;
                case ControllerButton.Extra: return pack.ExtraSprite;
                case ControllerButton.Start: return pack.StartSprite;
                case ControllerButton.SpecialActive: return pack.SpecialActiveSprite;
                // A button with no matching case gives a null sprite.
                default: return null;
            }
        }
    }

    private void LateUpdate()
    {
        // This runs in LateUpdate, so the prompts follow the latest device state from this frame.
        controllerTypes[0] = GetControllerType(InputManager.ActiveDevice);
        for (var i = 1; i <= Manager<PlayerManager>.Inst.PlayerPacks.Length; i++)
            controllerTypes[i] = GetControllerType(Manager<PlayerManager>.Inst[i].InputDevice);
    }

    /// <summary>
    /// Matching is case-insensitive and the first hit wins, so order matters. For example, "Joy-Con
    /// Left" must be checked before the generic "joy-con", or it would map to Nintendo.
    /// </summary>
    public static ControllerType GetControllerType(InputDevice inputDevice)
    {
        var name = inputDevice.Name;
        if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(name, "xbox", CompareOptions.IgnoreCase) >= 0)
            return ControllerType.Xbox;

        // A name containing "elite" is also treated as Xbox.
        if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(name, "elite", CompareOptions.IgnoreCase) >= 0)
            return ControllerType.Xbox;

        if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(name, "playstation", CompareOptions.IgnoreCase) >= 0)
            return ControllerType.Playstation;

        if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(name, "joy-con left", CompareOptions.IgnoreCase) >= 0)
            return ControllerType.JoyConLeft;

        if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(name, "joy-con right", CompareOptions.IgnoreCase) >= 0)
            return ControllerType.JoyConRight;

        if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(name, "joy-con", CompareOptions.IgnoreCase) >= 0)
            return ControllerType.Nintendo;

        if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(name, "nintendo", CompareOptions.IgnoreCase) >= 0)
            return ControllerType.Nintendo;

        // Any unrecognised name shows Playstation prompts.
        return ControllerType.Playstation;
    }
}

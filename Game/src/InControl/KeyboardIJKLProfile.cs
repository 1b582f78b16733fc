/*
 * Makes a second keyboard player's virtual gamepad from the right-hand letter block on Windows,
 * Mac and Linux. RightShift, RightControl, U and O drive Action1 to Action4, Return drives Start,
 * and I, J, K and L drive the left stick. The constructor sets every field. None of these keys
 * appears in the Arrows, TFGH or WASD profiles, and new bindings should keep it that way.
 */
using System;
using UnityEngine;
using InControl;

// @cond nodoc
#pragma warning disable 1591

namespace InControl {
    public class KeyboardIJKLProfile : UnityInputDeviceProfile {

        public KeyboardIJKLProfile() {
            Name = "Keyboard IJKL";
            Meta = "A keyboard profile using IJKL";

            IncludePlatforms = new string[] {
                "Windows", "Mac", "Linux"
            };

            // A sensitivity of 1 and dead zones from 0 to 1 let each key's 0 or 1 through
            // unchanged.
            Sensitivity = 1.0f;
            LowerDeadZone = 0.0f;
            UpperDeadZone = 1.0f;

            ButtonMappings = new[] {
                new InputControlMapping {
                    // "Back" sets Action2, while "Extra1" and "Extra2" set Action3 and Action4.
                    Handle = "Action",
                    Target = InputControlType.Action1,
                    Source = new UnityKeyCodeSource( KeyCode.RightShift )
                },
                new InputControlMapping {
                    Handle = "Start",
                    Target = InputControlType.Start,
                    Source = new UnityKeyCodeSource( KeyCode.Return )
                },
                new InputControlMapping {
                    Handle = "Back",
                    Target = InputControlType.Action2,
                    Source = new UnityKeyCodeSource( KeyCode.RightControl )
                },
                new InputControlMapping {
                    Handle = "Extra1",
                    Target = InputControlType.Action3,
                    Source = new UnityKeyCodeSource( KeyCode.U )
                },
                new InputControlMapping {
                    Handle = "Extra2",
                    Target = InputControlType.Action4,
                    Source = new UnityKeyCodeSource( KeyCode.O )
                },
            };

            AnalogMappings = new[] {
                new InputControlMapping {
                    Handle = "Left Stick Left",
                    Target = InputControlType.LeftStickLeft,
                    Source = new UnityKeyCodeSource( KeyCode.J ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToMinusOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Right",
                    Target = InputControlType.LeftStickRight,
                    Source = new UnityKeyCodeSource( KeyCode.L ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Up",
                    Target = InputControlType.LeftStickUp,
                    Source = new UnityKeyCodeSource( KeyCode.I ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToMinusOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Down",
                    Target = InputControlType.LeftStickDown,
                    Source = new UnityKeyCodeSource( KeyCode.K ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToOne
                },
            };
        }
    }
}

#pragma warning restore 1591
// @endcond

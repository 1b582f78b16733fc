/*
 * Maps the left-hand keyboard block to a virtual gamepad on Windows, Mac and Linux. Space,
 * LeftControl, Q and E drive Action1 to Action4, LeftShift drives Start, and W, A, S and D drive
 * the left stick. It derives from CustomInputDeviceProfile, unlike the other three keyboard
 * profiles, and sets everything in its constructor. None of its keys is shared with those
 * profiles.
 */
using System;
using UnityEngine;
using InControl;

// @cond nodoc
#pragma warning disable 1591

namespace InControl {
    public class KeyboardWASDProfile : CustomInputDeviceProfile {

        public KeyboardWASDProfile() {
            Name = "Keyboard WASD";
            Meta = "A keyboard profile using WASD";

            IncludePlatforms = new string[] {
                "Windows", "Mac", "Linux"
            };

            // Sensitivity 1 and the full 0 to 1 dead-zone span leave a key's 0 or 1 value
            // unscaled.
            Sensitivity = 1.0f;
            LowerDeadZone = 0.0f;
            UpperDeadZone = 1.0f;

            ButtonMappings = new[] {
                new InputControlMapping {
                    // "Back" sets Action2, and the handles "Extra1" and "Extra2" set Action3 and
                    // Action4.
                    Handle = "Action",
                    Target = InputControlType.Action1,
                    Source = new UnityKeyCodeSource( KeyCode.Space )
                },
                new InputControlMapping {
                    Handle = "Start",
                    Target = InputControlType.Start,
                    Source = new UnityKeyCodeSource( KeyCode.LeftShift )
                },
                new InputControlMapping {
                    Handle = "Back",
                    Target = InputControlType.Action2,
                    Source = new UnityKeyCodeSource( KeyCode.LeftControl )
                },
                new InputControlMapping {
                    Handle = "Extra1",
                    Target = InputControlType.Action3,
                    Source = new UnityKeyCodeSource( KeyCode.Q )
                },
                new InputControlMapping {
                    Handle = "Extra2",
                    Target = InputControlType.Action4,
                    Source = new UnityKeyCodeSource( KeyCode.E )
                },
            };

            // Every key's 0 to 1 reading is mapped onto a single half-axis. A and W go into 0 to
            // -1, while D and S go into 0 to 1.
            AnalogMappings = new[] {
                new InputControlMapping {
                    Handle = "Left Stick Left",
                    Target = InputControlType.LeftStickLeft,
                    Source = new UnityKeyCodeSource( KeyCode.A ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToMinusOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Right",
                    Target = InputControlType.LeftStickRight,
                    Source = new UnityKeyCodeSource( KeyCode.D ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Up",
                    Target = InputControlType.LeftStickUp,
                    Source = new UnityKeyCodeSource( KeyCode.W ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToMinusOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Down",
                    Target = InputControlType.LeftStickDown,
                    Source = new UnityKeyCodeSource( KeyCode.S ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToOne
                },
            };
        }
    }
}

#pragma warning restore 1591
// @endcond

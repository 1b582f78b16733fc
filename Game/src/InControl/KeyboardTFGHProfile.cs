/*
 * Gives another keyboard player a virtual gamepad built around the T, F, G and H block on Windows,
 * Mac and Linux. N, R, V and B drive Action1 to Action4, Y drives Start, and T, F, G and H drive
 * the left stick's four half-axes. All settings are assigned in the constructor. These keys
 * overlap none of the Arrows, IJKL or WASD bindings, so keep new ones clear of those too.
 */
using System;
using UnityEngine;
using InControl;

// @cond nodoc
#pragma warning disable 1591

namespace InControl {
    public class KeyboardTFGHProfile : UnityInputDeviceProfile {

        public KeyboardTFGHProfile() {
            Name = "Keyboard TFGH";
            Meta = "A keyboard profile using TFGH";

            IncludePlatforms = new string[] {
                "Windows", "Mac", "Linux"
            };

            // Sensitivity 1 with dead zones spanning 0 to 1 passes a key's 0 or 1 through as is.
            Sensitivity = 1.0f;
            LowerDeadZone = 0.0f;
            UpperDeadZone = 1.0f;

            ButtonMappings = new[] {
                new InputControlMapping {
                    // The "Back" handle sets Action2; "Extra1" and "Extra2" set Action3 and
                    // Action4.
                    Handle = "Action",
                    Target = InputControlType.Action1,
                    Source = new UnityKeyCodeSource( KeyCode.N )
                },
                new InputControlMapping {
                    Handle = "Start",
                    Target = InputControlType.Start,
                    Source = new UnityKeyCodeSource( KeyCode.Y )
                },
                new InputControlMapping {
                    Handle = "Back",
                    Target = InputControlType.Action2,
                    Source = new UnityKeyCodeSource( KeyCode.R )
                },
                new InputControlMapping {
                    Handle = "Extra1",
                    Target = InputControlType.Action3,
                    Source = new UnityKeyCodeSource( KeyCode.V )
                },
                new InputControlMapping {
                    Handle = "Extra2",
                    Target = InputControlType.Action4,
                    Source = new UnityKeyCodeSource( KeyCode.B )
                },
            };

            // Each key's 0 to 1 reading goes to one stick half-axis. F and T are mapped into 0 to
            // -1, while H and G are mapped into 0 to 1.
            AnalogMappings = new[] {
                new InputControlMapping {
                    Handle = "Left Stick Left",
                    Target = InputControlType.LeftStickLeft,
                    Source = new UnityKeyCodeSource( KeyCode.F ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToMinusOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Right",
                    Target = InputControlType.LeftStickRight,
                    Source = new UnityKeyCodeSource( KeyCode.H ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Up",
                    Target = InputControlType.LeftStickUp,
                    Source = new UnityKeyCodeSource( KeyCode.T ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToMinusOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Down",
                    Target = InputControlType.LeftStickDown,
                    Source = new UnityKeyCodeSource( KeyCode.G ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToOne
                },
            };
        }
    }
}

#pragma warning restore 1591
// @endcond

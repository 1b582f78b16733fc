/*
 * Binds keyboard keys to a virtual gamepad on Windows, Mac and Linux. RightAlt, Period, Comma and
 * M drive Action1 to Action4, Slash drives Start, and the arrow keys drive the left stick. All
 * setup happens in the constructor. No key here is bound by the IJKL, TFGH or WASD profiles, so
 * players can share one keyboard. Any key added here should stay unused by those profiles.
 */
using System;
using UnityEngine;
using InControl;

// @cond nodoc
#pragma warning disable 1591

namespace InControl {
    public class KeyboardArrowsProfile : UnityInputDeviceProfile {

        public KeyboardArrowsProfile() {
            Name = "Keyboard Arrows";
            Meta = "A keyboard profile using Arrow Keys";

            IncludePlatforms = new string[] {
                "Windows", "Mac", "Linux"
            };

            // With sensitivity 1 and dead zones covering the whole 0 to 1 span, a key's off and on
            // values reach the control unscaled and unclipped.
            Sensitivity = 1.0f;
            LowerDeadZone = 0.0f;
            UpperDeadZone = 1.0f;

            ButtonMappings = new[] {
                new InputControlMapping {
                    // The handle names differ from the targets: "Back" sets Action2, and "Extra1"
                    // and "Extra2" set Action3 and Action4.
                    Handle = "Action",
                    Target = InputControlType.Action1,
                    Source = new UnityKeyCodeSource( KeyCode.RightAlt )
                },
                new InputControlMapping {
                    Handle = "Start",
                    Target = InputControlType.Start,
                    Source = new UnityKeyCodeSource( KeyCode.Slash )
                },
                new InputControlMapping {
                    Handle = "Back",
                    Target = InputControlType.Action2,
                    Source = new UnityKeyCodeSource( KeyCode.Period )
                },
                new InputControlMapping {
                    Handle = "Extra1",
                    Target = InputControlType.Action3,
                    Source = new UnityKeyCodeSource( KeyCode.Comma )
                },
                new InputControlMapping {
                    Handle = "Extra2",
                    Target = InputControlType.Action4,
                    Source = new UnityKeyCodeSource( KeyCode.M )
                },
            };

            // Each key reads from 0 to 1 and lands on its own stick half-axis. Left and up are
            // mapped into 0 to -1, while right and down are mapped into 0 to 1.
            AnalogMappings = new[] {
                new InputControlMapping {
                    Handle = "Left Stick Left",
                    Target = InputControlType.LeftStickLeft,
                    Source = new UnityKeyCodeSource( KeyCode.LeftArrow ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToMinusOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Right",
                    Target = InputControlType.LeftStickRight,
                    Source = new UnityKeyCodeSource( KeyCode.RightArrow ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Up",
                    Target = InputControlType.LeftStickUp,
                    Source = new UnityKeyCodeSource( KeyCode.UpArrow ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToMinusOne
                },
                new InputControlMapping {
                    Handle = "Left Stick Down",
                    Target = InputControlType.LeftStickDown,
                    Source = new UnityKeyCodeSource( KeyCode.DownArrow ),
                    SourceRange = InputRange.ZeroToOne,
                    TargetRange = InputRange.ZeroToOne
                },
            };
        }
    }
}

#pragma warning restore 1591
// @endcond

/*
 * Static, settable paths to keyboard and touch images, each under the uwp_control_scheme folder.
 * Each plain image is paired with a _glow counterpart.
 */
namespace UserInterface.Assets
{
    using Ixtarex.Engine.UI.Flash.Display;

    public class uwp_control_scheme
    {
        public static string keyboard {get; set;} = "uwp_control_scheme/keyboard.png";
        public static string keyboard_glow {get; set;} = "uwp_control_scheme/keyboard_glow.png";
        public static string touch {get; set;} = "uwp_control_scheme/touch.png";
        public static string touch_glow {get; set;} = "uwp_control_scheme/touch_glow.png";
    }
}

/*
 * Holds settable static paths for splash screen images: four prefixed wide colour images and a
 * default, each under the _splashscreen folder. Reassigning one changes what later readers get.
 */
namespace UserInterface.Assets
{
    using Ixtarex.Engine.UI.Flash.Display;

    public class _splashscreen
    {
        public static string EN_Wide_color {get; set;} = "_splashscreen/EN_Wide_color.png";
        public static string KR_Wide_Color {get; set;} = "_splashscreen/KR_Wide_Color.png";
        public static string SC_Wide_Color {get; set;} = "_splashscreen/SC_Wide_Color.png";
        public static string TC_Wide_Color {get; set;} = "_splashscreen/TC_Wide_Color.png";
        public static string splashScreen_default {get; set;} = "_splashscreen/splashScreen_default.png";
    }
}

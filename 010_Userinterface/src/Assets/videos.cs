/*
 * Static, settable properties holding video file names, each defaulting to its own property name
 * plus the .webm extension.
 */
namespace UserInterface.Assets
{
    public class videos
    {
        public static string dodge { set; get; } = "dodge.webm";
        public static string ford { set; get; } = "ford.webm";
        public static string intro_storyboard { set; get; } = "intro_storyboard.webm";
        public static string nissan { set; get; } = "nissan.webm";
        public static string vokswagen { set; get; } = "vokswagen.webm";

    }
}

/*
 * Two static, settable string properties give the relative paths of the mandatory road images
 * under mandatory_roads.
 */
namespace UserInterface.Assets
{
    public class mandatory_roads
    {
        public mandatory_roads()
        {
        }

        public static string bg_infobubble { get; set; } = "mandatory_roads/bg_infobubble.png";
        public static string icon_broken_road { get; set; } = "mandatory_roads/icon_broken_road.png";
    }
}

/*
 * Holds the relative paths of the order screen images under the orders folder as static, publicly
 * settable string properties; code reads a property to get a path, and an assignment changes it
 * for all later readers.
 */
namespace UserInterface.Assets
{
    public class orders
    {
        public orders()
        {
        }

        public static string arrow { get; set; } = "orders/arrow.png";
        /// <summary>
        /// The slot backgrounds come in four states, locked, normal, ready and timer, each with its
        /// own file and property.
        /// </summary>
        public static string bg_slot_locked { get; set; } = "orders/bg_slot_locked.png";
        public static string bg_slot_normal { get; set; } = "orders/bg_slot_normal.png";
        public static string bg_slot_ready { get; set; } = "orders/bg_slot_ready.png";
        public static string bg_slot_timer { get; set; } = "orders/bg_slot_timer.png";
        public static string checkflag { get; set; } = "orders/checkflag.png";
        /// <summary>
        /// The cooldown slider is split across three images, background, fill and glow, and each is
        /// read separately.
        /// </summary>
        public static string cooldown_slider_bg { get; set; } = "orders/cooldown_slider_bg.png";
        public static string cooldown_slider_fill { get; set; } = "orders/cooldown_slider_fill.png";
        public static string cooldown_slider_glow { get; set; } = "orders/cooldown_slider_glow.png";
        public static string icon_pin_blue { get; set; } = "orders/icon_pin_blue.png";
        public static string icon_pin_orange { get; set; } = "orders/icon_pin_orange.png";
        public static string icon_truck { get; set; } = "orders/icon_truck.png";
        public static string left_panel_bg { get; set; } = "orders/left_panel_bg.png";
        public static string location { get; set; } = "orders/location.png";
        public static string loc_shadow { get; set; } = "orders/loc_shadow.png";
        public static string logo { get; set; } = "orders/logo.png";
        public static string mapslocal { get; set; } = "orders/mapslocal.png";
        public static string order_header_bg { get; set; } = "orders/order_header_bg.png";
        public static string order_items_bg { get; set; } = "orders/order_items_bg.png";
        public static string scale { get; set; } = "orders/scale.png";
    }
}

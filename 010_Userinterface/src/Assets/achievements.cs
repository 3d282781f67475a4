/*
 * Holds the relative image paths for the achievements screen as static string properties, each
 * pointing into the achievements folder. Every property is static with a public setter, so
 * assigning one changes the path for every later reader in the process. The initializers only
 * supply the starting values, and nothing here loads a file.
 */
namespace UserInterface.Assets
{
	public class achievements
	{
		public static string bg_city_tile { get; set; } = "achievements/bg_city_tile.png";
		public static string bg_gauge { get; set; } = "achievements/bg_gauge.png";
		public static string bg_panel { get; set; } = "achievements/bg_panel.png";
		public static string bg_slot_completed { get; set; } = "achievements/bg_slot_completed.png";
		public static string bg_slot_locked { get; set; } = "achievements/bg_slot_locked.png";
		public static string bg_slot_neutral { get; set; } = "achievements/bg_slot_neutral.png";
		public static string bg_slot_ready { get; set; } = "achievements/bg_slot_ready.png";
		public static string icon_star { get; set; } = "achievements/icon_star.png";
		public static string icon_star_stroke { get; set; } = "achievements/icon_star_stroke.png";
		public static string img_gauge { get; set; } = "achievements/img_gauge.png";
		public static string img_lock_down { get; set; } = "achievements/img_lock_down.png";
		public static string img_lock_top { get; set; } = "achievements/img_lock_top.png";
		public static string mfx_slot_ready { get; set; } = "achievements/mfx_slot_ready.png";
	}
}

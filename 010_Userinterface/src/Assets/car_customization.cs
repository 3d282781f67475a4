/*
 * Lists the relative image paths used by the car customization screens, all inside
 * car_customization/. Every entry is a static property with a public setter, so a runtime
 * assignment replaces the path for all later readers. The initializers are only defaults, and the
 * class holds strings without loading anything.
 */
namespace UserInterface.Assets
{
	public class car_customization
	{
		public static string arrow_vinyls { get; set; } = "car_customization/arrow_vinyls.png";
		/// <summary>
		/// Some entries come in numbered variants, such as bg_decal and bg_decal2 or bg_footer and
		/// bg_footer2. Each variant is its own file and property, so callers pick one explicitly.
		/// </summary>
		public static string background_btn_menu { get; set; } = "car_customization/background_btn_menu.png";
		public static string bg_brightness { get; set; } = "car_customization/bg_brightness.png";
		public static string bg_decal { get; set; } = "car_customization/bg_decal.png";
		public static string bg_decal2 { get; set; } = "car_customization/bg_decal2.png";
		public static string bg_footer { get; set; } = "car_customization/bg_footer.png";
		public static string bg_footer2 { get; set; } = "car_customization/bg_footer2.png";
		public static string bg_icons { get; set; } = "car_customization/bg_icons.png";
		public static string bg_layers { get; set; } = "car_customization/bg_layers.png";
		public static string brightness_btn { get; set; } = "car_customization/brightness_btn.png";
		public static string btn_menu_custom { get; set; } = "car_customization/btn_menu_custom.png";
		public static string car_custom_path { get; set; } = "car_customization/car_custom_path.png";
		public static string car_custom_path2 { get; set; } = "car_customization/car_custom_path2.png";
		public static string color_btn { get; set; } = "car_customization/color_btn.png";
		public static string exclusive_bg_idle { get; set; } = "car_customization/exclusive_bg_idle.png";
		public static string exclusive_bg_selected { get; set; } = "car_customization/exclusive_bg_selected.png";
		/// <summary>
		/// The icon_ entries are independent paths with no ordering or grouping beyond their
		/// prefix. Adding one means adding a property here and referencing it by name where it is
		/// drawn.
		/// </summary>
		public static string icon_addlayer { get; set; } = "car_customization/icon_addlayer.png";
		public static string icon_color { get; set; } = "car_customization/icon_color.png";
		public static string icon_decal { get; set; } = "car_customization/icon_decal.png";
		public static string icon_flip { get; set; } = "car_customization/icon_flip.png";
		public static string icon_layer { get; set; } = "car_customization/icon_layer.png";
		public static string icon_mask { get; set; } = "car_customization/icon_mask.png";
		public static string icon_mirror { get; set; } = "car_customization/icon_mirror.png";
		public static string icon_passingthrough { get; set; } = "car_customization/icon_passingthrough.png";
		public static string icon_rotate { get; set; } = "car_customization/icon_rotate.png";
		public static string icon_trash { get; set; } = "car_customization/icon_trash.png";
		public static string menu_custom_colors { get; set; } = "car_customization/menu_custom_colors.png";
		public static string menu_liveries { get; set; } = "car_customization/menu_liveries.png";
		public static string menu_officialcolors { get; set; } = "car_customization/menu_officialcolors.png";
		public static string select_Decal { get; set; } = "car_customization/select_Decal.png";
		/// <summary>
		/// The swatch_ entries are four separate files for shadow, gradient, selected state and
		/// shape; this class does not say how they are combined.
		/// </summary>
		public static string swatch_dropshadow { get; set; } = "car_customization/swatch_dropshadow.png";
		public static string swatch_gradient { get; set; } = "car_customization/swatch_gradient.png";
		public static string swatch_selected { get; set; } = "car_customization/swatch_selected.png";
		public static string swatch_shape { get; set; } = "car_customization/swatch_shape.png";
		public static string tab_custom { get; set; } = "car_customization/tab_custom.png";
		/// <summary>
		/// The wheel_ entries are likewise four independent paths: cancel, check, circle and
		/// rotate.
		/// </summary>
		public static string wheel_cancel { get; set; } = "car_customization/wheel_cancel.png";
		public static string wheel_check { get; set; } = "car_customization/wheel_check.png";
		public static string wheel_circle { get; set; } = "car_customization/wheel_circle.png";
		public static string wheel_rotate { get; set; } = "car_customization/wheel_rotate.png";
		public static string shadow_icons { get; set; } = "car_customization/shadow_icons.png";
		public static string bg_vinyl { get; set; } = "car_customization/bg_vinyl.png";
		/// <summary>
		/// select_decal and select_Decal are separate C# properties because identifiers are
		/// case-sensitive. Their paths differ only in the case of one letter, so whether they name
		/// one file or two depends on how the asset store compares names.
		/// </summary>
		public static string select_decal { get; set; } = "car_customization/select_decal.png";
	}
}

/*
 * Collects the relative paths of the wheel menu images as public static settable strings. Each
 * property starts as a path under the wheelmenu folder named after the property, except
 * img_bottom_slot_highlight. Nothing is loaded here; a path is only text, so reassigning a
 * property changes only what later readers of it receive.
 */
namespace UserInterface.Assets
{
    using Ixtarex.Engine.UI.Flash.Display;

    public class wheelmenu
    {
        /// <summary>
        /// The properties run in alphabetical order, not by where each image is used.
        /// </summary>
        public static string bg_bottom_divider {get; set;} = "wheelmenu/bg_bottom_divider.png";
        public static string bg_bottom_section_side {get; set;} = "wheelmenu/bg_bottom_section_side.png";
        public static string bg_building_section {get; set;} = "wheelmenu/bg_building_section.png";
        public static string bg_page {get; set;} = "wheelmenu/bg_page.png";
        /// <summary>
        /// Highlight backgrounds come in top, middle and bottom pieces. Top and bottom also have
        /// _first variants, but there is no _first path for the middle piece.
        /// </summary>
        public static string bg_slot_highlight_bottom {get; set;} = "wheelmenu/bg_slot_highlight_bottom.png";
        public static string bg_slot_highlight_bottom_first {get; set;} = "wheelmenu/bg_slot_highlight_bottom_first.png";
        public static string bg_slot_highlight_middle {get; set;} = "wheelmenu/bg_slot_highlight_middle.png";
        public static string bg_slot_highlight_top {get; set;} = "wheelmenu/bg_slot_highlight_top.png";
        public static string bg_slot_highlight_top_first {get; set;} = "wheelmenu/bg_slot_highlight_top_first.png";
        /// <summary>
        /// Locked backgrounds mirror the highlight set: the same five pieces, and again no _first
        /// variant for the middle.
        /// </summary>
        public static string bg_slot_locked_bottom {get; set;} = "wheelmenu/bg_slot_locked_bottom.png";
        public static string bg_slot_locked_bottom_first {get; set;} = "wheelmenu/bg_slot_locked_bottom_first.png";
        public static string bg_slot_locked_middle {get; set;} = "wheelmenu/bg_slot_locked_middle.png";
        public static string bg_slot_locked_top {get; set;} = "wheelmenu/bg_slot_locked_top.png";
        public static string bg_slot_locked_top_first {get; set;} = "wheelmenu/bg_slot_locked_top_first.png";
        public static string btn_building_next {get; set;} = "wheelmenu/btn_building_next.png";
        public static string building_bg {get; set;} = "wheelmenu/building_bg.png";
        /// <summary>
        /// There are two arrow icons, one for next and one for page, kept separate from the
        /// next-building button above.
        /// </summary>
        public static string icon_arrow_next {get; set;} = "wheelmenu/icon_arrow_next.png";
        public static string icon_arrow_page {get; set;} = "wheelmenu/icon_arrow_page.png";
        /// <summary>
        /// Because of the alphabetical order, status icons such as available, info and timer are
        /// interleaved with the building icons.
        /// </summary>
        public static string icon_available {get; set;} = "wheelmenu/icon_available.png";
        public static string icon_boat {get; set;} = "wheelmenu/icon_boat.png";
        public static string icon_bodyplant {get; set;} = "wheelmenu/icon_bodyplant.png";
        public static string icon_factory {get; set;} = "wheelmenu/icon_factory.png";
        public static string icon_garage {get; set;} = "wheelmenu/icon_garage.png";
        public static string icon_industrial {get; set;} = "wheelmenu/icon_industrial.png";
        public static string icon_info {get; set;} = "wheelmenu/icon_info.png";
        public static string icon_storage {get; set;} = "wheelmenu/icon_storage.png";
        public static string icon_timer {get; set;} = "wheelmenu/icon_timer.png";
        public static string icon_truck {get; set;} = "wheelmenu/icon_truck.png";
        public static string img_bodyplant_seleection {get; set;} = "wheelmenu/img_bodyplant_seleection.png";
        /// <summary>
        /// This is the only entry whose path leaves the wheelmenu folder. It points to
        /// production_queue_slot_empty under newUIAssets/frames, so the property name does not
        /// match the file name.
        /// </summary>
        public static string img_bottom_slot_highlight {get; set;} = "newUIAssets/frames/production_queue_slot_empty.png";
        /// <summary>
        /// The locked and preview bottom slots still point into the wheelmenu folder, unlike the
        /// highlight entry just above.
        /// </summary>
        public static string img_bottom_slot_locked {get; set;} = "wheelmenu/img_bottom_slot_locked.png";
        public static string img_bottom_slot_preview {get; set;} = "wheelmenu/img_bottom_slot_preview.png";
        /// <summary>
        /// The circle family has a plain circle, a fade and a locked fade; the half circle is
        /// listed separately further down.
        /// </summary>
        public static string img_circle {get; set;} = "wheelmenu/img_circle.png";
        public static string img_circle_fade {get; set;} = "wheelmenu/img_circle_fade.png";
        public static string img_circle_fade_locked {get; set;} = "wheelmenu/img_circle_fade_locked.png";
        /// <summary>
        /// The off and on dots form a pair and differ only in their suffix.
        /// </summary>
        public static string img_dot_off {get; set;} = "wheelmenu/img_dot_off.png";
        public static string img_dot_on {get; set;} = "wheelmenu/img_dot_on.png";
        /// <summary>
        /// The factory has a single selection image, while the industrial selection has _first and
        /// _next variants.
        /// </summary>
        public static string img_factory_wheel_selection {get; set;} = "wheelmenu/img_factory_wheel_selection.png";
        public static string img_focus_filter {get; set;} = "wheelmenu/img_focus_filter.png";
        public static string img_half_circle {get; set;} = "wheelmenu/img_half_circle.png";
        public static string img_industrial_wheel_selection_first {get; set;} = "wheelmenu/img_industrial_wheel_selection_first.png";
        public static string img_industrial_wheel_selection_next {get; set;} = "wheelmenu/img_industrial_wheel_selection_next.png";
        /// <summary>
        /// There is one big horizontal outline and two vertical outlines, numbered 01 and 02.
        /// </summary>
        public static string img_outline_big_horizontal {get; set;} = "wheelmenu/img_outline_big_horizontal.png";
        public static string img_outline_vertical01 {get; set;} = "wheelmenu/img_outline_vertical01.png";
        public static string img_outline_vertical02 {get; set;} = "wheelmenu/img_outline_vertical02.png";
        public static string img_selection_token {get; set;} = "wheelmenu/img_selection_token.png";
        /// <summary>
        /// The resource images form a sufficient and insufficient pair.
        /// </summary>
        public static string img_wheel_resource_insufficient {get; set;} = "wheelmenu/img_wheel_resource_insufficient.png";
        public static string img_wheel_resource_sufficient {get; set;} = "wheelmenu/img_wheel_resource_sufficient.png";
    }
}

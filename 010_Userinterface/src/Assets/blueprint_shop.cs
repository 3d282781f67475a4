/*
 * Static, settable relative paths to blueprint shop images in blueprint_shop/. Slot art comes as
 * three separate entries: locked, unlocked, and special-event unlocked.
 */
namespace UserInterface.Assets
{
	public class blueprint_shop
	{
		public static string arrowblueprint { get; set; } = "blueprint_shop/arrowblueprint.png";
		public static string blueprint_refresh { get; set; } = "blueprint_shop/blueprint_refresh.png";
		public static string locked_shop_slot { get; set; } = "blueprint_shop/locked_shop_slot.png";
		public static string specialevent_unlocked_shop_slot { get; set; } = "blueprint_shop/specialevent_unlocked_shop_slot.png";
		public static string unlocked_shop_slot { get; set; } = "blueprint_shop/unlocked_shop_slot.png";
	}
}

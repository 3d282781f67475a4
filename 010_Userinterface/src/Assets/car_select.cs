/*
 * Static, settable relative paths to the four car selection images in car_select/; assigning one
 * changes it everywhere.
 */
namespace UserInterface.Assets
{
	public class car_select
	{
		public static string carSelected { get; set; } = "car_select/carSelected.png";
		public static string carSelect_bg { get; set; } = "car_select/carSelect_bg.png";
		public static string recommendPR_bg { get; set; } = "car_select/recommendPR_bg.png";
		public static string tabSelected { get; set; } = "car_select/tabSelected.png";
	}
}

/*
 * Static, settable relative path to the single pad background image.
 */
namespace UserInterface.Assets
{
	public class car_production
	{
		public static string pad_background { get; set; } = "car_production/pad_background.png";
	}
}

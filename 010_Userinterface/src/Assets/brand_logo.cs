/*
 * Static, settable relative paths to the two lion logo image parts.
 */
namespace UserInterface.Assets
{
	public class brand_logo
	{
		public static string lion_logo_part1 { get; set; } = "brand_logo/lion_logo_part1.png";
		public static string lion_logo_part2 { get; set; } = "brand_logo/lion_logo_part2.png";
	}
}

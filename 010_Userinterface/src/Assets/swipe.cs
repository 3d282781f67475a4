/*
 * Supplies four image paths under the swipe/ folder as static strings that any code can read or
 * reassign.
 */
namespace UserInterface.Assets
{
    public class swipe
    {
        public swipe()
        {
        }
		
		public static string arrow { get; set; } = "swipe/arrow.png";
		public static string wheel1item { get; set; } = "swipe/wheel1item.png";
		public static string wheel2items { get; set; } = "swipe/wheel2items.png";
		public static string wheel4items { get; set; } = "swipe/wheel4items.png";
	}
}

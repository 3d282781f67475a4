/*
 * Plain data carrier for keyboard events: screen size, the keyboard rectangle in integers and two
 * float ratios, with no logic.
 */
namespace Ixtarex.Engine
{
	public class KeyboardEventArgs
	{
		public int ScreenWidth { get; set; }
		public int ScreenHeight { get; set; }
		public int KeyboardX { get; set; }
		public int KeyboardY { get; set; }
		public int KeyboardWidth { get; set; }
		public int KeyboardHeight { get; set; }
		public float KeyboardXRatio { get; set; }
		public float KeyboardYRatio { get; set; }
	}
}

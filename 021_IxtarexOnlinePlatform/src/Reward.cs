/*
 * Pairs an item string with an integer quantity, as a value type.
 */
using Ixtarex.Logs;
using Newtonsoft.Json;

namespace Ixtarex.OnlinePlatform
{
	public struct Reward
	{
		public string Item { get; set; }

		public int Quantity { get; set; }
	}
}

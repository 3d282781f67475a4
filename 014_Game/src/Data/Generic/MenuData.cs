/*
 * Named data record that also carries an image path.
 */
namespace Game.Data.Generic
{
	public class MenuData : NamedData
	{
		public string ImagePath { get; set; } = string.Empty;
	}
}

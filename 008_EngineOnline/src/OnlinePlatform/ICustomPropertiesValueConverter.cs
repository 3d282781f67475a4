/*
 * Turns an arbitrary object value into its string form for custom properties.
 */
namespace EngineOnline.OnlinePlatform
{
	public interface ICustomPropertiesValueConverter
	{
		string Convert(object value);
	}
}

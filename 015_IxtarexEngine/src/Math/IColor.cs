namespace Ixtarex.Engine
{
	/// <summary>
	/// A colour value of any precision (Color, Color32), as texture generators take it.
	/// </summary>
	public interface IColor
	{
		Color ToColor();
	}
}

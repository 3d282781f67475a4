namespace Ixtarex.Engine
{
	/// <summary>
	/// An inclusive interval [Min, Max].
	/// </summary>
	public struct Range<T>
	{
		public Range(T min, T max)
		{
			Min = min;
			Max = max;
		}

		public T Min { get; set; }
		public T Max { get; set; }
	}
}

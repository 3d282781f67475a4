namespace Ixtarex.Util
{
	/// <summary>
	/// Never passed: as the type of an optional last parameter it tells apart two overloads that
	/// differ only in a struct or class constraint.
	/// </summary>
	public sealed class RequireStruct<T> where T : struct
	{
	}

	public sealed class RequireClass<T> where T : class
	{
	}
}

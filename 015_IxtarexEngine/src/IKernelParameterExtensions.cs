/*
 * Bridges kernel parameters and untyped object values: the getter reads the parameter's reported
 * value type and calls the matching typed getter, boxing the result, while the setter casts the
 * parameter to IMaterialParameter and unboxes the given object into the matching SetValue
 * overload.
 */
using System;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Helper functions used for getting the target type as well as for the setters and getters of shader parameters.
	/// The setter will automatically cast the given "object" to the equivalent parameter type.
	/// </summary>
	public static class IKernelParameterExtensions
	{

		public static object GetValueObject(this IKernelParameter parameter)
		{
			Type type = parameter.GetValueType();

			if (type == typeof(Color32))
			{
				return parameter.GetColor32();
			}
			else if (type == typeof(int))
			{
				return parameter.GetInt();
			}
			else if (type == typeof(float))
			{
				return parameter.GetFloat();
			}
			else if (type == typeof(Vector2))
			{
				return parameter.GetVector2();
			}
			else if (type == typeof(Vector3))
			{
				return parameter.GetVector3();
			}
			else if (type == typeof(Vector4))
			{
				return parameter.GetVector4();
			}
			else if (type == typeof(Matrix4))
			{
				return parameter.GetMatrix4();
			}
			else if (type == typeof(Color))
			{
				return parameter.GetColor();
			}
			else if (typeof(PS3Sampler).IsAssignableFrom(type))
			{
				// IsAssignableFrom lets any type derived from PS3Sampler match here, unlike the
				// exact equality checks above.
				return parameter.GetSampler();
			}
			// Reached for any unsupported value type, so callers must handle a null result.
			return null;
		}

		/// <summary>
		/// The parameter must also implement IMaterialParameter or the cast throws; a type matching
		/// no branch is ignored without error.
		/// </summary>
		public static void SetValueObject(this IKernelParameter parameter, object value)
		{
			Type type = parameter.GetValueType();

			// Each cast unboxes, so value must be boxed as exactly that type; for example a boxed
			// double passed for a float parameter throws InvalidCastException.
			if (type == typeof(int))
			{
				((IMaterialParameter)parameter).SetValue((int)value);
			}
			if (type == typeof(float))
			{
				((IMaterialParameter)parameter).SetValue((float)value);
			}
			else if (type == typeof(Vector3))
			{
				((IMaterialParameter)parameter).SetValue((Vector3)value);
			}
			else if (type == typeof(Color32))
			{
				((IMaterialParameter)parameter).SetValue((Color32)value);
			}
			else if (type == typeof(Color))
			{
				((IMaterialParameter)parameter).SetValue((Color)value);
			}
			else if (type == typeof(Vector2))
			{
				((IMaterialParameter)parameter).SetValue((Vector2)value);
			}
			else if (type == typeof(Vector4))
			{
				((IMaterialParameter)parameter).SetValue((Vector4)value);
			}
			else if (type == typeof(Matrix4[]))
			{
				((IMaterialParameter)parameter).SetValue((Matrix4[])value);
			}
			else if (type == typeof(Matrix4))
			{
				((IMaterialParameter)parameter).SetValue((Matrix4)value);
			}
		}
	}
}

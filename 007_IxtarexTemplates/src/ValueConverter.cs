/*
 * Converts scalar values between objects and TValue nodes: booleans, strings, integers, floats,
 * DateTime and enums. Enums are written by name, and DateTime as ISO 8601 text with unspecified
 * kinds treated as UTC. On reading, CanConvertFromTemplate decides which value kind may feed which
 * target type. ConvertFromTemplate then parses enums and dates and uses Convert.ChangeType for the
 * rest.
 */
using System;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Templates
{
	public class ValueConverter : ITemplateConverter
	{
		public bool CanConvertToTemplate(object sourceInstance)
		{
			// GetType is called here, so the instance must be non-null.
			Type type = sourceInstance.GetType();
			return TValue.IsValue(type) || type.IsEnum;
		}
		
		public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
		{
			if(sourceInstance != null && sourceInstance.GetType().IsEnum)
				return new TValue(sourceInstance.ToString());

            if(sourceInstance != null && TValue.IsDateTime(sourceInstance.GetType()))
            {
                DateTime date = (DateTime)sourceInstance;
                // The kind is stamped as UTC without shifting the clock value, so an unspecified
                // 10:00 is written as 10:00 UTC.
                if(date.Kind == DateTimeKind.Unspecified)
                    date = DateTime.SpecifyKind(date, DateTimeKind.Utc);
                return new TValue(date.ToISO8601());
            }

			return new TValue(sourceInstance);
		}
		
		public bool IsTypeSupported(Type targetType)
		{
            return TValue.IsBool(targetType) ||
                        TValue.IsString(targetType) ||
						TValue.IsInteger(targetType) ||
						TValue.IsFloat(targetType) ||
						TValue.IsDateTime(targetType) ||
                        targetType.IsEnum ||
						targetType == typeof(object) ||
						targetType == typeof(ValueType) ||
						targetType == typeof(Enum);
		}
		
		public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
		{
			TValue value = sourceNode as TValue;
			if(value == null)
				return false;
			
			// Each nested check rejects one value-kind and target pairing, and the node is refused
			// only if all fail. Integers may feed integer, float, bool or enum targets, and
			// strings may feed string, DateTime or enum targets. Failing those, a node with a
			// declared type is still accepted for object, ValueType or Enum targets.
			if(value.ValueType != TValueType.Bool || !TValue.IsBool(targetType))
				if(value.ValueType != TValueType.String || !TValue.IsString(targetType))
					if(value.ValueType != TValueType.Integer || (!TValue.IsInteger(targetType) && !TValue.IsFloat(targetType) && !TValue.IsBool(targetType) && !targetType.IsEnum))
						if(value.ValueType != TValueType.Float || !TValue.IsFloat(targetType))
							if(value.ValueType != TValueType.String || !TValue.IsDateTime(targetType))
                                if(value.ValueType != TValueType.DateTime || !TValue.IsDateTime(targetType))
    								if(value.ValueType != TValueType.String || !targetType.IsEnum)
    									if(sourceNode.DeclaredType == null || (targetType != typeof(object) && targetType != typeof(ValueType) && targetType != typeof(Enum)))
    										return false;
			
			return true;
		}
		
		public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
		{
			TValue value = (TValue)sourceNode;
			object converted = null;
			
			if(targetType.IsEnum && value.ValueType == TValueType.String)
            {
				// A name not defined in the enum throws inside Parse, is swallowed, and leaves
				// converted null.
				try { converted = Enum.Parse(targetType, (string)value); }
                catch { }
            }
            else if(targetType.IsEnum && value.ValueType == TValueType.Integer)
            {
				// Integers are read as int and mapped with Enum.ToObject, which accepts numbers
				// that match no member.
				try { converted = Enum.ToObject(targetType, sourceNode.GetValue<int>(0)); }
                catch { }
            }
			else if(TValue.IsDateTime(targetType))
			{
                try { converted = DateTimeUtil.FromISO8601((string)value); }
                catch { }
            }
			else
				converted = Convert.ChangeType(value.Value, targetType);

            // A null result is rejected only for value-type targets.
            if(converted == null && targetType.IsValueType)
                throw new TemplateException("Cannot convert from template " + sourceNode.Path + " to " + targetType.Name);
				
			return converted;
		}
	}
}

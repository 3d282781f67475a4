using System;
using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.Templates
{
	public static class TemplateExtensions
	{
		/// <summary>
		/// If node is <see cref="TValue"/>, returns its value converted to <typeparamref name="T">T</typeparamref> or <paramref name="defaultValue"/> if the conversion is impossible.
		/// If node is not <see cref="TValue"/>, returns <paramref name="defaultValue"/>.
		/// </summary>
		public static T GetValue<T>(this TNode node, T defaultValue = default(T))
		{
			// Any node that is not a TValue yields defaultValue.
			TValue tv = node as TValue;
			if(tv == null)
			{
				return defaultValue;
			}
			if(tv.Value == null)
			{
				// A null value gives defaultValue only when T is a value type; for reference types
				// it gives null.
				return MoreReflection.IsValueType(typeof(T)) ? defaultValue : default(T);
			}
			if(typeof(T).IsAssignableFrom(tv.Value.GetType()))
			{
				return (T) tv.Value;
			}
			try
			{
				// Converts between IConvertible types; for example, the string "12" read as int
				// gives 12. Any failure falls back to defaultValue.
				return (T) Convert.ChangeType(tv.Value, typeof(T));
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// If node is <see cref="TValue"/>, sets its value to <paramref name="value"/>.
		/// </summary>
		public static void SetValue<T>(this TNode node, T value)
		{
			TValue tv = node as TValue;
			if(tv == null)
			{
				return;
			}
			tv.Value = value;
		}

		/// <summary>
		/// If writing fails, the partly written file is deleted before the exception is passed on.
		/// </summary>
		public static void WriteTemplateToFile(this TObject template, string fileName, IEnumerable<string> declaredLayer = null)
		{
			try
			{
				using(TemplateWriter wt = TemplateWriter.FromFile(fileName))
				{
					wt.WriteDefaultTemplate(template, declaredLayer);
				}
			}
			catch(Exception e)
			{
				if(TemplateReader.FileExists(fileName))
				{
					TemplateWriter.DeleteFile(fileName);
				}
				throw e;
			}
		}
	}
}

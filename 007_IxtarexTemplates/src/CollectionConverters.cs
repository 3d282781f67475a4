using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixtarex.Templates
{
	/// <summary>
	/// Converts arrays to <see cref="TArray"/> nodes and back. Elements are index nodes, so
	/// templatable elements are written as references like properties are.
	/// </summary>
	public class ArrayConverter : DefaultConverter
	{
		public ArrayConverter() : base(typeof(Array))
		{
		}

		protected override TNode CreateTemplateNode(object instance, TemplateContext context)
		{
			return new TArray();
		}

		/// <summary>
		/// The array is sized by the index nodes it will receive, its own and those of its bases.
		/// </summary>
		protected override object CreateInstance(Type type, TNode node, TemplateContext context)
		{
			return Array.CreateInstance(type.GetElementType(), node.ExtendedNodes(TNameType.Index).Count());
		}

		protected override IEnumerable<TName> GetNodeNames(object instance)
		{
			return CollectionConverter.IndexNames(((Array)instance).Length);
		}

		public override Type GetNodeTargetType(object instance, TName name)
		{
			if(name.Type == TNameType.Index)
				return instance.GetType().GetElementType();
			return base.GetNodeTargetType(instance, name);
		}

		public override object GetNodeValue(object instance, TName name, TemplateContext context)
		{
			Array array = (Array)instance;
			int index = CollectionConverter.ParseIndex(name);
			if(index >= 0 && index < array.Length)
				return array.GetValue(index);

			TemplateContext.GetErrorHandler(context).OnPropertyNotFound(instance, name);
			return null;
		}

		public override void SetNodeValue(object instance, TName name, object value, TemplateContext context)
		{
			Array array = (Array)instance;
			int index = CollectionConverter.ParseIndex(name);
			if(index >= 0 && index < array.Length)
				array.SetValue(value, index);
			else
				TemplateContext.GetErrorHandler(context).OnPropertyNotFound(instance, name);
		}
	}

	/// <summary>
	/// Converts lists to <see cref="TArray"/> nodes and back.
	/// </summary>
	public class ListConverter : DefaultConverter
	{
		public ListConverter() : base(typeof(IList))
		{
		}

		protected override TNode CreateTemplateNode(object instance, TemplateContext context)
		{
			return new TArray();
		}

		protected override IEnumerable<TName> GetNodeNames(object instance)
		{
			return CollectionConverter.IndexNames(((IList)instance).Count);
		}

		public override Type GetNodeTargetType(object instance, TName name)
		{
			if(name.Type == TNameType.Index)
				return CollectionConverter.GetGenericArguments(instance.GetType(), typeof(IList<>))?[0] ?? typeof(object);
			return base.GetNodeTargetType(instance, name);
		}

		public override object GetNodeValue(object instance, TName name, TemplateContext context)
		{
			IList list = (IList)instance;
			int index = CollectionConverter.ParseIndex(name);
			if(index >= 0 && index < list.Count)
				return list[index];

			TemplateContext.GetErrorHandler(context).OnPropertyNotFound(instance, name);
			return null;
		}

		/// <summary>
		/// An index past the end grows the list. The gap is filled with default values, which a
		/// later set (such as a late resolved reference) replaces.
		/// </summary>
		public override void SetNodeValue(object instance, TName name, object value, TemplateContext context)
		{
			IList list = (IList)instance;
			int index = CollectionConverter.ParseIndex(name);
			if(index < 0)
			{
				TemplateContext.GetErrorHandler(context).OnPropertyNotFound(instance, name);
				return;
			}

			Type itemType = GetNodeTargetType(instance, name);
			while(list.Count < index)
				list.Add(itemType.IsValueType ? Activator.CreateInstance(itemType) : null);

			if(index < list.Count)
				list[index] = value;
			else
				list.Add(value);
		}
	}

	/// <summary>
	/// Converts dictionaries to <see cref="TObject"/> nodes with one index node per key, and back.
	/// Property names are read as keys too.
	/// </summary>
	public class DictionaryConverter : DefaultConverter
	{
		public DictionaryConverter() : base(typeof(IDictionary))
		{
		}

		protected override IEnumerable<TName> GetNodeNames(object instance)
		{
			return ((IDictionary)instance).Keys.Cast<object>().Select(k => TName.IndexName(Convert.ToString(k, CultureInfo.InvariantCulture)));
		}

		public override Type GetNodeTargetType(object instance, TName name)
		{
			if(name.Type == TNameType.Index || name.Type == TNameType.Property)
				return CollectionConverter.GetGenericArguments(instance.GetType(), typeof(IDictionary<,>))?[1] ?? typeof(object);
			return base.GetNodeTargetType(instance, name);
		}

		public override object GetNodeValue(object instance, TName name, TemplateContext context)
		{
			IDictionary dictionary = (IDictionary)instance;
			object key = GetKey(instance, name);
			if(key != null && dictionary.Contains(key))
				return dictionary[key];

			TemplateContext.GetErrorHandler(context).OnPropertyNotFound(instance, name);
			return null;
		}

		public override void SetNodeValue(object instance, TName name, object value, TemplateContext context)
		{
			object key = GetKey(instance, name);
			if(key != null)
				((IDictionary)instance)[key] = value;
			else
				TemplateContext.GetErrorHandler(context).OnPropertyNotFound(instance, name);
		}

		/// <summary>
		/// The key written in the node name, converted to the dictionary's key type, or null if
		/// it does not convert.
		/// </summary>
		private object GetKey(object instance, TName name)
		{
			if(name.Type != TNameType.Index && name.Type != TNameType.Property)
				return null;

			Type keyType = CollectionConverter.GetGenericArguments(instance.GetType(), typeof(IDictionary<,>))?[0] ?? typeof(object);
			try
			{
				if(keyType.IsEnum)
					return Enum.Parse(keyType, name.Name);
				return keyType == typeof(object) ? name.Name : Convert.ChangeType(name.Name, keyType, CultureInfo.InvariantCulture);
			}
			catch(Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
			{
				return null;
			}
		}
	}

	static class CollectionConverter
	{
		public static IEnumerable<TName> IndexNames(int count)
		{
			return Enumerable.Range(0, count).Select(i => TName.IndexName(i.ToString(CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// The position held in an index name, or -1.
		/// </summary>
		public static int ParseIndex(TName name)
		{
			int index;
			if(name.Type == TNameType.Index && int.TryParse(name.Name, NumberStyles.None, CultureInfo.InvariantCulture, out index))
				return index;
			return -1;
		}

		/// <summary>
		/// The type arguments of the generic interface (such as IList&lt;&gt;) that type implements,
		/// or null.
		/// </summary>
		public static Type[] GetGenericArguments(Type type, Type genericInterface)
		{
			Type implemented = new[] { type }.Concat(type.GetInterfaces())
			                                 .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == genericInterface);
			return implemented?.GetGenericArguments();
		}
	}
}

/*
 * Resolves names through a fixed name-to-type table in both directions. The system subclass
 * preloads the C# keyword names of the primitive types, plus string and DateTime, so templates can
 * declare those types without assembly lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Templates
{
	public class SystemTemplateTypeResolver : DictionaryTemplateTypeResolver
	{
		public SystemTemplateTypeResolver()
			: base(new Dictionary<string, Type> {
				{ "float", typeof(float) },
				{ "double", typeof(double) },
				{ "decimal", typeof(decimal) },
				{ "byte", typeof(byte) },
				{ "short", typeof(short) },
				{ "int", typeof(int) },
				{ "long", typeof(long) },
				{ "sbyte", typeof(sbyte) },
				{ "ushort", typeof(ushort) },
				{ "uint", typeof(uint) },
				{ "ulong", typeof(ulong) },
				{ "bool", typeof(bool) },
				{ "string", typeof(string) },
				{ "DateTime", typeof(DateTime) }
			})
		{
		}
	}

	public class DictionaryTemplateTypeResolver : ITemplateTypeResolver
	{
		private Dictionary<string, Type> dictionary;
		private Dictionary<Type, string> inverse;
		
		public DictionaryTemplateTypeResolver(Dictionary<string, Type> dictionary)
		{
			// The input is copied, so later changes by the caller do not affect lookups.
			this.dictionary = new Dictionary<string, Type>(dictionary);
			// The reverse map is built from the caller's dictionary; ToDictionary throws if two
			// names map to the same type.
			this.inverse = dictionary.ToDictionary(p=>p.Value, p=>p.Key);
		}
		
		#region ITemplateTypeResolver implementation
		
		public Type ResolveTypeFromName(string name)
		{
			Type type;
			// TryGetValue leaves type null on a miss, so unknown names give null.
			dictionary.TryGetValue(name, out type);
			return type;
		}
		
		public string ResolveNameFromType(Type type)
		{
			string name;
			inverse.TryGetValue(type, out name);
			return name;
		}
		
		#endregion
	}

}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Util
{
	/// <summary>
	/// A collection of URL query string parameters, where each key may hold several values.
	/// </summary>
	public class NameValueCollection
	{
		/// <summary>
		/// A key added with a null value is kept with an empty list, so the indexer returns null
		/// for it; later nulls are ignored.
		/// </summary>
		public void Add(string key, string val)
		{
			if (Parameters.ContainsKey(key))
			{
				if (val != null)
				{
					Parameters[key].Add(val);
				}
				return;
			}

			List<string> strs = (val == null ? new List<string>() : new List<string> { val });
			Parameters.Add(key, strs);
		}

		/// <summary>
		/// Returns the value of the first occurence of a specific parameter.
		/// </summary>
		/// <param name="key">The key of the parameter to look for</param>
		/// <returns></returns>
		public string this[string key]
		{
			get
			{
				if (Parameters.ContainsKey(key))
				{
					return Parameters[key]
						.FirstOrDefault();
				}
				return null;
			}
		}

		/// <summary>
		/// Returns the value of a specific occurence of a specified parameter.
		/// </summary>
		/// <param name="key">The key of the parameter to look for</param>
		/// <param name="index">The 0 based index of the occurence to return.</param>
		/// <returns></returns>
		public string this[string key, int index]
		{
			get
			{
				if (Parameters.ContainsKey(key))
				{
					List<string> values = Parameters[key];
					// Only the upper bound is checked; a negative index throws.
					if (index < values.Count)
					{
						return Parameters[key][index];
					}
				}
				return null;
			}
		}
		
		/// <summary>
		/// Keys use default ordinal string comparison, so lookups are case sensitive.
		/// </summary>
		private Dictionary<string, List<string>> Parameters = new Dictionary<string, List<string>>();
	}
}

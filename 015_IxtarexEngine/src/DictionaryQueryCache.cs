using System;
using System.Collections.Generic;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A generic query cache for queries that return the same value for the same query key. It stores the type provided
	/// as the generic type <see cref="TQueryKey"/> as the queries and the <see cref="TResultValue"/> as the results for
	/// these queries. It is designed to be fast in searching and accessing for a given query key (to retrieve the value of the result)
	/// and for a given result value (because a one result can have many query keys), useful, for example, on removing multiple queries
	/// via a query key.
	/// </summary>
	/// <typeparam name="TQueryKey"><see cref="Type"/> of the query type.</typeparam>
	/// <typeparam name="TResultValue"><see cref="Type"/> of the result type.</typeparam>
	public class DictionaryQueryCache<TQueryKey, TResultValue>
	{
		/// <summary>
		/// Get result from <see cref="queryKey"/>
		/// </summary>
		/// <param name="queryKey">Query identification</param>
		/// <param name="result">The result if exists a <see cref="queryKey"/></param>
		/// <returns>True if has a result else <see cref="result"/> = default</returns>
		public bool TryGetResult(TQueryKey queryKey, out TResultValue result)
		{
			lock (_lock)
			{
				return Results.TryGetValue(queryKey, out result);
			}
		}
		/// <summary>
		/// Get result from <see cref="queryKey"/>
		/// </summary>
		/// <param name="queryKey">Query identification</param>
		/// <returns>Result or default</returns>
		public TResultValue GetResult(TQueryKey queryKey)
		{
			TResultValue resultValue = default(TResultValue);
			lock (_lock)
			{
				Results.TryGetValue(queryKey, out resultValue);
			}
			return resultValue;
		}
		/// <summary>
		/// Adds the relation between the <see cref="queryKey"/> and the <see cref="resultKey"/> to the <see cref="DictionaryQueryCache{TQueryKey, TResultValue}"/>.
		/// </summary>
		/// <param name="queryKey">The query that generates the <see cref="resultKey"/>.</param>
		/// <param name="resultKey">The result generated from the <see cref="queryKey"/>.</param>
		public void Add(TQueryKey queryKey, TResultValue resultKey)
		{
			lock (_lock)
			{
				// Null keys throw. For value types this comparison is always false.
				if (queryKey == null || resultKey == null)
				{
					throw new ArgumentNullException();
				}
				// Add query if it is not already present.
				if (Results.ContainsKey(queryKey))
				{
					// The first result stored for a query wins, and a later Add with a different
					// result is ignored without error.
					return;
				}
				Results.Add(queryKey, resultKey);

				// Add to reverse lookup -
				// add query to the key that represents a query
				if (!ReverseLookup.ContainsKey(resultKey))
				{
					// Each result keeps the set of all queries that map to it, so RemoveResultKey
					// can drop them in one pass.
					ReverseLookup.Add(resultKey, new HashSet<TQueryKey>());
				}
				ReverseLookup[resultKey].Add(queryKey);
			}
		}
		/// <summary>
		/// Removes the relation of all query keys related to the <see cref="resultKey"/>.
		/// </summary>
		/// <param name="resultKey">The result key that is related to one or many query keys.</param>
		public void RemoveResultKey(TResultValue resultKey)
		{
			lock (_lock)
			{
				if (ReverseLookup.ContainsKey(resultKey))
				{
					// Iterating the set while removing from Results is fine because they are
					// different collections.
					foreach (var queryKey in ReverseLookup[resultKey])
					{
						Results.Remove(queryKey);
					}

					ReverseLookup.Remove(resultKey);
				}
			}
		}
		/// <summary>
		/// Removes the relation of <see cref="queryKey"/> with its <see cref="TResultValue"/>.
		/// </summary>
		/// <param name="queryKey">The query key that shall be removed.</param>
		public void RemoveQueryKey(TQueryKey queryKey)
		{
			lock (_lock)
			{
				if (Results.ContainsKey(queryKey))
				{
					// This keeps both maps in step. When the last query of a result is removed,
					// the result stays in ReverseLookup with an empty set.
					ReverseLookup[Results[queryKey]].Remove(queryKey);
					Results.Remove(queryKey);
				}
			}
		}
		/// <summary>
		/// Clears all <see cref="TQueryKey"/>.
		/// </summary>
		public void Clear()
		{
			lock (_lock)
			{
				Results.Clear();
				ReverseLookup.Clear();
			}
		}
		object _lock = new object();
		Dictionary<TQueryKey, TResultValue> Results = new Dictionary<TQueryKey, TResultValue>();
		/// <summary>
		/// Every query in Results appears in the set stored for its result.
		/// </summary>
		Dictionary<TResultValue, HashSet<TQueryKey>> ReverseLookup = new Dictionary<TResultValue, HashSet<TQueryKey>>();
	}
}

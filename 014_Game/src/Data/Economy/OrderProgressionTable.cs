/*
 * Interface and generic list for per-level order progressions. Get clamps levels below or above
 * the table to the first or last row.
 */
using System;
using System.Linq;
using Game.Data.Generic;

namespace Game.Data.Economy
{
	public interface IOrderProgressionTable
	{
		OrderProgression Get(int level);
		OrderProgression FirstOrDefault(Func<OrderProgression, bool> predicate);
	}

	public class OrderProgressionTable<T> : DataList<T>, IOrderProgressionTable where T : OrderProgression, new()
	{
		public static readonly T DefaultEntry = new T();

		public OrderProgressionTable() : base() { }
		public OrderProgressionTable(string tableName) : base(tableName) { }

		/// <summary>
		/// Assumes rows are sorted ascending by Level. With rows for levels 1, 2 and 5: level 0
		/// gives row 1, level 9 gives row 5, and level 3 is in range but matches nothing, so it
		/// returns DefaultEntry. An empty list also returns DefaultEntry.
		/// </summary>
		public T Get(int level)
		{
			if (Count == 0)
			{
				return DefaultEntry;
			}

			else if (level < this[0].Level)
			{
				return this[0];
			}

			else if (level > (this[Count - 1]).Level)
			{
				return this[Count - 1];
			}

			else
			{
				return this.FirstOrDefault(e => e.Level == level) ?? DefaultEntry;
			}
		}

		OrderProgression IOrderProgressionTable.Get(int level) => Get(level);
		OrderProgression IOrderProgressionTable.FirstOrDefault(Func<OrderProgression, bool> predicate) => this.FirstOrDefault(predicate);
	}
}

/*
 * Lazy holder for a named game data table. SetValue records the name and drops any table already
 * loaded, and the first read through EnsureLoaded asks the subclass to load the table once.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Utils;
using Game.Utils.Extensions;

namespace Game.Data.Generic
{
	public abstract class DataTable<T> : SmartTableLoader.ISmartCell where T : class, IGameDataType
	{
		private string _value = null;
		private GameDataTable<T> _table = null;

		protected void EnsureLoaded()
		{
			// The flag is set before loading, so a missing name or a null result is not retried
			// until SetValue runs again.
			if (!_loaded)
			{
				_loaded = true;
				if (_value != null)
					_table = LoadTable(_value);
			}
		}

		private void _Unload()
		{
			Unload();
			_table = null;
			_loaded = false;
		}

		protected abstract void   Unload();
		protected abstract GameDataTable<T> LoadTable(string tableName);

		public void SetValue(object value)
		{
			// A null value is ignored and the current table is kept; any other value is stored
			// through ToString.
			if (value != null)
			{
				_Unload();
				_value = value.ToString();
			}
		}

		public string Value => _value;
		public string TableName => _value;
		/// <summary>
		/// False when no name was set or the subclass found no table.
		/// </summary>
		public bool   IsValid   { get { EnsureLoaded(); return _table != null; } }

		#region Constructors

		private bool _loaded = false;

		public DataTable() { }
		public DataTable(string tableName) => SetValue(tableName);

		#endregion

		public IEnumerable<T> Entries
		{
			get { EnsureLoaded(); return _table ?? Enumerable.Empty<T>(); }
		}

		public override string ToString() => "Table:" + GetType().Name + "(" + TableName.ToDebug() + ")";
	}
}

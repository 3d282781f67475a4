/*
 * Expansion rows with an unlock level and a cost table name, plus static helpers that turn the
 * table's Ids into choice dictionaries.
 */
using Game.Data.Generic;
using Game.Data.Progression;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.TableLoader;
using static Ixtarex.Engine.World;
using System.Linq;
using System.Collections.Generic;
using Game.Utils;

namespace Game.Data.Economy
{
	public static class Expansions
	{
		private static GameDataTableDict<string, Expansion> _table;
		public static GameDataTableDict<string, Expansion> Table
		{
			get { return _table ?? (_table = GameDatabase.FindDict<string, Expansion>("Expansions")); }
		}

		public static Dictionary<string, string> Choices
		{
			get { return Table.ToDictionary(r => r.Id, r => r.Id); }
		}

		public static Dictionary<string, string> ChoicesWithEmpty
		{
			get
			{
				// An empty key is put first. A row whose Id is empty would collide with it, and
				// ToDictionary throws on duplicate keys.
				var dict = new Dictionary<string, string> { { string.Empty, string.Empty } }.Concat(Choices);
				return dict.ToDictionary(p => p.Key, p => p.Value);
			}
		}
	}

	public class Expansion : BaseData, GenericElement<string>
	{
		private TokenTable _costTable;
		public string Id { get { return ID; } }
		public string ID { get; set; } = string.Empty;
		public int UnlockLevel { get; set; } = 1;
		public string CostTableID { get; set; } = string.Empty;

		public TokenTable CostTable
		{
			// Built from CostTableID on first read and cached, so later changes to CostTableID are
			// not reflected.
			get { return _costTable ?? (_costTable = new TokenTable(CostTableID)); }
		}
	}
}

/*
 * Provides lazily loaded, cached lookups of the tutorial data tables by name. Tutorials.Table
 * merges the base and FaceOff save-point tables into one list, and the base table can be switched
 * at runtime.
 */
using System.Linq;
using EngineOnline;
using System.Collections.Generic;
using Ixtarex.Rpc;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Templates;
using Game.Data;
using Game.Data.Generic;
using Game.Data.Events;
using Game;

namespace Game.Data.Tutorial {
public static class Tutorials {
	
	/// <summary>
	/// Base entries come first, and the merged list stays cached until SetBaseTableName clears it.
	/// </summary>
	public static List<Tutorial> Table { get => _table ?? (_table = Tutorials_Base.Table.Concat(Tutorials_FaceOff.Table).ToList()); }
	private static List<Tutorial> _table;

	/// <summary>
	/// Clears the merged cache even when the switch fails, so the next read rebuilds from whichever
	/// base table is current.
	/// </summary>
	public static string SetBaseTableName(string tableName) {
		var resultTableName = Tutorials_Base.SetTableName(tableName);
		_table = null;
		return resultTableName;
	}
}

internal static class Tutorials_Base {
	public static string SavePointsName { get; private set; } = "Tutorial_SavePoints";
	/// <summary>
	/// A lookup that returns null is not cached, so it is retried on the next read; the same holds
	/// for the tables below.
	/// </summary>
	public static Utils.GameDataTableDict<string, Tutorial> Table { get => _table ?? (_table = Utils.GameDatabase.FindDict<string, Tutorial>(SavePointsName)); }
	private static Utils.GameDataTableDict<string, Tutorial> _table;
	/// <summary>
	/// Switches only when a table with that name exists. The returned name is the one in effect, so
	/// an unknown name returns the previous name.
	/// </summary>
	public static string SetTableName(string tableName) {
		var table = Utils.GameDatabase.FindDict<string, Tutorial>(tableName);
		if (table != null) {
			SavePointsName = tableName;
			_table = table;
		}
		return SavePointsName;
	}
}

public static class Tutorials_FaceOff {
	public const string TableName = "Tutorial_FaceOff_SavePoints";
	public static Utils.GameDataTableDict<string, Tutorial> Table { get => _table ?? (_table = Utils.GameDatabase.FindDict<string, Tutorial>(TableName)); }
	private static Utils.GameDataTableDict<string, Tutorial> _table;
}


public static class Characters {
	
	public static Utils.GameDataTableDict<string, Character> Table { get => _table ?? (_table = Utils.GameDatabase.FindDict<string, Character>("Tutorial_Characters")); }
	private static Utils.GameDataTableDict<string, Character> _table;
}

public static class Placeholders {
	
	public static Utils.GameDataTableDict<string, TutorialPlaceholder> Table { get => _table ?? (_table = Utils.GameDatabase.FindDict<string, TutorialPlaceholder>("Tutorial_Placeholders")); }
	private static Utils.GameDataTableDict<string, TutorialPlaceholder> _table;
}

public static class Notifications {
	
	public static Utils.GameDataTableDict<string, Notification> Table { get => _table ?? (_table = Utils.GameDatabase.FindDict<string, Notification>("Tutorial_TutorialSteps")); }
	private static Utils.GameDataTableDict<string, Notification> _table;
}


} // namespace

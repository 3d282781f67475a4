/*
 * Base record for table rows. It carries the row's table position, an optional merged position
 * that overrides it, and a version scope, and it offers a static check of data-scope flags against
 * the current level settings.
 */
using System;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.TableLoader;

namespace Game.Data.Generic
{
	public class BaseData : IGameDataType
	{
		[Flags]
		public enum EDataScopeFlag
		{
			None			= 0,
			Debug			= 1 << 0,
			Production		= 1 << 1,
			FutureUpdate	= 1 << 2,

			/// <summary>
			/// Both defaults combine all three scope bits.
			/// </summary>
			ClientDefault	= Debug | Production | FutureUpdate,
			ServerDefault	= Debug | Production | FutureUpdate,
		}

		/// <summary>
		/// Prefers the merged index once one has been set; otherwise it uses the table index, which
		/// is -1 until assigned.
		/// </summary>
		public int Index => _mergedIndex ?? TableIndex;

		#region Table

		public int TableIndex { get; private set; } = -1;

		internal void SetTableIndex(int index) => TableIndex = index;

		private int? _mergedIndex;

		internal void SetMergedIndex(int? index) => _mergedIndex = index;

		#endregion

		#region Version

		public EVersionScope VersionScope { get; set; } = EVersionScope.All;

		public virtual EVersionScope GetVersionScope() => VersionScope;

		#endregion

		#region DataScope

		public static bool IsActiveDataScope(EDataScopeFlag dataScope)
		{
			var scope = GameDll.World.GetLevelSettings()?.ActiveDataScope ?? EDataScopeFlag.None;

			// Any shared bit is enough: Debug (1) against an active Production|FutureUpdate (6)
			// gives 0, so false. Without level settings the scope is None and the result is false.
			return (dataScope & scope) != 0;
		}

		#endregion

		#region Debug

		public override string ToString()
		{
			if (this is GenericElement<string> ges)
				return $"{GetType().Name}#{TableIndex}(\"{ges.Id}\")";

			return $"{GetType().Name}#{TableIndex}";
		}

		#endregion
	}
}

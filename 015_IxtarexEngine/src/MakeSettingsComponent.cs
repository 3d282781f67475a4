/*
 * Holds six build settings for pack compression and for local and remote cache defaults, and lets
 * callers read and write them by integer token through IFastAccess. ResolveFastToken turns a
 * type-and-member key into a token. A member declared here gets its local token tagged with the
 * current depth; any other member is resolved by the base settings class one level deeper.
 * SetFastValue and GetFastValue take that depth back apart. A nonzero level goes to the base class
 * with one level removed, and level zero picks one of this class's properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Editor-only settings for pack compression and the local and remote caches, written to the
	/// TalrolinMakeConfig JSON file. Each property is also reachable by a numeric token through
	/// IFastAccess.
	/// </summary>
	[Component("Settings/MakeSettingsComponent", true)]
	[KeepInHeadlessMode(true)]
	[EditorOnly]
	public class MakeSettingsComponent : AbstractSettingsComponent, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Static map, shared by all instances, from each (type, member) key of this class to its
		/// local token 1 to 6; it is built on the first ResolveFastToken call.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Synchronized on a static method locks the type, so the lazy build of the map cannot run
		/// twice at once and no lookup sees a half-filled dictionary.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int ResolveFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (MakeSettingsComponent.__FastAccessMap == null)
			{
				MakeSettingsComponent.__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(6)
				{
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MakeSettingsComponent", "TalrolinMakePackCompressEnabled"),
						1
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MakeSettingsComponent", "TalrolinMakePackCompressType"),
						2
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MakeSettingsComponent", "TalrolinMakeUseLocalCacheByDefault"),
						3
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MakeSettingsComponent", "TalrolinMakeLocalCacheMaxDuplicate"),
						4
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MakeSettingsComponent", "TalrolinMakeRemoteLocalCacheByDefault"),
						5
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MakeSettingsComponent", "TalrolinMakeRemoteCacheMaxDuplicate"),
						6
					}
				};
			}
			int result;
			// A key not declared here goes to the base settings class with level + 1, so an
			// inherited member comes back tagged with the depth of the class that owns it.
			if (!MakeSettingsComponent.__FastAccessMap.TryGetValue(fastTokenKey, out result))
			{
				result = AbstractSettingsComponent.GetAbstractSettingsFastToken(fastTokenKey, level + 1);
			}
			else
			{
				// The top byte carries the inheritance depth and the low 24 bits carry the local
				// token. For example, TalrolinMakeLocalCacheMaxDuplicate found one level down gives 4 |
				// (1 << 24) = 16777220.
				result |= level << 24;
			}
			return result;
		}

		/// <summary>
		/// Exported to the TalrolinMakeConfig JSON file under the dotted key below; Category groups
		/// it with the other pack setting in the property grid.
		/// </summary>
		[Category("TalrolinMake-Pack"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new string[]
		{
			"talrolin_make.packCompress"
		})]
		public bool TalrolinMakePackCompressEnabled
		{
			get;
			set;
		}

		[Category("TalrolinMake-Pack"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new string[]
		{
			"talrolin_make.packCompressType"
		})]
		public string TalrolinMakePackCompressType
		{
			get;
			set;
		}

		[Category("TalrolinMake-Cache"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new string[]
		{
			"talrolin_make.useLocalCacheByDefault"
		})]
		public bool TalrolinMakeUseLocalCacheByDefault
		{
			get;
			set;
		}

		[Category("TalrolinMake-Cache"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new string[]
		{
			"talrolin_make.localCacheMaxDuplicate"
		})]
		public int TalrolinMakeLocalCacheMaxDuplicate
		{
			get;
			set;
		}

		/// <summary>
		/// The export key is talrolin_make.useRemoteCacheByDefault, so this flag is written as the
		/// remote cache default whatever its property name says.
		/// </summary>
		[Category("TalrolinMake-Cache"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new string[]
		{
			"talrolin_make.useRemoteCacheByDefault"
		})]
		public bool TalrolinMakeRemoteLocalCacheByDefault
		{
			get;
			set;
		}

		[Category("TalrolinMake-Cache"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.TalrolinMakeConfig, new string[]
		{
			"talrolin_make.remoteCacheMaxDuplicate"
		})]
		public int TalrolinMakeRemoteCacheMaxDuplicate
		{
			get;
			set;
		}

		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level means the token belongs to an ancestor; passing level - 1 removes
			// one step per class until the owning class sees zero.
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			// Each cast unboxes, so the value must be boxed as exactly the property's type: a
			// boxed long for an int setting throws, and so does null for a bool setting.
			if (token == 1)
			{
				this.TalrolinMakePackCompressEnabled = (bool)value;
				return;
			}
			if (token == 2)
			{
				this.TalrolinMakePackCompressType = (string)value;
				return;
			}
			if (token == 3)
			{
				this.TalrolinMakeUseLocalCacheByDefault = (bool)value;
				return;
			}
			if (token == 4)
			{
				this.TalrolinMakeLocalCacheMaxDuplicate = (int)value;
				return;
			}
			if (token == 5)
			{
				this.TalrolinMakeRemoteLocalCacheByDefault = (bool)value;
				return;
			}
			// At level zero, any token other than 1 to 6 raises FastAccessException instead of
			// being ignored.
			if (token != 6)
			{
				throw new Ixtarex.Aspects.FastAccessException(token);
			}
			this.TalrolinMakeRemoteCacheMaxDuplicate = (int)value;
		}

		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			// The bool and int properties come back boxed, so callers must unbox them to the exact
			// type.
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			if (token == 1)
			{
				return this.TalrolinMakePackCompressEnabled;
			}
			if (token == 2)
			{
				return this.TalrolinMakePackCompressType;
			}
			if (token == 3)
			{
				return this.TalrolinMakeUseLocalCacheByDefault;
			}
			if (token == 4)
			{
				return this.TalrolinMakeLocalCacheMaxDuplicate;
			}
			if (token == 5)
			{
				return this.TalrolinMakeRemoteLocalCacheByDefault;
			}
			if (token == 6)
			{
				return this.TalrolinMakeRemoteCacheMaxDuplicate;
			}
			throw new Ixtarex.Aspects.FastAccessException(token);
		}
	}
}

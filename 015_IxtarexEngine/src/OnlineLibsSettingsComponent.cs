/*
 * Stores the ads popup layouts, the ad frame delays and the CRM instant pointcut names, which the
 * settings exporter writes to the Glue JSON file. It gives token access to them through
 * IFastAccess in the same two steps as MakeSettingsComponent. ResolveFastToken maps a member key
 * to a local token with the depth in the top byte and falls back to the base settings class on a
 * miss. SetFastValue and GetFastValue send nonzero levels down to the base class with one level
 * removed. The nested AdsLayout has its own token map but no base class, so it resolves and
 * dispatches only its own nine float members.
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
	/// Kept in headless mode, and, unlike MakeSettingsComponent, it has no EditorOnly attribute.
	/// </summary>
	[Component("Settings/OnlineLibsSettingsComponent", true)]
	[KeepInHeadlessMode(true)]
	public class OnlineLibsSettingsComponent : AbstractSettingsComponent, Ixtarex.Aspects.IFastAccess
	{
		/// <summary>
		/// Key-to-token map for the seven properties below, tokens 1 to 7, created lazily under the
		/// type lock.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int ResolveFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (OnlineLibsSettingsComponent.__FastAccessMap == null)
			{
				OnlineLibsSettingsComponent.__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(7)
				{
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent", "AdsPortraitDefaultLayout"),
						1
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent", "AdsPortraitDefaultAnimatedLayout"),
						2
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent", "AdsLandscapeDefaultLayout"),
						3
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent", "AdsLandscapeDefaultAnimatedLayout"),
						4
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent", "AdsFramesDelayAfterResume"),
						5
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent", "AdsFramesDelayAfterLoading"),
						6
					},
					{
						new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent", "CrmInstantPointcuts"),
						7
					}
				};
			}
			int result;
			// Unknown keys go to the base class one level deeper; a hit gets the current level in
			// bits 24 and up, so AdsFramesDelayAfterLoading at level 0 resolves to 6 | (0 << 24) =
			// 6.
			if (!OnlineLibsSettingsComponent.__FastAccessMap.TryGetValue(fastTokenKey, out result))
			{
				result = AbstractSettingsComponent.GetAbstractSettingsFastToken(fastTokenKey, level + 1);
			}
			else
			{
				result |= level << 24;
			}
			return result;
		}

		/// <summary>
		/// Browsable(false) keeps the four layout objects out of the property grid. Each is
		/// exported to the Glue file under a key sequence starting ads, PopupPosition, followed by
		/// the orientation and then DefaultLayout or DefaultAnimatedLayout.
		/// </summary>
		[Browsable(false), Category("Ads"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new string[]
		{
			"ads",
			"PopupPosition",
			"Portrait",
			"DefaultLayout"
		})]
		public OnlineLibsSettingsComponent.AdsLayout AdsPortraitDefaultLayout
		{
			get;
			set;
		}

		[Browsable(false), Category("Ads"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new string[]
		{
			"ads",
			"PopupPosition",
			"Portrait",
			"DefaultAnimatedLayout"
		})]
		public OnlineLibsSettingsComponent.AdsLayout AdsPortraitDefaultAnimatedLayout
		{
			get;
			set;
		}

		[Browsable(false), Category("Ads"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new string[]
		{
			"ads",
			"PopupPosition",
			"Landscape",
			"DefaultLayout"
		})]
		public OnlineLibsSettingsComponent.AdsLayout AdsLandscapeDefaultLayout
		{
			get;
			set;
		}

		[Browsable(false), Category("Ads"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new string[]
		{
			"ads",
			"PopupPosition",
			"Landscape",
			"DefaultAnimatedLayout"
		})]
		public OnlineLibsSettingsComponent.AdsLayout AdsLandscapeDefaultAnimatedLayout
		{
			get;
			set;
		}

		/// <summary>
		/// Frame counts with no range check here, so zero or negative values pass through
		/// unchanged.
		/// </summary>
		[Category("Ads"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new string[]
		{
			"ads",
			"framesDelayAfterResume"
		})]
		public int AdsFramesDelayAfterResume
		{
			get;
			set;
		}

		[Category("Ads"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new string[]
		{
			"ads",
			"framesDelayAfterLoading"
		})]
		public int AdsFramesDelayAfterLoading
		{
			get;
			set;
		}

		[Category("CRM"), AbstractSettingsComponent.ExportSettings(ExporterSettingsComponent.FileType.Json, ExporterSettingsComponent.FileId.Glue, new string[]
		{
			"instantPointcut"
		})]
		public List<string> CrmInstantPointcuts
		{
			get;
			set;
		}

		/// <summary>
		/// Reads the switcher address from the launch arguments on GameApplication.Instance and
		/// uses a fixed default only when that argument is null.
		/// </summary>
		public static string EnvironmentSwitcherUrl
		{
			get
			{
				return GameApplication.Instance.Args.EnvironmentSwitcherUrl ?? "https://switcher.example/";
			}
		}

		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			// Layout and list tokens use reference casts, so null is accepted for them; tokens 5
			// and 6 unbox and need a boxed int exactly.
			switch (token)
			{
			case 1:
				this.AdsPortraitDefaultLayout = (OnlineLibsSettingsComponent.AdsLayout)value;
				return;
			case 2:
				this.AdsPortraitDefaultAnimatedLayout = (OnlineLibsSettingsComponent.AdsLayout)value;
				return;
			case 3:
				this.AdsLandscapeDefaultLayout = (OnlineLibsSettingsComponent.AdsLayout)value;
				return;
			case 4:
				this.AdsLandscapeDefaultAnimatedLayout = (OnlineLibsSettingsComponent.AdsLayout)value;
				return;
			case 5:
				this.AdsFramesDelayAfterResume = (int)value;
				return;
			case 6:
				this.AdsFramesDelayAfterLoading = (int)value;
				return;
			case 7:
				this.CrmInstantPointcuts = (System.Collections.Generic.List<string>)value;
				return;
			default:
				throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}

		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
			case 1:
				return this.AdsPortraitDefaultLayout;
			case 2:
				return this.AdsPortraitDefaultAnimatedLayout;
			case 3:
				return this.AdsLandscapeDefaultLayout;
			case 4:
				return this.AdsLandscapeDefaultAnimatedLayout;
			case 5:
				return this.AdsFramesDelayAfterResume;
			case 6:
				return this.AdsFramesDelayAfterLoading;
			// The list reference itself is returned, so a caller that changes it changes this
			// component's setting.
			case 7:
				return this.CrmInstantPointcuts;
			default:
				throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}

		/// <summary>
		/// One popup placement: four edges, four offsets and an aspect ratio, all floats. It
		/// implements IFastAccess directly, with no base settings class behind it.
		/// </summary>
		[FastAccess]
		public class AdsLayout : Ixtarex.Aspects.IFastAccess
		{
			/// <summary>
			/// Tokens 1 to 9 follow the order below; each number must match its case in
			/// SetFastValue and GetFastValue.
			/// </summary>
			private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

			[MethodImpl(MethodImplOptions.Synchronized)]
			protected static int ResolveFastToken(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
			{
				if (OnlineLibsSettingsComponent.AdsLayout.__FastAccessMap == null)
				{
					OnlineLibsSettingsComponent.AdsLayout.__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(9)
					{
						{
							new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent/AdsLayout", "leftOffset"),
							1
						},
						{
							new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent/AdsLayout", "right"),
							2
						},
						{
							new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent/AdsLayout", "bottom"),
							3
						},
						{
							new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent/AdsLayout", "top"),
							4
						},
						{
							new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent/AdsLayout", "bottomOffset"),
							5
						},
						{
							new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent/AdsLayout", "topOffset"),
							6
						},
						{
							new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent/AdsLayout", "aspectRatio"),
							7
						},
						{
							new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent/AdsLayout", "rightOffset"),
							8
						},
						{
							new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.OnlineLibsSettingsComponent/AdsLayout", "left"),
							9
						}
					};
				}
				int result;
				// The TryGetValue result is not checked, so an unknown key leaves result at 0 and
				// only the level bits are set. For example, level 2 gives 2 << 24 = 33554432.
				OnlineLibsSettingsComponent.AdsLayout.__FastAccessMap.TryGetValue(fastTokenKey, out result);
				result |= level << 24;
				return result;
			}

			public float leftOffset
			{
				get;
				set;
			}

			public float right
			{
				get;
				set;
			}

			public float bottom
			{
				get;
				set;
			}

			public float top
			{
				get;
				set;
			}

			public float bottomOffset
			{
				get;
				set;
			}

			public float topOffset
			{
				get;
				set;
			}

			public float aspectRatio
			{
				get;
				set;
			}

			public float rightOffset
			{
				get;
				set;
			}

			public float left
			{
				get;
				set;
			}

			void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
			{
				// With no base class to defer to, a nonzero level returns without doing anything
				// instead of being routed or rejected.
				if (level != 0)
				{
					return;
				}
				switch (token)
				{
				case 1:
					// Values must be boxed floats; a boxed double or int throws
					// InvalidCastException on unboxing.
					this.leftOffset = (float)value;
					return;
				case 2:
					this.right = (float)value;
					return;
				case 3:
					this.bottom = (float)value;
					return;
				case 4:
					this.top = (float)value;
					return;
				case 5:
					this.bottomOffset = (float)value;
					return;
				case 6:
					this.topOffset = (float)value;
					return;
				case 7:
					this.aspectRatio = (float)value;
					return;
				case 8:
					this.rightOffset = (float)value;
					return;
				case 9:
					this.left = (float)value;
					return;
				default:
					throw new Ixtarex.Aspects.FastAccessException(token);
				}
			}

			object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
			{
				// A nonzero level yields null instead of throwing, the same way SetFastValue
				// returns silently.
				if (level != 0)
				{
					return null;
				}
				switch (token)
				{
				case 1:
					return this.leftOffset;
				case 2:
					return this.right;
				case 3:
					return this.bottom;
				case 4:
					return this.top;
				case 5:
					return this.bottomOffset;
				case 6:
					return this.topOffset;
				case 7:
					return this.aspectRatio;
				case 8:
					return this.rightOffset;
				case 9:
					return this.left;
				// At level zero, tokens outside 1 to 9 throw FastAccessException.
				default:
					throw new Ixtarex.Aspects.FastAccessException(token);
				}
			}
		}
	}
}

/*
 * Shows a locked achievement group slot. SetContent puts the caller's image in place of the
 * current image child and, when the group has an unlock token, fills feature_text with a
 * localized, upper-cased unlock-level message. The remaining members read and write the slot's
 * fields through integer tokens. A static map, built on first lookup, turns a class-and-field key
 * into one of those tokens.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game.Data.Economy;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Achievements
{
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Achievements\\AchievementGroupLocked.cs", "", 12)]
	[UIAsset("Menus/UITemplates/achievements/slot_locked.ui")]
	public class AchievementGroupLocked : ContainerControl, IFastAccess
	{
		/// <summary>
		/// A placeholder bitmap is added as a child at once, so SetContent always has an existing
		/// _image child to remove before adding the new one.
		/// </summary>
		public AchievementGroupLocked()
		{
			this._image = new BitmapBase();
			this.AddChild(this._image);
		}

		/// <summary>
		/// The order matters: the old image child is removed before the field is overwritten,
		/// otherwise it would stay attached beside the new one. The data is stored before the
		/// unlock check reads it.
		/// </summary>
		public void SetContent(AchievementGroup data, BitmapBase image)
		{
			this._data = data;
			base.RemoveChild(this._image);
			this._image = image;
			this.AddChild(this._image);
			// With no unlock token the text is not touched and keeps whatever it showed before.
			// feature_text is assigned in this class only through token 7 of SetFastValue.
			if (this._data.UnlockToken != null)
			{
				this.feature_text.Text = "menu.MARKET_UNLOCKS_AT".LocString(new object[]
				{
					this._data.UnlockLevel
				}).ToLocalUpper();
			}
		}

		private void InitializeEvents()
		{
		}

		/// <summary>
		/// A nonzero level means the token belongs to a base class, so the call is passed down with
		/// the level reduced by one. At level 0, tokens 1 to 7 map to the fields in declaration
		/// order, and any other token throws FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
			case 1:
				this._data = (AchievementGroup)value;
				return;
			case 2:
				this._image = (BitmapBase)value;
				return;
			case 3:
				this.bg = (BitmapBase)value;
				return;
			case 4:
				this.bga = (NineSliceSprite)value;
				return;
			case 5:
				this.glow = (ImageSprite)value;
				return;
			case 6:
				this.lock_ico = (ImageSprite)value;
				return;
			case 7:
				this.feature_text = (TextBase)value;
				return;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// This mirrors SetFastValue: the same level rule applies and the same tokens map to the
		/// same fields.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
			case 1:
				return this._data;
			case 2:
				return this._image;
			case 3:
				return this.bg;
			case 4:
				return this.bga;
			case 5:
				return this.glow;
			case 6:
				return this.lock_ico;
			case 7:
				return this.feature_text;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Because the method is static and synchronized, calls lock on the type, so the lazy map
		/// is built by one caller at a time. Each key pairs the assembly-qualified class name with
		/// a field name.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static int GetAchievementGroupLockedFastToken(FastTokenKey fastTokenKey, int level)
		{
			if (AchievementGroupLocked.__FastAccessMap == null)
			{
				AchievementGroupLocked.__FastAccessMap = new Dictionary<FastTokenKey, int>(7)
				{
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Achievements.AchievementGroupLocked", "_data"),
						1
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Achievements.AchievementGroupLocked", "_image"),
						2
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Achievements.AchievementGroupLocked", "bg"),
						3
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Achievements.AchievementGroupLocked", "bga"),
						4
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Achievements.AchievementGroupLocked", "glow"),
						5
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Achievements.AchievementGroupLocked", "lock_ico"),
						6
					},
					{
						new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Achievements.AchievementGroupLocked", "feature_text"),
						7
					}
				};
			}
			int num;
			if (AchievementGroupLocked.__FastAccessMap.TryGetValue(fastTokenKey, out num))
			{
				// The field's index goes in the low bits and the level in bits 24 and up. For
				// example, "bg" asked at level 1 gives 3 | (1 << 24) = 16777219.
				return num | level << 24;
			}
			// A key not owned by this class is looked up in ContainerControl one level further up.
			// That keeps the level in the token equal to the number of class steps below this one.
			return ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
		}

		private AchievementGroup _data;

		private BitmapBase _image;

		private BitmapBase bg;

		private NineSliceSprite bga;

		private ImageSprite glow;

		private ImageSprite lock_ico;

		private TextBase feature_text;

		private static Dictionary<FastTokenKey, int> __FastAccessMap;
	}
}

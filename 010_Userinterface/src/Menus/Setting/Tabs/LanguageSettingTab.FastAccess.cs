/*
 * Lets LanguageSettingTab's nine fields be read and written by tokens numbered 1 to 9 in
 * declaration order, and defines the LanguageSupported struct that the other part of the class
 * fills. A static resolver turns a (type, member) key into a token with the level packed from bit
 * 24 up. When the key is not one of this class's own, it asks MenuBase one level deeper.
 * GetFastValue and SetFastValue answer level 0 from their switches and pass any other level to the
 * base class with one level removed.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game;
using Game.Utils;
using Game.Components.PlayerProfile;
using Game.Components.Settings;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.Setting.Tabs
{
	internal partial class LanguageSettingTab : IFastAccess
	{
		/// <summary>
		/// Pairs a language code with its localized display name; there is one entry per supported
		/// language.
		/// </summary>
		private struct LanguageSupported
		{
			public string languageCode;
			public string languageName;
		}
		
		/// <summary>
		/// Created on first resolve and shared by all instances. Its values must agree with the
		/// case labels below.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;
		
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A positive level targets a base-class member, which is forwarded with one level
			// removed.
			if ( level > 0) { base.SetFastValueAtLevel( token, level- 1, value ); }
			else
				switch ( token )
				{
					case 1:
						// Replaces the whole list; the cast throws if the value is of another
						// type.
						this._listLanguageSupported = (List<LanguageSettingTab.LanguageSupported>)value;
						break;
					case 2:
						this._listButton = (List<FancyButton>)value;
						break;
					case 3:
						this._root = (RootManager)value;
						break;
					case 4:
						this._windows = (TopBarWindow)value;
						break;
					case 5:
						this._leftContainer = (ContainerControl)value;
						break;
					case 6:
						this._centerContainer = (ContainerControl)value;
						break;
					case 7:
						this._rightContainer = (ContainerControl)value;
						break;
					case 8:
						// Writes the field only; unlike a button click, it does not apply a
						// language change.
						this.userSettingLanguage = (string)value;
						break;
					case 9:
						this._greaseSetting = (GreaseSettingsComponent)value;
						break;
					// Tokens outside 1 to 9 throw.
					default:
						throw new FastAccessException( token);
				}
		}
		
		object IFastAccess.GetFastValue(int token, int level)
		{
			object returnValue;
			if ( level > 0) { returnValue = base.GetFastValueAtLevel( token, level- 1); }
			else
				switch ( token )
				{
					case 1:
						returnValue = this._listLanguageSupported; break;
					case 2:
						returnValue = this._listButton; break;
					case 3:
						returnValue = this._root; break;
					case 4:
						returnValue = this._windows; break;
					case 5:
						returnValue = this._leftContainer; break;
					case 6:
						returnValue = this._centerContainer; break;
					case 7:
						returnValue = this._rightContainer; break;
					case 8:
						returnValue = this.userSettingLanguage; break;
					case 9:
						returnValue = this._greaseSetting; break;
					default:
						throw new FastAccessException( token);
				}
			return returnValue;
		}
		
		/// <summary>
		/// Synchronized keeps two first callers from both building the table.
		/// </summary>
		[ MethodImpl( MethodImplOptions.Synchronized  ) ]
		protected static int bky( FastTokenKey fastTokenKey , int level )
		{
			if ( __FastAccessMap == null ) __FastAccessMap = new Dictionary<FastTokenKey, int>(9){{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Setting.Tabs.LanguageSettingTab", "_listLanguageSupported"), 1}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Setting.Tabs.LanguageSettingTab", "_listButton"), 2}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Setting.Tabs.LanguageSettingTab", "_root"), 3}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Setting.Tabs.LanguageSettingTab", "_windows"), 4}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Setting.Tabs.LanguageSettingTab", "_leftContainer"), 5}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Setting.Tabs.LanguageSettingTab", "_centerContainer"), 6}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Setting.Tabs.LanguageSettingTab", "_rightContainer"), 7}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Setting.Tabs.LanguageSettingTab", "userSettingLanguage"), 8}, {new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Setting.Tabs.LanguageSettingTab", "_greaseSetting"), 9}};
			int inputToken;
			// Misses go to MenuBase at level + 1. Hits keep the level in the high bits, e.g.
			// _greaseSetting stays 9 at level 0 and becomes 9 | 16777216 = 16777225 at level 1.
			if ( !__FastAccessMap.TryGetValue( fastTokenKey, out inputToken) ) inputToken = MenuBase.GetFastTokenAtLevel( fastTokenKey, level + 1); else inputToken |= level << 24;
			return inputToken;
		}
	}
}

/*
 * Backs a dark edit-mode button built from a UI template, made of a nine-slice background, an
 * image sprite and a text child. Its public properties push values into those children, and
 * Selected tints or clears the background. The IFastAccess members read and write fields and
 * properties by integer token. cru turns a type-and-member key into such a token: keys found here
 * are tagged with the level, and unknown keys are passed up to ContainerControl.
 */
using System.Diagnostics.CodeAnalysis;
using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Sprites;
#pragma warning disable 169, 67
namespace UserInterface.Menus.Buildings
{
	[UIAsset("Menus/UITemplates/edit_mode/btn_editmode_dark.ui")]
	[UIDesignerAttribute("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Buildings\\EditSquareButtonDark.cs", "", 11)]
	public class EditSquareButtonDark : Ixtarex.Engine.UI.Controls.ContainerControl, IFastAccess
	{
		/// <summary>
		/// Built lazily by cru and shared by all instances, it maps each member key of this class
		/// to its local token 1–11.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		private NineSliceSprite btn_editmode_dark_bg;
		public NineSliceSprite Bg {get {return btn_editmode_dark_bg;} }

		private ImageSprite btn_editmode_dark_visual;
		public ImageSprite Ico {get {return btn_editmode_dark_visual;} }

		private bool _selected = false;
		/// <summary>
		/// Setting true tints Bg and setting false clears its color transform, so Bg must already
		/// be assigned; setting the same value again reapplies the same effect.
		/// </summary>
		public bool Selected
		{
			get{ return _selected; }
			set
			{
				_selected = value;
				if (_selected) 
				{
					UserInterface.Utilities.Colorize.Tint(Bg, 0x00ffffff, 0.4f); 
				} 
				else 
				{
					UserInterface.Utilities.Colorize.ClearColorTransform(Bg); 
				}
			}
		}

		private string _text;
		/// <summary>
		/// Stores the value, then copies it to the text child, which must already be set and be a
		/// Textfield, or the cast or the assignment throws.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set 
			{
				_text = value;
				((Textfield)btn_editmode_dark_text).Text = _text;
			}
		}

		private UserInterface.Controls.TextBase btn_editmode_dark_text;
		private string _icoPath;
		/// <summary>
		/// Forwards the path to the image sprite, so that sprite must be assigned before this
		/// setter runs.
		/// </summary>
		public string IcoPath
		{
			get {return _icoPath;}
			set
			{
				_icoPath = value;
				btn_editmode_dark_visual.Path = _icoPath;
			}
		}

		public EditSquareButtonDark (){}
		private void InitializeEvents()
		{
		}

		#region IFastAccess
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level means the token belongs to an ancestor class, so the call goes to
			// base with one level removed.
			if (level != 0) { base.SetFastValueAtLevel(token, level-1, value); return; }
			switch(token)
			{
				// Bg and Ico have only getters, so their tokens are accepted here and nothing is
				// written.
				case 7:
				break;
				case 8:
				break;
				// Tokens 1–6 write the backing fields directly and skip the setters, so no tint,
				// text or path reaches the children.
				case 1:
				_selected = (System.Boolean)value;
				break;
				case 2:
				_text = (string)value;
				break;
				case 3:
				_icoPath = (string)value;
				break;
				case 4:
				btn_editmode_dark_bg = (NineSliceSprite)value;
				break;
				case 5:
				btn_editmode_dark_visual = (ImageSprite)value;
				break;
				case 6:
				btn_editmode_dark_text = (UserInterface.Controls.TextBase)value;
				break;
				// Tokens 9–11 go through the properties, so these do update the background tint,
				// the text child and the sprite path.
				case 9:
				Selected = (System.Boolean)value;
				break;
				case 10:
				Text = (string)value;
				break;
				case 11:
				IcoPath = (string)value;
				break;
				// Any other token at level 0 throws FastAccessException.
				default:
				throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}
		
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0) return base.GetFastValueAtLevel(token, level-1);
			switch(token)
			{
				case 1:
				return _selected;
				case 2:
				return _text;
				case 3:
				return _icoPath;
				case 4:
				return btn_editmode_dark_bg;
				case 5:
				return btn_editmode_dark_visual;
				case 6:
				return btn_editmode_dark_text;
				case 7:
				return Bg;
				case 8:
				return Ico;
				case 9:
				return Selected;
				case 10:
				return Text;
				case 11:
				return IcoPath;
				default:
				throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}
		
		/// <summary>
		/// Synchronized on the type, so the lazy map is built only once even when callers arrive
		/// concurrently.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int cru(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>
			{
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "_selected"), 1},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "_text"), 2},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "_icoPath"), 3},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "btn_editmode_dark_bg"), 4},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "btn_editmode_dark_visual"), 5},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "btn_editmode_dark_text"), 6},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "Bg"), 7},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "Ico"), 8},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "Selected"), 9},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "Text"), 10},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonDark", "IcoPath"), 11},
			};
			int value;
			// A key not in the map is resolved by ContainerControl one level deeper. A key found
			// here keeps its token in the low bits and the level from bit 24 up, so Text at level
			// 2 gives 10 | (2 << 24) = 33554442.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out value)) value = Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else value |= level << 24;
			return value;
		}
		#endregion
	}
}

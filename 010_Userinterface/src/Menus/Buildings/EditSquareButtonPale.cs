/*
 * Backs a bright edit-mode button built from a UI template, made of a nine-slice background, an
 * image sprite and a text child. Text and IcoPath push their values into the text and image
 * children. Through IFastAccess, tokens 1–7 read or write its fields and properties. crv maps a
 * type-and-member key to a token, tagging keys found here with the level and handing unknown keys
 * to ContainerControl.
 */
using System.Diagnostics.CodeAnalysis;
using Ixtarex.Aspects;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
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
	[UIAsset("Menus/UITemplates/edit_mode/btn_editmode_bright.ui")]
	[UIDesignerAttribute("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Buildings\\EditSquareButtonPale.cs", "", 9)]
	public class EditSquareButtonPale : Ixtarex.Engine.UI.Controls.ContainerControl, IFastAccess
	{
		/// <summary>
		/// Built on the first crv call, with tokens 1–7 that are local to this class and unrelated
		/// to the tokens of EditSquareButtonDark.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		private string _text;
		/// <summary>
		/// Sets the backing field, then the text child, which must already be assigned and be a
		/// Textfield, or this throws.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set 
			{
				_text = value;
				((Textfield)btn_editmode_bright_text).Text = _text;
			}
		}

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
				btn_editmode_bright_visual.Path = _icoPath;
			}
		}

		/// <summary>
		/// Within this class these three children are assigned only through fast-access tokens 3–5,
		/// and there is no selection state or background getter.
		/// </summary>
		private NineSliceSprite btn_editmode_bright_bg;
		private ImageSprite btn_editmode_bright_visual;
		private UserInterface.Controls.TextBase btn_editmode_bright_text;
		public EditSquareButtonPale (){}
		private void InitializeEvents()
		{
		}

		#region IFastAccess
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A nonzero level is handed to base with the level reduced by one.
			if (level != 0) { base.SetFastValueAtLevel(token, level-1, value); return; }
			switch(token)
			{
				// Tokens 1–5 set fields directly and skip the setter side effects, while 6 and 7
				// run the setters and update the children.
				case 1:
				_text = (string)value;
				break;
				case 2:
				_icoPath = (string)value;
				break;
				case 3:
				btn_editmode_bright_bg = (NineSliceSprite)value;
				break;
				case 4:
				btn_editmode_bright_visual = (ImageSprite)value;
				break;
				case 5:
				btn_editmode_bright_text = (UserInterface.Controls.TextBase)value;
				break;
				case 6:
				Text = (string)value;
				break;
				case 7:
				IcoPath = (string)value;
				break;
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
				return _text;
				case 2:
				return _icoPath;
				case 3:
				return btn_editmode_bright_bg;
				case 4:
				return btn_editmode_bright_visual;
				case 5:
				return btn_editmode_bright_text;
				case 6:
				return Text;
				case 7:
				return IcoPath;
				default:
				throw new Ixtarex.Aspects.FastAccessException(token);
			}
		}
		
		/// <summary>
		/// The type-level lock keeps the lazy map from being built twice.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static new int crv(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>
			{
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonPale", "_text"), 1},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonPale", "_icoPath"), 2},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonPale", "btn_editmode_bright_bg"), 3},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonPale", "btn_editmode_bright_visual"), 4},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonPale", "btn_editmode_bright_text"), 5},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonPale", "Text"), 6},
				{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Buildings.EditSquareButtonPale", "IcoPath"), 7},
			};
			int value;
			// IcoPath at level 1 yields 7 | (1 << 24) = 16777223, while a key not in the map goes
			// to ContainerControl at level + 1.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out value)) value = Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else value |= level << 24;
			return value;
		}
		#endregion
	}
}

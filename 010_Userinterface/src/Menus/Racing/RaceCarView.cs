/*
 * A menu tile that shows one car's preview image and short name, using the shared static width and
 * a height of 200. The constructor creates both child controls once through Init. SetContent fills
 * them from a car and scales and centers the image, so it must run after construction. The
 * IFastAccess members and cht read, write and resolve the three instance fields by integer token,
 * and pass other levels upward.
 */
using System.Collections.Generic;
using Ixtarex.Util;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.Graphics;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Atlas;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Racing
{
	public class RaceCarView: ContainerControl, IFastAccess
	{
		private global::UserInterface.Controls.BitmapBase _carImage;
		private global::UserInterface.Controls.TextBase _carName;
		private Game.Data.Cars.Car Data;
		/// <summary>
		/// Init copies this into the bounds, so it must be set before views are constructed;
		/// changing it later leaves existing views at their old width.
		/// </summary>
		public static float ItemWidth;
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		/// <summary>
		/// Level zero addresses this class's fields by the tokens cht assigns. Higher levels go to
		/// GetFastValueAtLevel with the level reduced by one. Unknown tokens throw
		/// FastAccessException.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
			object result;
			if(level != 0)
			{
				result = this.GetFastValueAtLevel(token, level - 1);
			}
			else
			{
				switch(token)
				{
				case 1:
					result = this._carImage;
					break;
				case 2:
					result = this._carName;
					break;
				case 3:
					result = this.Data;
					break;
				default:
					throw new Ixtarex.Aspects.FastAccessException(token);
				}
			}
			return result;
		}

		/// <summary>
		/// Mirrors GetFastValue; a value of the wrong type fails the cast.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			if(level != 0)
			{
				this.SetFastValueAtLevel(token, level - 1, value);
			}
			else
			{
				switch(token)
				{
				case 1:
					this._carImage = (global::UserInterface.Controls.BitmapBase)value;
					break;
				case 2:
					this._carName = (global::UserInterface.Controls.TextBase)value;
					break;
				case 3:
					this.Data = (global::Game.Data.Cars.Car)value;
					break;
				default:
					throw new Ixtarex.Aspects.FastAccessException(token);
				}
			}
		}

		public RaceCarView()
		{
			this.Init();
		}

		public void SetContent(Game.Data.Cars.Car car)
		{
			this.Data = car;
			this._carImage.Img = car.ImagePreviewPath;
			// With the default height of 200 the image becomes 160 tall.
			this._carImage.Height = base.AnchorBounds.Height - 40f;
			// ScaleX takes ScaleY's value so both axes share one scale.
			this._carImage.ScaleX = this._carImage.ScaleY;
			// Centers horizontally; for example, width 300 and image width 200 give X = 150 - 100
			// = 50.
			this._carImage.X = base.AnchorBounds.Width * 0.5f - this._carImage.Width * 0.5f;
			this._carImage.Y = base.AnchorBounds.Height * 0.5f - this._carImage.Height * 0.5f;
			this._carName.Text = car.ShortName;
		}

		private void Init()
		{
			base.AnchorBounds = new Rectangle(0f, 0f, RaceCarView.ItemWidth, 200f);
			this._carImage = new global::UserInterface.Controls.BitmapBase();
			base.AddChild(this._carImage);
			this._carName = new global::UserInterface.Controls.TextBase();
			this._carName.FontName = "rajdhani_semibold";
			this._carName.TextColor = 3814706u;
			this._carName.Name = "_carName";
			this._carName.VAlign = TextFormatVAlign.Bottom;
			this._carName.Align = TextFormatAlign.Center;
			this._carName.Width = base.AnchorBounds.Width;
			this._carName.FontSize = 65;
			this._carName.Height = 75f;
			this._carName.AntiSpillType = AntiSpillType.Squeeze;
			this._carName.HtmlText = "X300";
			base.AddChild(this._carName);
			// Uses the placeholder text's TextHeight; TextHeight 60 gives Y = 200 - 60 - 20 = 120.
			this._carName.Y = base.AnchorBounds.Height - this._carName.TextHeight - 20f;
		}

		/// <summary>
		/// Builds the map on first use, under a lock on the type. A hit ORs the level into bits 24
		/// and up, so _carName at level 1 gives 2 | 1&lt;&lt;24. A miss asks ContainerControl at
		/// the next level.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int cht(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if(__FastAccessMap == null)
			{
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(3) { { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Racing.RaceCarView", "_carImage"), 1 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Racing.RaceCarView", "_carName"), 2 }, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.Racing.RaceCarView", "Data"), 3 } };
			}
			int result;
			if(!__FastAccessMap.TryGetValue(fastTokenKey, out result))
			{
				result = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
			}
			else
			{
				result |= level << 24;
			}
			return result;
		}
	}
}

/*
 * Displays a "new make unlocked" banner with the make's logo. When the control is added to the
 * stage, Init builds a near-invisible rectangle, a centred localized label and an empty logo
 * bitmap. SetContent then loads the make's logo at double scale and centres it in the local
 * viewport, so it depends on Init having run first. The IFastAccess members expose the six fields
 * by token, using the same level-in-the-top-byte scheme as its base container.
 */
using UserInterface.Controls;
using UserInterface.Utilities;
using Game.Data.Cars;
using Game.Utils;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Config;
using System;
using Ixtarex.Aspects;

namespace UserInterface.Popups.MakeUnlockPopupObjects
{
	public class MakeLogoBox : Ixtarex.Engine.UI.Controls.ContainerControl, Ixtarex.Aspects.IFastAccess
	{
		#region Fields

		private Sprite _blocker;

		private UserInterface.Controls.TextBase _makeUnlockLabel;

		private UserInterface.Controls.BitmapBase _logo;

		private CarMake _carMake;

		private Tween _carMakeLogoAnim;

		private Tween _carMakeUnlockAnim;

		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		#endregion Fields

		#region Constructors

		public MakeLogoBox() 
		{
			// All children are built only when the control reaches the stage, not in the
			// constructor.
			base.AddedToStage += new EventHandler(Init);
		}

		#endregion Constructors

		// Private Methods

		#region Private Methods

		private void Init(object sender, EventArgs e)
		{
			Rectangle localViewport = LocalViewport;
			// Covers the whole local viewport; the very small non-zero alpha keeps it practically
			// invisible.
			_blocker = Draw.DrawRectangle(localViewport, 0x152E43);
			_blocker.Alpha = 0.00001f;
			_makeUnlockLabel = new TextBase();
			_makeUnlockLabel.Name = "tf_label";
			_makeUnlockLabel.FontName = "Raleway_SemiBoldItalic";
			_makeUnlockLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
			_makeUnlockLabel.TextColor = 0x585858;
			// This overrides the colour set on the line above, so the label ends up 0xB8F1FF.
			_makeUnlockLabel.TextColor = 0xB8F1FF;
			_makeUnlockLabel.Filters = TextColors.BlueShadow;
			_makeUnlockLabel.FontSize = 0x3C;
			_makeUnlockLabel.Width = localViewport.Width;
			_makeUnlockLabel.X = localViewport.X;
			// Placed 150 units below the viewport top and as wide as the viewport, so centre
			// alignment centres it horizontally.
			_makeUnlockLabel.Y = localViewport.Y + 150f;
			_makeUnlockLabel.Text = "menu.NEW_MAKE_UNLOCKED".LocString(false);
			AddChild(_makeUnlockLabel);
			_logo = new BitmapBase();
			AddChild(_logo);
		}

		#endregion Private Methods

		// Public Methods

		#region Public Methods

		public void SetContent(CarMake carMake)
		{
			// Any exception, including a null make or a call made before Init has created _logo,
			// is swallowed and leaves the logo partly set or unchanged.
			try
			{
				_carMake = carMake;
				_logo.Img = _carMake.Img;
				_logo.ScaleX = _logo.ScaleY = 2F;
				Rectangle localViewport = LocalViewport;
				// Centring uses the scaled size. For example, viewport X 0, width 800 and logo
				// width 200 after scaling give X = 0 + 400 - 100 = 300.
				_logo.X = localViewport.X + localViewport.Width * 0.5f - _logo.Width * 0.5f;
				_logo.Y = localViewport.Y + localViewport.Height * 0.5f - _logo.Height * 0.5f;
			}
			catch (Exception)
			{
			}
		}

		#endregion Public Methods

		#region IFastAccess Members

		/// <summary>
		/// A nonzero level is passed to the container base with one less; tokens 1 to 6 map to the
		/// six fields, and any other token throws.
		/// </summary>
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
		{
			if (level != 0)
			{
				base.SetFastValueAtLevel(token, level - 1, value);
				return;
			}
			switch (token)
			{
			case 1:
				_blocker = (Sprite)value;
				break;
			case 2:
				_makeUnlockLabel = (UserInterface.Controls.TextBase)value;
				break;
			case 3:
				_logo = (UserInterface.Controls.BitmapBase)value;
				break;
			case 4:
				_carMake = (CarMake)value;
				break;
			case 5:
				_carMakeLogoAnim = (Tween)value;
				break;
			case 6:
				_carMakeUnlockAnim = (Tween)value;
				break;
			default:
				throw new FastAccessException(token);
			}
		}
		/// <summary>
		/// Returns the field for tokens 1 to 6 at level 0 and throws for any other token.
		/// </summary>
		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
		{
			if (level != 0)
			{
				return base.GetFastValueAtLevel(token, level - 1);
			}
			switch (token)
			{
			case 1:
				return _blocker;
			case 2:
				return _makeUnlockLabel;
			case 3:
				return _logo;
			case 4:
				return _carMake;
			case 5:
				return _carMakeLogoAnim;
			case 6:
				return _carMakeUnlockAnim;
			default:
				throw new FastAccessException(token);
			}
		}

		/// <summary>
		/// Locks on the type so the shared map is built once; 0x18 shifts the level into the top
		/// byte, and keys not found here go to the container base with level + 1.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int GetFastTokenDERIVED(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
		  if (__FastAccessMap == null)
		    __FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(6)
		    {
		      { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopupObjects.MakeLogoBox", "_blocker"), 1 },
		      { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopupObjects.MakeLogoBox", "_makeUnlockLabel"), 2 },
		      { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopupObjects.MakeLogoBox", "_logo"), 3 },
		      { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopupObjects.MakeLogoBox", "_carMake"), 4 },
		      { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopupObjects.MakeLogoBox", "_carMakeLogoAnim"), 5 },
		      { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Popups.MakeUnlockPopupObjects.MakeLogoBox", "_carMakeUnlockAnim"), 6 }
		    };
			int token;
			return (__FastAccessMap.TryGetValue(fastTokenKey, out token) == false) ? Ixtarex.Engine.UI.Controls.ContainerControl.GetFastTokenAtLevel(fastTokenKey, (level + 1)) : (token | (level << 0x18));
		}

		#endregion IFastAccess Members
	}
}

/*
 * Draws one square token tile for the production coordinator: a hidden selection background behind
 * an icon, both built once in the constructor. SetContent fills the icon from a Token and sizes it
 * one of two ways depending on the token type. The Selected property toggles the background and
 * renames the control to match the state.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Data;
using Game.Components.PlayerProfile;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.ProductionCoodinator
{
	public partial class ProdCoordinatorToken : ContainerControl
	{
		private bool _selected = false;
		
		private BitmapBase _tokenIco;
		
		/// <summary>
		/// Stays -1 until a caller assigns it; nothing in this class sets it.
		/// </summary>
		public int Index = -1;
		
		private Token _data;
		
		private BitmapBase _bg;
		
		public Token Data { get => _data; }
		
		/// <summary>
        /// Set if this token is the current selected token
        /// </summary>
		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				// _bg exists from construction on, so this setter can be used right after new.
				_selected = value;
                _bg.Visible = _selected;
                Name = _selected ? "ProdCoordinatorSelectedToken" : "ProdCoordinatorToken";
			}
		}
		
		private const float _tokenMargins = 10;
		/// <summary>
		/// Extra height added to the background only, not its width.
		/// </summary>
		private const float _shadowOffset = 23;
		
		public ProdCoordinatorToken()
		{
			Init();
		}

		/// <summary>
        /// Set content token data
        /// </summary>
		public void SetContent(Token data)
		{
			// data must be non-null, because its icon path is read straight away.
			_data = data;
            _tokenIco.Img = "";
            _tokenIco.Img = _data.ProductionWheelIcon;
			
            // Special tokens are scaled by width and centred, overflowing the 235 box: the width
            // becomes 265, so X = 117.5 - 132.5 = -15.
            if (_data.Type == Token.EType.TOKEN_SPECIAL_PC)
            {
                _tokenIco.Width = AnchorBounds.Width + 30;
                _tokenIco.ScaleY = _tokenIco.ScaleX;
                _tokenIco.X = (AnchorBounds.Width * 0.5f) - (_tokenIco.Width * 0.5f);
                _tokenIco.Y = (AnchorBounds.Height * 0.5f) - (_tokenIco.Height * 0.5f);
            }
            else
            {
                // Other tokens get a height of 215 with the width scaled to match. They are placed
                // at 10,10, which leaves the same 10 margin above and below.
                _tokenIco.Height = AnchorBounds.Height - 20;
                _tokenIco.ScaleX = _tokenIco.ScaleY;
                _tokenIco.X = _tokenMargins;
                _tokenIco.Y = _tokenMargins;
            }
		}
		
		private void Init()
		{
			Name = "ProdCoordinatorToken";
			AnchorBounds = new Rectangle(0, 0, 235, 235);
			// Children get no mouse events, so clicks land on the token itself.
			MouseChildren = false;
			
			_bg = new BitmapBase();
            _bg.Img = ("Menus/assets/png/" + production_center.bg_selected);
			// The background is 281 by 258 and is centred on the 235 box, which puts it at X =
			// -23, Y = -11.5, so it spills past every edge.
			_bg.Width = AnchorBounds.Width + 46;
            _bg.Height = AnchorBounds.Height + _shadowOffset;
			_bg.Visible = false;
			AddChild(_bg);
			_bg.Y = (AnchorBounds.Height * 0.5f) - (_bg.Height * 0.5f);
            _bg.X = (AnchorBounds.Width * 0.5f) - (_bg.Width * 0.5f);
			
			// The icon is added after the background so it draws on top of it.
			_tokenIco = new BitmapBase();
			AddChild(_tokenIco);
		}
	}
}

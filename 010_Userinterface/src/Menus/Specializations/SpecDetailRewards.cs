/*
 * Shows one reward as an icon centred in a fixed 110 by 110 area, with an amount label to its
 * right. Init builds the children once, and SetContent fills and positions them for each entry.
 */
using System;
using Game.Data;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using Game.Utils.TokenTables;

namespace UserInterface.Menus.Specializations
{
	public class SpecDetailRewards : Sprite
	{
		/// <summary>
		/// An invisible filled square, used only as the 110 by 110 reference for sizing and
		/// centring.
		/// </summary>
		private Sprite bounds;
		private BitmapBase _image;
		private TextBase _quantity;

		public SpecDetailRewards() : base()
		{
			Init();
		}

		private void Init()
		{
			this.bounds = new Sprite();
			this.bounds.Graphics.BeginFill(0);
			this.bounds.Graphics.DrawRect(0, 0, 110, 110);
			this.bounds.Graphics.EndFill();
			this.bounds.Visible = false;
			this.AddChild(this.bounds);

			this._image = new BitmapBase();
			this.AddChild(this._image);

			this._quantity = new TextBase();
			this._quantity.Name = "_quantity";
			// The width is read from bounds, so bounds must be created first.
			this._quantity.Width = this.bounds.Width;
			this._quantity.FontName = "rajdhani_semibold";
			this._quantity.Align = TextFormatAlign.Left;
			this._quantity.Text = "BRUN";
			this._quantity.FontSize = 70;
			this.AddChild(this._quantity);
		}

		public void SetContent(ITokenTableEntry data)
		{
			this._image.Img = "";
			this._image.Img = data.Token.ProductionWheelIcon;

			// The icon is fitted to 90 wide (110 minus 20), and copying ScaleX to ScaleY keeps its
			// proportions.
			this._image.Width = this.bounds.Width - 20;
			this._image.ScaleY = this._image.ScaleX;
			this._image.X = this.bounds.Width * 0.5f - this._image.Width * 0.5f;
			this._image.Y = this.bounds.Height * 0.5f - this._image.Height * 0.5f;

			// Cash amounts show a bare number, and other tokens get an X prefix, so an amount of 3
			// reads "X3".
			if (data.Token.Type == Token.EType.CashToken)
			{
				this._quantity.Text = data.Amount.ToString();
			}
			else
			{
				this._quantity.Text = "X" + data.Amount.ToString();
			}

			this._quantity.X = this._image.X + this._image.Width + 10;
			// Centres the label vertically on the icon's midline.
			this._quantity.Y = this._image.Y + this._image.Height * 0.5f - 0.5f * this._quantity.TextHeight;

		}


	}
}

/*
 * Shows one resolver entry as a control: a token icon, an amount text, and either a pay button or
 * a checkmark, and passes pay clicks to a caller's callback. The sized SetContent lays out for a
 * given width and rebuilds the pay button at that width. It then calls the three-argument
 * SetContent, which fills values and chooses what is visible. The index and callback from the
 * latest SetContent call decide what a click reports.
 */
using Game;
using Game.Components;
using static Game.Components.PlayerProfile.InventoryComponent;
using Game.Data;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Popups.Resolver
{
	class ResolverItemView : Control, IToolTippable
	{
		/// <summary>
		/// Hands the clicked view itself to the handler, so the handler can read its index.
		/// </summary>
		public delegate void OnPay(ResolverItemView item);

		private OnPay _onPay;

		private ImageLoaderBase _icon;
		private TextASlashB _tokenAmount;
		private FancyButton _payButton;
		private TextWithIcon _payAmount;
		private BitmapBase _checkmark;

		/// <summary>
		/// Stays zero until the sized SetContent sets it; it supplies the second and third colors
		/// of the amount text.
		/// </summary>
		private uint _tokenAmountColor;

		private const float _iconMargins = 50;
		private const float _bgMargins = 25;

		public int index { get; private set; }
		public IToolTipData TooltipData { get; private set; }

		public ResolverItemView()
		{
			Init();
		}

		private void Init()
		{
			_icon = new ImageLoaderBase();
			_icon.X = _iconMargins;
			_icon.Y = _bgMargins;
			AddChild(_icon);

			_icon.MouseEnabled = _icon.MouseChildren = false;

			_tokenAmount = new TextASlashB(_iconMargins, _iconMargins, 10, "rajdhani_semibold", 50, TextFormatAlign.CENTER, TextFormatVAlign.CENTER);
			AddChild(_tokenAmount);

			_tokenAmount.MouseEnabled = _tokenAmount.MouseChildren = false;

			_payButton = MenuUtils.CreatePayButton(270, 71, out _payAmount, "Menus/assets/png/newUIAssets/icons/cash_icon_32.png", "common/btn_generique_green.png", 40, 30f, true);
			_payButton.Name = "PayButton";
			_payButton.onClick += OnPayClicked;
			AddChild(_payButton);

			_checkmark = new BitmapBase(Assets.common.checkmark, false, _iconMargins, _iconMargins);
			_checkmark.Width = 120;

			// Copies the horizontal scale to the vertical one after the width is set, keeping the
			// checkmark's aspect ratio.
			_checkmark.ScaleY = _checkmark.ScaleX;

			// Centers the checkmark vertically within the pay button's row.
			_checkmark.Y = _payButton.Y + (_payButton.Height - _checkmark.Height) / 2;

			AddChild(_checkmark);

			_checkmark.MouseEnabled = _checkmark.MouseChildren = false;
		}

		private void OnPayClicked()
		{
			// Does nothing when SetContent has not yet supplied a callback.
			_onPay?.Invoke(this);
		}

		public void SetContent(IResolver resolver, int index, OnPay onPay)
		{
			this.index = index;
			_onPay = onPay;

			int originalAmount, originalExpiration;
			Token originalToken = resolver.GetOriginalToken(index, out originalAmount, out originalExpiration);

			int alternateAmount = 0, alternateExpiration = 0;
			// The state stays at its default unless an alternate token exists, and it is only read
			// in that branch.
			EResolveState state = default(EResolveState);
			if (resolver.HasAlternateToken(index))
			{
				Token alternate = resolver.GetAlternateToken(index, out alternateAmount, out alternateExpiration, out state);

				TooltipData = new TokenToolTipData(originalToken);
				TooltipData.ShowDesc = true;
				TooltipData.ShowCurrentQuantity = false;

				_icon.FullImagePath = "Menus/assets/png/" + originalToken.ProductionWheelIcon;

				_tokenAmount.SetValues(originalExpiration.LocNumber(), originalAmount.LocNumber());
				// The amount text shows, in the highlight color, only when amount exceeds
				// expiration; for example amount 5 with expiration 3 shows it, while 3 with 3
				// hides it.
				if (originalAmount > originalExpiration)
				{
					_tokenAmount.SetColors(0xFC5775, _tokenAmountColor, _tokenAmountColor);
					_tokenAmount.Visible = true;
				}
				else
				{
					_tokenAmount.Visible = false;
				}

				// The pay button shows only while originalAmount exceeds originalExpiration and
				// the state is not AgreedOn. The checkmark always takes the opposite
				// visibility, so exactly one of the two is shown.
				_payButton.Visible = originalExpiration < originalAmount && state != EResolveState.AgreedOn;
				_checkmark.Visible = !_payButton.Visible;

				// The alternate amount becomes the price shown on the pay button.
				_payAmount.SetText(alternateAmount.LocNumber(), 2000f);
			}
			else
			{
				// Without an alternate token, the tooltip, icon and amount text are left as they
				// were, and only the button and checkmark change.
				_payButton.Visible = originalExpiration < originalAmount;

				_payAmount.SetText(string.Empty, 2000f);

				_checkmark.Visible = false;
			}
		}

		public void SetContent(float width, float height, IResolver resolver, int index, OnPay onPay)
		{
			AnchorBounds = new Rectangle(0, 0, width, height);

			_tokenAmountColor = 0x555555;

			_icon.X = _iconMargins;
			_icon.Y = _bgMargins;

			// Keeps the icon square with a margin on each side, so a width of 300 gives a 200 by
			// 200 icon.
			_icon.Height = _icon.Width = width - (2*_iconMargins);

			int originalAmount, originalExpiration;
			Token originalToken = resolver.GetOriginalToken(index, out originalAmount, out originalExpiration);
			_tokenAmount.SetValues(originalExpiration.LocNumber(), originalAmount.LocNumber());
			_tokenAmount.SetSize(width - _iconMargins, _icon.Y + _icon.Height + _tokenAmount.TextHeight);
			_tokenAmount.X = _bgMargins;

			// Unhooks the old button before removing it, so a discarded button can no longer fire
			// the pay callback.
			if (_payButton != null)
			{
				_payButton.onClick -= OnPayClicked;
				RemoveChild(_payButton);
			}

			// The out parameter replaces _payAmount, so later price text goes to the new button.
			_payButton = MenuUtils.CreatePayButton(width, 71, out _payAmount, "Menus/assets/png/newUIAssets/icons/cash_icon_32.png", "common/btn_generique_green.png", 40, 30f, true);
			_payButton.Name = "PayButton";
			_payButton.onClick += OnPayClicked;
			AddChild(_payButton);

			_payButton.X = (width - _payButton.Width) / 2;
			// Places the button 10 units below the amount text area, whose height already includes
			// the icon.
			_payButton.Y = _tokenAmount.Height + 10;

			_checkmark.Width = width*.45f;
			_checkmark.ScaleY = _checkmark.ScaleX;
			// Centers the checkmark on the button's row, then lifts it by 10 units.
			_checkmark.Y = _payButton.Y + (_payButton.Height - _checkmark.Height) / 2 - 10;

			_checkmark.X = (width - _checkmark.Width) / 2;

			// Runs last so that visibility and price text apply to the newly built button.
			SetContent(resolver, index, onPay);
		}
	}
}

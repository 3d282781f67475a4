/*
 * Shows one refund entry as an icon with a large amount to its right, in a fixed 210 by 95 box.
 * The constructor builds and lays out both children once, and SetContent fills them per entry. The
 * IFastAccess members read and write the two child fields by integer token, passing other levels
 * to the base control, and GetFastToken maps field keys to those tokens.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Game;
using UserInterface.Controls;
using UserInterface.Utilities;
using Game.Components.CRM;
using UserInterface.Config;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Control = Ixtarex.Engine.UI.Controls.Control;

namespace UserInterface.Menus.Store
{
    class ItemRefund : Control, IFastAccess
    {
		const float _icoWidth = 80f;

        [FastAccess(Name = nameof(_iconItemRefund))]
		private UserInterface.Controls.BitmapBase _iconItemRefund;
		[FastAccess(Name = nameof(_amountItem))]
		private Textfield _amountItem;

        public ItemRefund()
        {
			// Mouse events go to this control as a whole rather than to the icon or text.
			MouseChildren = false;
            AnchorBounds = new Rectangle(0f, 0f, 210f, 95f);

			_iconItemRefund = new BitmapBase();
			this.AddChild(_iconItemRefund);

			_amountItem = new TextBase();
			_amountItem.FontSize = 40;
			_amountItem.TextColor = 0xfc5775;
			_amountItem.Filters = TextColors.LightRedShadow;
			_amountItem.Align = TextFormatAlign.Center;
			_amountItem.VAlign = TextFormatVAlign.Bottom;
			_amountItem.AntiSpillType = AntiSpillType.None;
			// The text fills the space right of the icon: 210 minus 80 gives 130, starting at X
			// 80.
			_amountItem.Width = AnchorBounds.Width - _icoWidth;
			_amountItem.Height = 60f;
			_amountItem.X = _icoWidth;
			// 95 minus 60 puts the text box at Y 35, flush with the bottom edge.
			_amountItem.Y = AnchorBounds.Height - _amountItem.Height;
			this.AddChild(_amountItem);
        }

        public void SetContent(int amount, string iconId)
        {
            _iconItemRefund.Img = iconId;
			_iconItemRefund.Width = _icoWidth;
			// Width was forced to 80, so copying the horizontal scale keeps the icon's
			// proportions.
			_iconItemRefund.ScaleY = _iconItemRefund.ScaleX;

			_amountItem.Text = TextUtilities.FormatNumber(amount, 10, 2, 1);
        }

        public class RefundPopupParams
        {
            public IReadOnlyList<BundleItem> Items;
            public int Penalty;
        }

		#region IFastAccess Members
		#pragma warning disable 108

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// Level 0 means this class's own fields; deeper levels go to the base with one level
			// removed.
			if (level == 0) {
				switch (token) {
					case 1: _iconItemRefund = (UserInterface.Controls.BitmapBase) value; break;
					case 2: _amountItem = (Textfield) value; break;
					default: throw new FastAccessException(token);
				}
			}
			else { base.SetFastValueAtLevel(token, level - 1, value); }
		}
		
		object IFastAccess.GetFastValue(int token, int level)
		{
			if (level == 0) {
				switch (token) {
				 	case 1: return _iconItemRefund;
				 	case 2: return _amountItem;
					default: throw new FastAccessException(token);
				}
			}
			else { return base.GetFastValueAtLevel(token, level - 1); }
		}
		
		#region Binding
		
		private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
		
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		new protected static int GetFastToken(FastTokenKey fastTokenKey, int level) {
			if (__FastAccessMap == null) {
				__FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>()
				{
				  { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Store.ItemRefund", "_iconItemRefund"), 1},
				  { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.Store.ItemRefund", "_amountItem"), 2},
				};
			}
			// Unknown keys go to Control one level up; known tokens carry the level from bit 24,
			// so token 2 at level 1 becomes 2 | 0x1000000.
			if (__FastAccessMap.TryGetValue(fastTokenKey, out var token) == false) { token = Control.GetFastTokenAtLevel(fastTokenKey, level + 1); }
			else { token |= (level << 24); }
			return token;
		}
		#endregion
		
		#pragma warning restore 108
		
		#endregion
    }
}

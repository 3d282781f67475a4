/*
 * Describes one gift line: either a token whose quantity is added or set, or a special gift named
 * by ESpecialGIft that needs no token.
 */
using Game.Data.Extensions;

namespace Game
{
    public class GiftItemInstance
    {
        public enum EGiftOperation
        {
            Add,
            Set
        }

        public enum ESpecialGIft
        {
            None = -1,
            ProfileReset,
            Age,
            CurrencyReset,
        }

        public ESpecialGIft Special { get; set; } = ESpecialGIft.None;
        public bool IsSpecialGift => Special != ESpecialGIft.None;
        public EGiftOperation Operation { get; set; } = EGiftOperation.Add;
        public string TokenId { get; set; } = string.Empty;
        public int Quantity { get; set; }
        /// <summary>
        /// Special gifts are always valid; others need a token that resolves through ToToken and a
        /// non-zero quantity.
        /// </summary>
        public bool IsValid { get => IsSpecialGift || (TokenId.ToToken() != null && Quantity != 0); }
        public bool IsReset { get => Operation == EGiftOperation.Set; }
        public bool IsNegative { get => Quantity < 0; }

        /// <summary>
        /// A Set operation or a negative quantity, such as Add with -5, makes the gift
        /// auto-claimed.
        /// </summary>
        public bool IsAutoClaim { get => IsReset || IsNegative; }

        public GiftItemInstance() { }

        public GiftItemInstance(string token, int quantity, EGiftOperation operation = EGiftOperation.Add)
        {
            Quantity = quantity;
            Operation = operation;

            ESpecialGIft any;
            // A token matching a special gift name, such as "Age", sets Special and leaves TokenId
            // empty; any other token becomes TokenId.
            if (!System.Enum.TryParse(token, out any))
            {
                TokenId = token;
            } else
            {
                Special = any;
            }
        }
    }
}

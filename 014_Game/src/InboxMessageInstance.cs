/*
 * Inbox entry that combines a message's own state (ids, read flag, dates) with an optional news
 * item and an optional gift message. Most display properties read through News and fall back to
 * empty or false values when it is absent, and Text falls back to the gift description.
 */
using Game.Utils;
using System;

namespace Game
{
    public class InboxMessageInstance
    {
        public int ID { get; set; } = 0;
        public string NewsID { get; set; } = "";
        public int GiftID { get; set; } = 0;
        public bool IsRead { get; set; } = false;

        public DateTime ReceivedDateTime { get; set; } = DateTime.MinValue;
        public DateTime ReadDateTime { get; set; } = DateTime.MinValue;
        public DateTime ExpirationDate { get; set; } = DateTime.MinValue;


        public bool HasGifts { get => GiftMessage != null && GiftMessage.Gifts.Count > 0; }
        /// <summary>
        /// A message without gifts never counts as claimed.
        /// </summary>
        public bool IsClaimed { get => HasGifts && GiftMessage.IsClaimed; }
        public System.Collections.Generic.IReadOnlyList<GiftItemInstance> Gifts { get => GiftMessage?.Gifts; }

        public bool IsPinned { get => News?.IsPinned ?? false; }
        public string Text { get => News?.Text ?? GiftMessage?.Description ?? string.Empty; }
        public string Image { get => News?.Image ?? ""; }
        public string Title { get => News?.Title ?? ""; }
        public string Redirection { get => News?.Redirection ?? ""; }
        public string Video { get => News?.Video ?? ""; }
        public bool ShowOnLaunch { get => News?.ShowOnLaunch ?? false; }
        public string BackgroundImage { get => News?.BackgroundImage ?? ""; }
        /// <summary>
        /// For example, an unread, unpinned message whose gifts are not yet claimed cannot be
        /// marked as read, while one with no gifts can.
        /// </summary>
        public bool CanBeMarkAsRead { get => !IsPinned && !IsRead && (!HasGifts || IsClaimed); }
        /// <summary>
        /// Without News this is DateTime.MinValue, which IsExpired treats as no end date.
        /// </summary>
        public DateTime EndDateTime { get => News?.EndDateTime ?? default; }

        [Ixtarex.Templates.TemplateIgnore(true)]
        public NewsFeedInstance News { get; internal set; }


        [Ixtarex.Templates.TemplateIgnore(true)] // does no serialize this as it's already included in the [gifts]
        public GiftMessageInstance GiftMessage { get; internal set; }

        /// <summary>
        /// Forced expiry takes priority; otherwise the news end date and then the message's own
        /// expiration date are compared with server time, with DateTime.MinValue meaning unset.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                if (News?.ForceExpireNews ?? false) return true;

                if (EndDateTime != DateTime.MinValue && EndDateTime < ServerTime.Now)
                {
                    return true;
                }
                else if (ExpirationDate != DateTime.MinValue && ExpirationDate < ServerTime.Now)
                {
                    return true;
                }

                return false;
            }
        }
    }
}

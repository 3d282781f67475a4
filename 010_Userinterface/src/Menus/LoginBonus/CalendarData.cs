/*
 * Plain data holders for a login-bonus calendar. CalendarData describes one calendar and its list
 * of days, and CalendarItemData holds a single day's reward and flags, which
 * CalendarItemView.SetContent reads.
 */
using Game.Data;
using System.Collections.Generic;

namespace UserInterface.Menus.LoginBonus
{
	class CalendarData
	{
		public string CalendarID;
		public string UnlockToken{ get; internal set; }
		public Token PromotedBluePrint;
		public string TabTitle;
		public string Title;
		public string Subtitle;
		public string Image;
		public string Asset3D;
		public string PremiumBG;
		public bool IsPremium;
		public int RemainingDays;
		public List<CalendarItemData> Days = new List<CalendarItemData>();
	}

	class CalendarItemData
	{
		public Token TokenData;
		public string TokenImgPath;
		public int TokenQuantity;
		/// <summary>
		/// Zero-based; SetItem shows it plus one.
		/// </summary>
		public int DayNumber;
		public bool IsClaimed;
		public bool IsSelected;
		public bool IsSpecial;
	}
}

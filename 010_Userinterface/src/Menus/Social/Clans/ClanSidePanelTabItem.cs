using UserInterface.Widgets;

namespace UserInterface.Menus.Social.Clans
{
	/// <summary>
	/// Tab button of the clan side panel. ClanSidePanelTabs makes the selected tab non-interactable;
	/// the page behind the tab sets the count of pending entries shown on its badge.
	/// </summary>
	public class ClanSidePanelTabItem : FancyButton
	{
		private const float _badgeSize = 40;

		private Notification _badge;

		public ClanSidePanelTabItem()
			: base()
		{
		}

		/// <summary>
		/// The badge is created on the first call and sits on the tab's top right corner; zero or
		/// less hides it.
		/// </summary>
		public void SetCount(int count)
		{
			if (_badge == null)
			{
				if (count <= 0)
					return;

				_badge = new Notification(_badgeSize);
				_badge.X = AnchorBounds.Width - _badgeSize * 0.5f;
				_badge.Y = -_badgeSize * 0.5f;
				_badge.MouseEnabled = _badge.MouseChildren = false;
				AddChild(_badge);
			}
			_badge.SetValue(count);
		}
	}
}

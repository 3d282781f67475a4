/*
 * Builds one leaderboard row from an item template with an optional group header stacked above it,
 * and reports the row's height through AnchorBounds for list layout. SetContent decides header
 * visibility and trailing spacing per entry, and GetEntryHeight repeats the same arithmetic
 * without touching content. ScalePlayer starts a vertical grow-in that Advance then drives frame
 * by frame.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using static Ixtarex.Engine.UI.Animation.Tween;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Motion;
using Ixtarex.Aspects;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.EventMenu
{
	[Audited]
	public class EventLeaderboardEntryView : Control
	{
		public EventLeaderboardEntryView()
		{
			_item = DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/leaderboard_item.ui") as LeaderboardItem;
			AddChild(_item);
			_groupHeader = DisplayObject.CreateFromFile("Menus/UITemplates/menu/event_menu/leaderboard_group_header.ui") as LeaderboardGroupHeader;
			_groupHeader.Visible = false;
			AddChild(_groupHeader);
		}

		public void SetContent(EventLeaderboardEntry data, int rewardsIndex = -1)
		{
			_groupHeader.Visible = data.IsFirstInGroup;
			if (_groupHeader.Visible)
				_groupHeader.SetContent(data.Rewards, rewardsIndex);
			_item.SetContent(data.Player, data.Rank, rewardsIndex);
			// The item sits directly under the header when one is shown. Example: header 40 tall,
			// item 80, first and last in group gives Y 40 and bounds height 40 + 80 + 30 = 150.
			_item.Y = _groupHeader.Visible ? _groupHeader.AnchorBounds.Height : 0f;
			float entryHeight = _item.Y + _item.AnchorBounds.Height;
			float spacing = data.IsLastInGroup ? _groupSpacing : 0f;
			AnchorBounds = new Rectangle(0f, 0f, _item.AnchorBounds.Width, entryHeight + spacing);
		}

		public void ScalePlayer(TimeSpan duration)
		{
			// The row starts at 15% height and eases out to full height; only the item's ScaleY
			// changes, not the header's.
			_scalePlayer = new Tween<float>(duration, 0.15f, 1f, Interpolation.Lerp, Easing.Quadratic.EaseOut);
			_scalePlayer.OnUpdate += OnScalePlayerUpdate;
			NeedsAdvance = true;
		}

		private void OnScalePlayerUpdate(float value, float progress)
		{
			if (_item != null)
				_item.ScaleY = value;
		}

		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			NeedsAdvance = true;
			// Play returns false once the tween has finished, which drops the tween and clears
			// NeedsAdvance.
			if (_scalePlayer != null && !_scalePlayer.Play(dt))
			{
				_scalePlayer = null;
				NeedsAdvance = false;
			}
		}

		/// <summary>
		/// Gives the same total SetContent writes into AnchorBounds, but from template heights and
		/// flags alone.
		/// </summary>
		public float GetEntryHeight(bool isFirstInGroup, bool isLastInGroup)
		{
			float itemHeight = _item.AnchorBounds.Height;
			float groupHeaderHeight = isFirstInGroup ? _groupHeader.AnchorBounds.Height : 0f;
			float spacingHeight = isLastInGroup ? _groupSpacing : 0f;
			return itemHeight + groupHeaderHeight + spacingHeight;
		}

		private LeaderboardItem _item;
		private LeaderboardGroupHeader _groupHeader;
		private Tween<float> _scalePlayer;
		private float _groupSpacing = 30f;
	}
}

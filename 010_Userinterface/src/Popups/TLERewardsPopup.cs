/*
 * Shows a dimmed full-screen popup that announces newly reached rewards. A localized label slides
 * in, a 3D trophy effect plays from the bottom centre of the viewport, and after a delayed call
 * the reward window fades in. Show takes the token table from the popup data, hands it to the
 * reward window, and wires both the continue button and the blocker to Close. Close asks the
 * root's displayer to play one collect animation per table entry, then hides the popup; Destroy
 * unloads the effect that Show loaded. The IFastAccess members read and write the seven fields by
 * integer token and pass other names or nonzero levels on to PopupBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using Ixtarex.Aspects;

using Game.Utils;
using Game.Utils.TokenTables;

using UserInterface.Controls;
using UserInterface.Popups.SpecRewards;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.VFX;

namespace UserInterface.Popups
{
	public class TLERewardsPopup : PopupBase, IFastAccess
	{
		#region PRIVATE_VARS
		//SpecPopupRewardWindow is intentionally used
		private SpecPopupRewardWindow _rewardBox;
		/// <summary>
		/// Token table received in Show; it is kept so that Close can replay each entry as a
		/// collect animation.
		/// </summary>
		private ITokenTable _rewardData;

		private RectangleSprite _blocker;
		
		private VFX _animTrophy;

		private WorldDisplay mc_ModelsHolder;
		private TextBase _newRewardsLabel;
		private Tween _newRewardsLabelAnim;
		#endregion //PRIVATE_VARS

		/// <summary>
		/// Lazily built map from (type, field name) keys to this class's member tokens 1 to 7,
		/// shared by all instances.
		/// </summary>
		private static Dictionary<FastTokenKey, int> __FastAccessMap;

		protected override void Destroy(object sender, EventArgs e)
		{
			base.Destroy(sender, e);
			// The effect is loaded in Show, so it is released here, and the field is then cleared
			// so no stale reference remains.
			this.UnloadVFX(ref _animTrophy);
			_animTrophy = null;
		}

		protected override void ElementsSetup()
		{
			base.ElementsSetup();

			Rectangle localViewport = LocalViewport;
			// The blocker covers the whole local viewport and dims what lies behind at 0.75 alpha;
			// Show also makes a tap on it close the popup.
			_blocker = new RectangleSprite(localViewport, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f, -1f, -1f);
			_blocker.Alpha = 0.75f;
			AddChild(_blocker);
			
			_rewardBox = new SpecPopupRewardWindow();
			AddChild(_rewardBox);
			_rewardBox.Visible = false;
			// Kept hidden at near-zero alpha so that OnDelay can show it and fade it up to 1.
			_rewardBox.Alpha = 0.00001f;
			// Init 3D world
			mc_ModelsHolder = new WorldDisplay();
			mc_ModelsHolder.Name = "mc_vfxHolder";
			// The holder takes no mouse input, so taps pass through to the window and the blocker.
			mc_ModelsHolder.MouseChildren = false;
			mc_ModelsHolder.MouseEnabled = false;
			AddChild(mc_ModelsHolder);

			_newRewardsLabel = new TextBase();
			_newRewardsLabel.Name = "_newRewardsLabel";
			_newRewardsLabel.FontSize = 120;
			// The label spans the full viewport width and centres its text, so AlignAssets only
			// needs to set its Y.
			_newRewardsLabel.Width = localViewport.Width;
			_newRewardsLabel.FontName = "rajdhani_semibold";
			_newRewardsLabel.TextColor = 16748304;
			_newRewardsLabel.Align = TextFormatAlign.Center;
			_newRewardsLabel.VAlign = TextFormatVAlign.Middle;
			_newRewardsLabel.MouseEnabled = false;
			_newRewardsLabel.AntiSpillType = AntiSpillType.None;
			AddChild(_newRewardsLabel);
			_newRewardsLabel.Text = LocStringExtensions.LocString("event.NEW_REWARDS_REACHED", false);

			
			// AlignAssets reads the reward window's size, so it must run after the window exists.
			AlignAssets();
		}

		private void AlignAssets()
		{
			Rectangle localViewport = LocalViewport;

			// Centres the window, e.g. viewport X 0, width 1920 and window width 800 give X = 0 +
			// 960 - 400 = 560.
			_rewardBox.X = localViewport.X + localViewport.Width * 0.5f - _rewardBox.Width * 0.5f;
			_rewardBox.Y = localViewport.Y + localViewport.Height * 0.5f - _rewardBox.Height * 0.5f;

			_newRewardsLabel.Y = localViewport.Y + 150;
		}

		public override void Show(PopupData data)
		{
			base.Show(data);

			// The `as` cast yields null when Data is not an ITokenTable, and SetContent and Close
			// then receive that null.
			_rewardData = data.Data as ITokenTable;		
			_rewardBox.SetContent(_rewardData);
			_rewardBox.ContinueButton.TouchTap += Close;
			_blocker.TouchTap += Close;
			Rectangle localViewport = LocalViewport;
			_animTrophy = this.LoadVFX("3d/VFX/ui/UI_tier_changed.tx");

			// Anchored at the horizontal centre and bottom edge of the viewport; the "start" clip
			// restarts from time 0 at normal speed.
			_animTrophy.X = localViewport.X + localViewport.Width * 0.5f;
			_animTrophy.Y = localViewport.Y + localViewport.Height;
			_animTrophy.AnimatorComponent.CurrentClipName = "start";
			_animTrophy.NeedsAdvance = true;
			_animTrophy.AnimatorComponent.TimeScale = 1f;
			_animTrophy.AnimatorComponent.Time = 0f;
			mc_ModelsHolder.AddChild(_animTrophy);

			// The label starts 250 to the left of its laid-out X and eases back, e.g. X 0 starts
			// at -250 and tweens to 0.
			float finalX = _newRewardsLabel.X;
			_newRewardsLabel.X -= 250;
			_newRewardsLabelAnim = Tween.To(_newRewardsLabel, 650.0f, new TweenProperties(new {x = finalX},
							0, Easing.Exponential.EaseOut));

			//start delay
			Tween.DelayedCall(1500f, OnDelay, null, null);
		}

		/// <summary>
		/// Runs once from the delayed call in Show: it shows the reward window, replaces the label
		/// tween with an ease-in tween, and fades the window's alpha to 1.
		/// </summary>
		void OnDelay(object sender)
		{
			_rewardBox.Visible = true;
			_newRewardsLabelAnim = Tween.To(_newRewardsLabel, 250.0f, new TweenProperties(new {x = 0f, y = _newRewardsLabel.X + 250}, 0, Easing.Exponential.EaseIn));
			Tween.To(this._rewardBox, 420f, new TweenProperties(new { alpha = 1f }, 250f, Easing.Quartic.EaseOut));
		}
		
		/// <summary>
		/// Handles taps on both the continue button and the blocker. It re-activates the root's
		/// displayer, then requests a collect animation for each entry's token and amount, and then
		/// hides the popup.
		/// </summary>
		private void Close(object sender, TouchEventArgs touchEvent)
		{
			(this.Root as RootAction).DepositWidthdrawDisplayer.Active = true;
			
			Rectangle localViewport = LocalViewport;
			// The animations start at 35% of the viewport's width and height, e.g. viewport
			// 0,0,1920x1080 gives (672, 378).
			Vector2 tokenDisplayStart = new Vector2(localViewport.X + localViewport.Width * 0.35f, localViewport.Y + localViewport.Height * 0.35f);
			// An empty table starts no animations, but the popup still hides.
			for (int i = 0; i < _rewardData.Count(); i++)
				(this.Root as RootAction).DepositWidthdrawDisplayer.ShowCollectSingleToken(_rewardData.ElementAt(i).Token, _rewardData.ElementAt(i).Amount, tokenDisplayStart);
			Hide();
		}
		#region IFastAccess Members
		/// <summary>
		/// Synchronized on a static method locks on the type, so concurrent first callers build the
		/// map only once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetTLERewardsPopupFastToken(FastTokenKey fastTokenKey, int level)
		{
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(7){[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TLERewardsPopup", "_rewardBox")] = 1, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TLERewardsPopup", "_rewardData")] = 2, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TLERewardsPopup", "_blocker")] = 3, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TLERewardsPopup", "_animTrophy")] = 4, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TLERewardsPopup", "mc_ModelsHolder")] = 5, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TLERewardsPopup", "_newRewardsLabel")] = 6, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.TLERewardsPopup", "_newRewardsLabelAnim")] = 7};
            int value;
            // Names not in the map go to PopupBase with level + 1; known names carry the level in
            // bits 24 and up, e.g. "_blocker" at level 1 gives 3 | (1 << 24) = 16777219.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value)) value = PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
            else value |= level << 24;
            return value;
        }
		/// <summary>
		/// A nonzero level steps one class down through SetFastValueAtLevel. At level 0 the value
		/// is cast to the field's type, so a value of the wrong type throws InvalidCastException
		/// and an unknown token throws FastAccessException.
		/// </summary>
		void IFastAccess.SetFastValue(int token, int level, object value)
		{
            if (level != 0) { SetFastValueAtLevel(token, --level, value); return; }
            switch ((FastTokenKey.FastTokenMemberIndexType)token)
            {
            case (FastTokenKey.FastTokenMemberIndexType)1: _rewardBox = (SpecPopupRewardWindow)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)2: _rewardData = (ITokenTable)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)3: _blocker = (RectangleSprite)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)4: _animTrophy = (VFX)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)5: mc_ModelsHolder = (WorldDisplay)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)6: _newRewardsLabel = (TextBase)value; break;
            case (FastTokenKey.FastTokenMemberIndexType)7: _newRewardsLabelAnim = (Tween)value; break;
            default: throw new FastAccessException((FastTokenKey.FastTokenMemberIndexType)token);
            }
		}

		/// <summary>
		/// Mirrors SetFastValue: a nonzero level is passed down, and at level 0 the token picks the
		/// field to return.
		/// </summary>
		object IFastAccess.GetFastValue(int token, int level)
		{
            object ret;
            if (level != 0) { ret = GetFastValueAtLevel(token, --level); return ret; }
            switch ((FastTokenKey.FastTokenMemberIndexType)token)
            {
            case (FastTokenKey.FastTokenMemberIndexType)1: ret = _rewardBox; break;
            case (FastTokenKey.FastTokenMemberIndexType)2: ret = _rewardData; break;
            case (FastTokenKey.FastTokenMemberIndexType)3: ret = _blocker; break;
            case (FastTokenKey.FastTokenMemberIndexType)4: ret = _animTrophy; break;
            case (FastTokenKey.FastTokenMemberIndexType)5: ret = mc_ModelsHolder; break;
            case (FastTokenKey.FastTokenMemberIndexType)6: ret = _newRewardsLabel; break;
            case (FastTokenKey.FastTokenMemberIndexType)7: ret = _newRewardsLabelAnim; break;
            default: throw new FastAccessException((FastTokenKey.FastTokenMemberIndexType)token);
            }
            return ret;
		}
        #endregion
	}
}

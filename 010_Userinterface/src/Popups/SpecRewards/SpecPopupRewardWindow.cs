/*
 * Shows the rewards panel of a specialization popup: a tinted 1100 by 800 window with a title, a
 * centred horizontal row of reward items, and a bottom band holding a Continue button. The
 * children are built only when the window is added to the stage, so a SetContent overload must be
 * called after that point, because it fills _rewardsContainer. SetContent stores the token table
 * and the optional unlock lists; CreateRewardItem turns them into SpecPopupRewardItem children
 * laid out left to right, and AlignAssets re-centres the row for its new size. StartAnim passes
 * the start call on to each item in the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Game.Data;
using UserInterface.Assets;
using UserInterface.Utilities;

namespace UserInterface.Popups.SpecRewards
{
	[Aspect(Aspects.UserInterface)]
	public class SpecPopupRewardWindow : ContainerControl
	{
		private RectangleSprite		bounds;
		
		private NineSliceSprite		_bg;
		private NineSliceSprite		_buttonSectionBg;
		
		private TextBase		_rewardsLabel;
		/// <summary>
		/// Public so the owner can respond to it; this class attaches no handler to it.
		/// </summary>
		public  FancyButton		ContinueButton;
		
		private ContainerControl	_rewardsContainer;
		
		private ITokenTable			_data;
		private List<Token>			_unlockedTokens;
		private List<Building>		_unlockBuilding;
		
		/// <summary>
		/// The constructor only hooks Init, so no children exist until AddedToStage fires.
		/// </summary>
		public SpecPopupRewardWindow()
		{
			this.AddedToStage += Init; 
		}

		public void StartAnim()
		{
			for (int i = 0; i < _rewardsContainer.NumChildren; ++i)
			{
				SpecPopupRewardItem item = _rewardsContainer.GetChildAt(i) as SpecPopupRewardItem;
				item.StartAnim();
			}
		}

		/// <summary>
		/// This overload leaves _unlockedTokens and _unlockBuilding as they were, so lists stored
		/// by an earlier call still produce items.
		/// </summary>
		public void SetContent(ITokenTable data)
		{
			_data = data;
			CreateRewardItem();
			AlignAssets();
		}

		public void SetContent(ITokenTable data, List<Token> unlockedTokens)
		{
			_data = data;
			_unlockedTokens = unlockedTokens;
			CreateRewardItem();
			AlignAssets();
		}
		
		public void SetContent(ITokenTable data, List<Token> unlockedTokens, List<Building> unlockBuilding)
		{
			_data = data;
			_unlockedTokens = unlockedTokens;
			_unlockBuilding = unlockBuilding;
			CreateRewardItem();
			AlignAssets();
		}		
		
		private void Init(object sender, EventArgs e)
		{
			AnchorBounds = new Rectangle(0, 0, 1100, 800);
			
			bounds = new RectangleSprite(new Rectangle(0,0,1100,800), Color32.Black,Color32.Black, 1,-1,-1);
			bounds.Alpha = 0.2f;
			AddChild(bounds);
			
			_bg = new NineSliceSprite("Menus/assets/png/"+Assets.specializations.background_main,			bounds.Width, bounds.Height);
			AddChild(_bg);
			Colorize.Tint(_bg, 0x2D3040, 1);
						
			_buttonSectionBg = new NineSliceSprite("Menus/assets/png/"+Assets.common.panel_bg,				bounds.Width, 140);
			AddChild(_buttonSectionBg);
			Colorize.Tint(_buttonSectionBg, 0x232633, 1);
			
			_rewardsLabel = new TextBase();
			_rewardsLabel.Name = "rewardsLabel";
			_rewardsLabel.Width = bounds.Width;
			_rewardsLabel.FontName = "rajdhani_semibold";
			_rewardsLabel.Align = TextFormatAlign.Center;
			_rewardsLabel.Text = "menu.YOUR_REWARDS".LocString();
			_rewardsLabel.TextColor = 0x8491BC;
			_rewardsLabel.FontSize = 50;
			AddChild(_rewardsLabel);
			
			_rewardsContainer = new ContainerControl();
			AddChild(_rewardsContainer);
			
			ContinueButton = MenuUtils.CreateNineSliceButton(300, 75, "Menus/assets/png/"+Assets.common.btn_generique_green, 
					"menu.CONTINUE".LocString(), 45, 0x3A3532, TextFormatAlign.Center,
					null, 0, 0, 20, false);
			AddChild(ContinueButton);
			
			// Runs once while the reward row is still empty; SetContent aligns again once the row
			// has its real size.
			AlignAssets();
		}
		
		/// <summary>
		/// Appends items to the container in this order: token table entries, then unlocked tokens,
		/// then buildings, each placed at the running width with a 30 unit gap. Items from earlier
		/// calls are not removed. With three items 200 wide, the X values are 0, 230 and 460, and
		/// the width ends at 690 - 30 = 660. With no items, the width ends at -30 and the height at
		/// 0.
		/// </summary>
		private void CreateRewardItem()
		{			
			float rewardItemTotalWidth = 0;
			float rewardItemHeight = 0;
			float rewardItemTopMargin = 30;
			for(int i = 0; i < _data.Count; ++i)
			{
				SpecPopupRewardItem item = new SpecPopupRewardItem();
				_rewardsContainer.AddChild(item);
				// Equals the running total here, because only this loop has added items so far.
				item.X = i * (item.bounds.Width + rewardItemTopMargin);
				rewardItemHeight = item.bounds.Height;
				rewardItemTotalWidth += item.bounds.Width + rewardItemTopMargin;
				item.SetContent(_data.ElementAt(i));
			}
			if (_unlockedTokens != null)
			{
				for(int i = 0; i < _unlockedTokens.Count; ++i)
				{
					SpecPopupRewardItem item = new SpecPopupRewardItem();
					_rewardsContainer.AddChild(item);
					item.X = rewardItemTotalWidth;
					rewardItemHeight = item.bounds.Height;
					rewardItemTotalWidth += item.bounds.Width + rewardItemTopMargin;
					item.SetContent(_unlockedTokens.ElementAt(i));
				}	
			}
			if (_unlockBuilding != null)
			{
				for(int i = 0; i < _unlockBuilding.Count; ++i)
				{
					SpecPopupRewardItem item = new SpecPopupRewardItem();
					_rewardsContainer.AddChild(item);
					item.X = rewardItemTotalWidth;
					rewardItemHeight = item.bounds.Height;
					rewardItemTotalWidth += item.bounds.Width + rewardItemTopMargin;
					item.SetContent(_unlockBuilding.ElementAt(i));
				}
			}
			// Removes the gap counted after the last item, so the row width ends at that item's
			// right edge. The height is that of the last item created.
			rewardItemTotalWidth -= rewardItemTopMargin;
			_rewardsContainer.AnchorBounds = new Rectangle(0,0,rewardItemTotalWidth, rewardItemHeight);
		}
		
		private void AlignAssets()
		{
			// Places the button band flush with the bottom of the background.
			_buttonSectionBg.Y = _bg.Y + _bg.Height	- _buttonSectionBg.Height;
			// Centres the row using the AnchorBounds set by CreateRewardItem, not the children's
			// drawn size.
			_rewardsContainer.X = _bg.X + _bg.Width * 0.5f - _rewardsContainer.AnchorBounds.Width * 0.5f;
			_rewardsContainer.Y = _bg.Y + _bg.Height * 0.5f - _rewardsContainer.AnchorBounds.Height * 0.5f;
			
			_rewardsLabel.X = _bg.X;
			_rewardsLabel.Y = _bg.Y + 15;
			
			ContinueButton.X = _buttonSectionBg.X + _buttonSectionBg.Width * 0.5f - ContinueButton.Width*0.5f;
			ContinueButton.Y = _buttonSectionBg.Y + (_buttonSectionBg.Height )* 0.5f - ContinueButton.Height*0.5f;
		}
	}
}

/*
 * Shows a full-screen popup for a blueprint reward. Show takes either a token table entry or a CRM
 * bundle item from the popup arguments. The matching SetContent overload finds the car the token
 * belongs to, then fills the stacked blueprint cards, the count label, the requirement text and
 * the progress bar. StartOpenAnimation hides and repositions everything and tweens it back in.
 * When the sequence completes, StartVFX starts the feedback effect and sets the flag that lets a
 * tap close the popup. SetContent writes into the controls that CreateBluePrintContainer builds,
 * so those controls must exist before Show runs.
 */
using System;
using System.Linq;
using Ixtarex.VSS;
using Ixtarex.Aspects;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Sprites;
using Color32 = Ixtarex.Engine.Color32;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Components.Generic;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Flash.Media;
using UserInterface.Config;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Game.Utils;
using UserInterface.Menus.HUD;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.VFX;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using UserInterface.Assets;

namespace UserInterface.Popups
{
	[FastAccess]
	class BluePrintRewardPopup : PopupBase
	{
		#region "attributes"

		private FancyButton _continueButton;
		private ContainerControl _mainContainer;
		private ContainerControl _bluePrintContainer;
		/// <summary>
		/// Final X of the front card after the slide-in; the second and third cards end 20 and 40
		/// pixels further left, keeping the stagger set in CreateBluePrintContainer.
		/// </summary>
		private float _blueprint1Xpos = 90;

		private BigBlueprint _blueprint1;
		private BigBlueprint _blueprint2;
		private BigBlueprint _blueprint3;

		private BitmapBase _upgradeArrow;

		private BitmapBase _amountBluePrintBg;
		private TextBase _amountBluePrintLabel;

		private SkewedMask _requiredBluePrintBg;
		private TextBase _requiredBluePrintLabel;
		private LabeledProgressBar _bluePrintProgression;

		/// <summary>
		/// Cached car matched from the reward token; once set, SetContent skips both lookups, so
		/// later Show calls on this instance keep this car.
		/// </summary>
		private Car _carData;

		/// <summary>
		/// Player progression entry for _carData, read for its rank cost table and unlock state.
		/// </summary>
		private Game.Components.PlayerProfile.PlayerProgressionComponent.ICarInfo _carInfo;

		private WorldDisplay _mc_vfxHolder;
		private VFX _mc_vfx;
		/// <summary>
		/// Viewport area below the HUD top bar; every vertical centring in this popup uses its
		/// height.
		/// </summary>
		private Rectangle _stageBounds;

		private TweenSequence _openAnimationSequence;

		/// <summary>
		/// Popup arguments; exactly one of item or bundleItem is expected to be set, and
		/// StartOpenAnimation reads it again to roll the progress bar back.
		/// </summary>
		private BluePrintRewardPopupArgs _data;

		/// <summary>
		/// False while the open sequence runs and true once StartVFX has fired; OnTouchTap uses it
		/// to choose between finishing the animation and closing.
		/// </summary>
		private bool _animationCompleted;
		#endregion "attributes"

		#region "methods"

		public BluePrintRewardPopup()
		{
			this.Name = "BluePrintRewardPopup";
		}

		public override void Show(PopupData data)
		{
			base.Show(data);
			// The argument type decides which overload runs: item uses its Amount and bundleItem
			// uses its Quantity.
			_data = data.Data as BluePrintRewardPopupArgs;
			if (_data.item != null)
            {
				SetContent(_data.item);
			} else
            {
				SetContent(_data.bundleItem);
			}
			// Runs after SetContent so the tweens start from the positions and bar value that
			// SetContent just set.
			StartOpenAnimation();
		}

		/// <summary>
		/// Fills the popup from a bundle item. It first looks for a car whose blueprint token ID
		/// equals the item's token ID, then for a car whose own token ID matches. If neither
		/// matches, it shows only the raw token name and ID and creates no VFX.
		/// </summary>
		void SetContent(Game.Components.CRM.BundleItem item)
		{
			PlayerProgressionComponent playerProgression = Game.GameDll.World.GetPlayerProgression();
			if (_carData == null)
			{
				// Blueprint token match comes first; the car-token fallback below covers rewards
				// that give the car token itself.
				_carData = Cars.Table.Where(c => c.Token != null && c.BlueprintToken != null && c.BlueprintToken.ID == item.Token.ID).FirstOrDefault();
			}

			if (_carData == null)
			{
				_carData = Cars.Table.Where(c => c.Token != null && c.Token.ID == item.Token.ID).FirstOrDefault();
			}

			if (_carData == null)
			{
				// Unknown token: the label reads "Name::ID" and no cards, VFX or bar values are
				// set, so the remaining controls keep whatever state they had.
				_requiredBluePrintLabel.Text = item.Token.Name + "::" + item.Token.ID;
			}
			else
			{

				_carInfo = playerProgression.CarInfos.Where(cp => cp.Data.Id == _carData.Id).FirstOrDefault();
				var car = _carInfo.Data;

				// Setup vfx
				_mc_vfxHolder = new WorldDisplay();
				_mc_vfxHolder.Name = "_mc_vfxHolder";
				_mc_vfxHolder.MouseChildren = false;
				_mc_vfxHolder.MouseEnabled = false;
				_bluePrintContainer.AddChild(_mc_vfxHolder);

				// The effect is loaded disabled and frozen at time scale 0 on its "start" clip;
				// StartVFX switches it on only after the open animation completes.
				_mc_vfx = this.LoadVFX("3d/VFX/ui/UI_race_blueprint_feedback_00.tx", VFXManager.ReleaseMode.ClipToIdle);
				_mc_vfx.GameObject.Enabled = false;
				_mc_vfx.AnimatorComponent.TimeScale = 0f;
				_mc_vfx.AnimatorComponent.CurrentClipName = "start";
				_mc_vfx.Loop = false;
				_mc_vfxHolder.AddChild(_mc_vfx);

				_amountBluePrintLabel.Text = "x" + item.Quantity.ToString();

				// All cards are hidden first, so a quantity of 0 or below leaves none visible; 1
				// shows one card, 2 shows two, and anything above 2 shows all three, e.g. a
				// quantity of 5 shows three cards with the label "x5".
				_blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = false;

				_mc_vfx.ScaleX = 1.1f;
				_mc_vfx.ScaleY = 1.1f;
				_mc_vfx.X = 354;
				_mc_vfx.Y = 325;
				if (item.Quantity == 1)
				{
					_blueprint1.Visible = true;
					_blueprint1.SetContent(item.Token);
				}
				else if (item.Quantity == 2)
				{
					_blueprint1.Visible = _blueprint2.Visible = true;
					_blueprint1.SetContent(item.Token);
					_blueprint2.SetContent(item.Token);
				}
				else if (item.Quantity > 2)
				{

					_blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = true;
					_blueprint1.SetContent(item.Token);
					_blueprint2.SetContent(item.Token);
					_blueprint3.SetContent(item.Token);
				}

				// Stays 0 when the car has no next-rank cost entry, which selects the "ready"
				// texts below.
				int blueprintLeft = 0;
				if (_carInfo.NextRankCostTable.Count > 0)
				{
					var blueprintTable = _carInfo.NextRankCostTable[0];
					// Inventory is read after the claim; subtracting the quantity gives the
					// pre-claim count and adding it back gives newToken, the current inventory.
					// Example: 8 owned after claiming 3, next rank costs 10: bar 8/10,
					// blueprintLeft 2.
					int oldToken = Game.GameDll.World.GetInventoryProfile().GetToken(blueprintTable.Token.ID) - item.Quantity;
					int newToken = item.Quantity + oldToken;
					_bluePrintProgression.MaxValue = blueprintTable.Amount;
					_bluePrintProgression.CurrentValue = newToken;
					blueprintLeft = blueprintTable.Amount - newToken;
				}

				// Still missing tokens: smaller font, and a text key chosen by whether more than 5
				// are missing and whether the car is already unlocked (rank-up) or still locked
				// (unlock). Example: 6 missing on an unlocked car uses BLUEPRINT_REQUIRED_ABOVE_5
				// with 6.
				if (blueprintLeft > 0)
				{
					_requiredBluePrintLabel.FontSize = 45;
					if (_carInfo.IsUnlocked)
                    {
						_requiredBluePrintLabel.Text = blueprintLeft > 5
							? "menu.BLUEPRINT_REQUIRED_ABOVE_5".LocString(blueprintLeft).ToLocalUpper()
							: "menu.BLUEPRINT_REQUIRED_BELOW_5".LocString(blueprintLeft).ToLocalUpper();
					}
                    else
                    {
						_requiredBluePrintLabel.Text = blueprintLeft > 5
							? "menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK".LocString(blueprintLeft).ToLocalUpper()
							: "menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK".LocString(blueprintLeft).ToLocalUpper();
					}
				}
				else
				{
					// Nothing missing, or no cost entry: larger font and a single ready message,
					// rank-up for unlocked cars and unlock for locked ones.
					_requiredBluePrintLabel.FontSize = 70;
					if (_carInfo.IsUnlocked)
					{
						_requiredBluePrintLabel.Text = "menu.RANK_UP_READY".LocString().ToLocalUpper();
					}
					else
					{
						_requiredBluePrintLabel.Text = "menu.UNLOCK_READY".LocString().ToLocalUpper();
					}
				}

				// Resets positions and alpha now; StartOpenAnimation runs the same reset again
				// right before it builds the tweens.
				AlignAssetsBeforeAnimate();
			}
		}

		/// <summary>
		/// Same flow as the bundle overload, driven by the entry's Amount. The bar is set straight
		/// from the current inventory count, with no subtract-and-add step.
		/// </summary>
		void SetContent(Game.Utils.TokenTables.ITokenTableEntry item)
		{
			PlayerProgressionComponent playerProgression = Game.GameDll.World.GetPlayerProgression();
			if (_carData == null)
			{
				_carData = Cars.Table.Where(c => c.Token != null && c.BlueprintToken != null && c.BlueprintToken.ID == item.Token.ID).FirstOrDefault();
			}

			if (_carData == null)
			{
				_carData = Cars.Table.Where(c => c.Token != null && c.Token.ID == item.Token.ID).FirstOrDefault();
			}

			if (_carData == null)
			{
				_requiredBluePrintLabel.Text = item.Token.Name + "::" + item.Token.ID;
			}
			else
			{

				_carInfo = playerProgression.CarInfos.Where(cp => cp.Data.Id == _carData.Id).FirstOrDefault();
				var car = _carInfo.Data;

				// Setup vfx
				_mc_vfxHolder = new WorldDisplay();
				_mc_vfxHolder.Name = "_mc_vfxHolder";
				_mc_vfxHolder.MouseChildren = false;
				_mc_vfxHolder.MouseEnabled = false;
				_bluePrintContainer.AddChild(_mc_vfxHolder);

				_mc_vfx = this.LoadVFX("3d/VFX/ui/UI_race_blueprint_feedback_00.tx", VFXManager.ReleaseMode.ClipToIdle);
				_mc_vfx.GameObject.Enabled = false;
				_mc_vfx.AnimatorComponent.TimeScale = 0f;
				_mc_vfx.AnimatorComponent.CurrentClipName = "start";
				_mc_vfx.Loop = false;
				_mc_vfxHolder.AddChild(_mc_vfx);

				_amountBluePrintLabel.Text = "x" + item.Amount.ToString();

				_blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = false;

				_mc_vfx.ScaleX = 1.1f;
				_mc_vfx.ScaleY = 1.1f;
				_mc_vfx.X = 354;
				_mc_vfx.Y = 325;
				if (item.Amount == 1)
				{
					_blueprint1.Visible = true;
					_blueprint1.SetContent(item.Token);
				}
				else if (item.Amount == 2)
				{
					_blueprint1.Visible = _blueprint2.Visible = true;
					_blueprint1.SetContent(item.Token);
					_blueprint2.SetContent(item.Token);
				}
				else if (item.Amount > 2)
				{

					_blueprint1.Visible = _blueprint2.Visible = _blueprint3.Visible = true;
					_blueprint1.SetContent(item.Token);
					_blueprint2.SetContent(item.Token);
					_blueprint3.SetContent(item.Token);
				}

				int blueprintLeft = 0;
				if (_carInfo.NextRankCostTable.Count > 0)
				{
					var blueprintTable = _carInfo.NextRankCostTable[0];
					// The inventory count is used as is, so the bar and blueprintLeft are based on
					// the count after the claim, as in the bundle overload.
					int oldToken = Game.GameDll.World.GetInventoryProfile().GetToken(blueprintTable.Token.ID);
					int newToken = oldToken;
					_bluePrintProgression.MaxValue = blueprintTable.Amount;
					_bluePrintProgression.CurrentValue = newToken;
					blueprintLeft = blueprintTable.Amount - newToken;
				}

				if (blueprintLeft > 0)
				{
					_requiredBluePrintLabel.FontSize = 45;
					if (_carInfo.IsUnlocked)
					{
						_requiredBluePrintLabel.Text = blueprintLeft > 5
							? "menu.BLUEPRINT_REQUIRED_ABOVE_5".LocString(blueprintLeft).ToLocalUpper()
							: "menu.BLUEPRINT_REQUIRED_BELOW_5".LocString(blueprintLeft).ToLocalUpper();
					}
					else
					{
						_requiredBluePrintLabel.Text = blueprintLeft > 5
							? "menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK".LocString(blueprintLeft).ToLocalUpper()
							: "menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK".LocString(blueprintLeft).ToLocalUpper();
					}
				}
				else
				{
					_requiredBluePrintLabel.FontSize = 70;
					if (_carInfo.IsUnlocked)
					{
						_requiredBluePrintLabel.Text = "menu.RANK_UP_READY".LocString().ToLocalUpper();
					}
					else
					{
						_requiredBluePrintLabel.Text = "menu.UNLOCK_READY".LocString().ToLocalUpper();
					}
				}

				AlignAssetsBeforeAnimate();
			}
		}

		/// <summary>
		/// Puts every animated element in its start state: the main panel collapsed to zero height
		/// at the stage's vertical middle, the cards pushed off to the container's right edge 10
		/// pixels apart, and the texts, bar and arrow transparent.
		/// </summary>
		void AlignAssetsBeforeAnimate()
		{

			_mainContainer.Y = _stageBounds.Height * 0.5f;
			_mainContainer.ScaleY = 0;

			_blueprint1.Alpha = _blueprint2.Alpha = _blueprint3.Alpha = 0;
			// Cards start at the container's right edge and slide left to _blueprint1Xpos and its
			// offsets in StartOpenAnimation.
			_blueprint1.X = _bluePrintContainer.AnchorBounds.Width;
			_blueprint2.X = _blueprint1.X + 10;
			_blueprint3.X = _blueprint2.X + 10;

			_amountBluePrintBg.Alpha = _amountBluePrintLabel.Alpha = 0;

			_requiredBluePrintBg.Alpha = _requiredBluePrintLabel.Alpha = 0;
			// The required band starts level with the back card and tweens down to 35% of that
			// card's height below it.
			_requiredBluePrintLabel.Y = _requiredBluePrintBg.Y = _blueprint3.Y;

			// Each call moves the arrow 10 pixels down; the final tween raises it 10 pixels from
			// wherever it then is.
			_upgradeArrow.Y += 10f;
			_upgradeArrow.Alpha = 0;
			// Evaluated before StartOpenAnimation rolls the bar back, so the arrow shows when the
			// post-claim count reaches the next-rank cost.
			_upgradeArrow.Visible = (_bluePrintProgression.CurrentValue >= _bluePrintProgression.MaxValue);

			_bluePrintProgression.Y = _blueprint3.Y;
			_bluePrintProgression.Alpha = 0;
		}

		/// <summary>
		/// Builds and plays one tween sequence that opens the panel, slides the cards in, fades in
		/// the labels, counts the bar up by the reward amount and raises the arrow.
		/// </summary>
		void StartOpenAnimation()
		{
			// The null-conditional skips the sound when no audio component is registered.
			Game.GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play sfx_race_outro_item_required_tally_up");

			AlignAssetsBeforeAnimate();
			_animationCompleted = false;

			_openAnimationSequence = new TweenSequence();

			// StartVFX removes this handler itself, so the effect start and the completion flag
			// run once per sequence.
			_openAnimationSequence.OnComplete += StartVFX;

			// Container resize
			_openAnimationSequence.Add(new Tween(_mainContainer,
				500,
				new TweenProperties(
					new { Y = _stageBounds.Height * 0.5f - _mainContainer.AnchorBounds.Height * 0.5f, ScaleY = 1 },
				0, Cubic.EaseOut)));

			// Blueprints
			_openAnimationSequence.Add(new Tween(_blueprint1, 500,
				new TweenProperties(
					new { X = _blueprint1Xpos, Alpha = 1 },
					900, Cubic.EaseOut)));

			// Each card keeps 20 pixels left of the one in front, so the final stagger matches the
			// layout from CreateBluePrintContainer.
			_openAnimationSequence.Add(new Tween(_blueprint2, 500,
				new TweenProperties(
					new { X = _blueprint1Xpos - 20, Alpha = 1 },
					750, Cubic.EaseOut)));

			_openAnimationSequence.Add(new Tween(_blueprint3, 500,
				new TweenProperties(
					new { X = _blueprint1Xpos - 40, Alpha = 1 },
					600, Cubic.EaseOut)));

			// Amount Bg
			_openAnimationSequence.Add(new Tween(_amountBluePrintBg, 400,
				new TweenProperties(
					new { Alpha = 0.97f },
				1400, Cubic.EaseOut)));

			// Amount Label
			_openAnimationSequence.Add(new Tween(_amountBluePrintLabel, 400,
				new TweenProperties(
					new { Alpha = 1 },
				1400, Cubic.EaseOut)));

			// Required Bg
			_openAnimationSequence.Add(new Tween(_requiredBluePrintBg, 400,
				new TweenProperties(
					new { Y = _blueprint3.Y + _blueprint3.Height * 0.35f, Alpha = 1 },
				1600, Cubic.EaseOut)));

			// Required Label
			_openAnimationSequence.Add(new Tween(_requiredBluePrintLabel, 400,
				new TweenProperties(
					new { Y = _blueprint3.Y + _blueprint3.Height * 0.35f, Alpha = 1 },
				1600, Cubic.EaseOut)));

			// Progress Bar
			_openAnimationSequence.Add(new Tween(_bluePrintProgression, 600,
				new TweenProperties(
					new { Y = _blueprint3.Y + _blueprint3.Height * 0.6f, Alpha = 1 },
				1800, Cubic.EaseOut)));

			// reverse Progress Bar to value before claim
			if(_data.item!=null)
            {
				// Rolls the bar back by the reward amount, so the tween below counts it up to the
				// post-claim value. Example: a bar at 8 with a reward of 3 drops to 5 and counts
				// back up to 8.
				_bluePrintProgression.CurrentValue -= _data.item.Amount;
			}
            else
            {
				_bluePrintProgression.CurrentValue -= _data.bundleItem.Quantity;
			}

			// Progress Bar
			if (_data.item!=null) {

				// The target is read after the rollback, so it equals the value the bar held
				// before it, e.g. 5 + 3 = 8.
				_openAnimationSequence.Add(new Tween(_bluePrintProgression, 600,
					new TweenProperties(
						new { CurrentValue = _bluePrintProgression.CurrentValue + _data.item.Amount },
					2400, Cubic.EaseOut)));

			} else
            {
				_openAnimationSequence.Add(new Tween(_bluePrintProgression, 600,
					new TweenProperties(
						new { CurrentValue = _bluePrintProgression.CurrentValue + _data.bundleItem.Quantity },
					2400, Cubic.EaseOut)));
			}

			// Arrow icon
			_openAnimationSequence.Add(new Tween(_upgradeArrow, 800,
				new TweenProperties(
					new { Y = _upgradeArrow.Y - 10f, Alpha = 1 },
				2600, Cubic.EaseOut)));

			// Taps on the popup before completion go through OnTouchTap, which plays the sequence
			// from its full Duration instead of closing.
			_openAnimationSequence.Play();
		}

		/// <summary>
		/// Completion handler of the open sequence: it marks the animation done, then unfreezes the
		/// effect loaded in SetContent. The effect is null when no car matched, and then only the
		/// flag is set.
		/// </summary>
		private void StartVFX(object sender)
		{
			_animationCompleted = true;
			_openAnimationSequence.OnComplete -= StartVFX;
			if (_mc_vfx != null)
			{
				_mc_vfx.GameObject.Enabled = true;
				// Evaluates the animator at time 0 while it is enabled, then sets normal time
				// scale and resets the clip time, so the non-looping "start" clip plays once from
				// its beginning.
				_mc_vfx.AnimatorComponent.FakeUpdate(0);
				_mc_vfx.NeedsAdvance = true;
				_mc_vfx.AnimatorComponent.TimeScale = 1f;
				_mc_vfx.AnimatorComponent.Time = 0f;
				_mc_vfx.Loop = false;
			}
		}

		protected override void Destroy(object sender, EventArgs e)
		{
			base.Destroy(sender, e);
		}

		protected override void ElementsSetup()
		{
			base.ElementsSetup();

			// Height excludes the HUD top bar, so the panel centres in the area below it.
			_stageBounds = new Rectangle(LocalViewport.X, LocalViewport.Y, LocalViewport.Width, LocalViewport.Height - HUD.topBarHeight);

			// The dimming backdrop uses the full viewport height, while the content panel is
			// centred within _stageBounds.
			RectangleSprite bg = new RectangleSprite(_stageBounds.Width, LocalViewport.Height, Color32.FromARGB(4278852659u), Color32.FromARGB(4278852659u), 1f, -1f, -1f);
			bg.Alpha = 0.7f;
			bg.X = _stageBounds.X;
			bg.Y = _stageBounds.Y;
			AddChild(bg);

			//====================================================

			// Container with popup click event
			var mainContainer = new ContainerControl();
			mainContainer.AnchorBounds = new Rectangle(_stageBounds.X, 0, _stageBounds.Width, _stageBounds.Height);
			mainContainer.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.Middle;
			mainContainer.MouseChildren = false;
			mainContainer.TouchTap += OnTouchTap;
			AddChild(mainContainer);

			// Container where content will be added.
			_mainContainer = new ContainerControl();
			// Fixed 756-pixel-high panel spanning the stage width, centred vertically in the outer
			// container; AlignAssetsBeforeAnimate later moves and collapses it for the open tween.
			_mainContainer.AnchorBounds = new Rectangle(0, 0, mainContainer.AnchorBounds.Width, 756);
			_mainContainer.X = mainContainer.AnchorBounds.X;
			_mainContainer.Y = (mainContainer.AnchorBounds.Height * 0.5f) - (_mainContainer.AnchorBounds.Height * 0.5f);
			mainContainer.AddChild(_mainContainer);

			SkewedMask bg2 = new SkewedMask(_mainContainer.AnchorBounds.Width + 4, _mainContainer.AnchorBounds.Height, 0, true, 0xFFFFFF, false, 1, 662579);
			bg2.Alpha = 0.8f;
			_mainContainer.AddChild(bg2);

			//====================================================

			CreateBluePrintContainer();
		}

		/// <summary>
		/// First tap during the animation asks the sequence to play from its full duration; only
		/// after StartVFX has set _animationCompleted does a tap hide the popup.
		/// </summary>
		private void OnTouchTap(object sender, TouchEventArgs touchEvent)
		{
			if (_animationCompleted)
			{
				Hide();
			}
			else
			{
				_openAnimationSequence.Play(_openAnimationSequence.Duration);
			}
		}

		/// <summary>
		/// Builds the content once: three stacked cards, the upgrade arrow, the count badge, the
		/// required band with its label, and the progress bar. SetContent and the animation methods
		/// later only change their text, visibility, position and alpha.
		/// </summary>
		private void CreateBluePrintContainer()
		{

			// Container with information and icons
			_bluePrintContainer = new ContainerControl();
			_bluePrintContainer.AnchorBounds = new Rectangle(0, 0, 768, 635);
			_bluePrintContainer.X = _mainContainer.AnchorBounds.Width * 0.1f;
			_bluePrintContainer.Y = (_mainContainer.AnchorBounds.Height * 0.5f) - (_bluePrintContainer.AnchorBounds.Height * 0.5f);
			_mainContainer.AddChild(_bluePrintContainer);

			// Setup blueprints bigs
			// Blueprint 1
			_blueprint1 = new BigBlueprint();
			// Card height is 75% of the container height; copying ScaleY into ScaleX keeps the
			// card's proportions after the height change.
			_blueprint1.Height = _bluePrintContainer.AnchorBounds.Height * 0.75f;
			_blueprint1.ScaleX = _blueprint1.ScaleY;
			_blueprint1.Y = (_bluePrintContainer.AnchorBounds.Height * 0.5f - _blueprint1.Height * 0.5f);
			_blueprint1.X = (_bluePrintContainer.AnchorBounds.Width * 0.5f - _blueprint1.Width * 0.5f);

			// Blueprint 2
			_blueprint2 = new BigBlueprint();
			_blueprint2.Height = _blueprint1.Height;
			_blueprint2.ScaleX = _blueprint2.ScaleY;
			// Each further card sits 20 pixels up and left of the previous one, forming a fanned
			// stack.
			_blueprint2.Y = _blueprint1.Y - 20f;
			_blueprint2.X = _blueprint1.X - 20f;

			// Blueprint 3
			_blueprint3 = new BigBlueprint();
			_blueprint3.Height = _blueprint1.Height;
			_blueprint3.ScaleX = _blueprint3.ScaleY;
			_blueprint3.Y = _blueprint2.Y - 20f;
			_blueprint3.X = _blueprint2.X - 20f;

			// Add them to the stage
			_bluePrintContainer.AddChild(_blueprint3);
			_bluePrintContainer.AddChild(_blueprint2);
			_bluePrintContainer.AddChild(_blueprint1);

			// Show upgrade icon
			_upgradeArrow = new BitmapBase("Menus/assets/png/" + blueprint_shop.arrowblueprint, false, 50, 50);
			_upgradeArrow.X = _blueprint1.X + 30f;
			_upgradeArrow.Y = _blueprint1.Y + 30f;
			_bluePrintContainer.AddChild(_upgradeArrow);

			// Create amount container
			ContainerControl amountContainer = new ContainerControl();
			_bluePrintContainer.AddChild(amountContainer);

			// Container for result bg and texte
			// Add bg
			_amountBluePrintBg = new BitmapBase("Menus/assets/png/" + tle.bg_rewards, false, 50, 50);
			amountContainer.AddChild(_amountBluePrintBg);
			// Set container bounds, must be the same as bg
			amountContainer.AnchorBounds = new Rectangle(0, 0, _amountBluePrintBg.Width, _amountBluePrintBg.Height);
			// Set container position
			amountContainer.Y = _blueprint1.Y + 60; // align at the bottom
			amountContainer.X = (_blueprint1.AnchorBounds.Width - _amountBluePrintBg.Width + 20); // align at the right
																								  // Add label
			_amountBluePrintLabel = new TextBase();
			_amountBluePrintLabel.Name = "amountBluePrintLabel";
			_amountBluePrintLabel.FontSize = 60;
			_amountBluePrintLabel.Width = _amountBluePrintBg.Width;
			_amountBluePrintLabel.Height = _amountBluePrintBg.Height;
			_amountBluePrintLabel.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
			_amountBluePrintLabel.FontName = "rajdhani_semibold";
			_amountBluePrintLabel.TextColor = 0xFFFFFF;
			_amountBluePrintLabel.Filters = TextColors.LightBlueShadow;
			_amountBluePrintLabel.Align = TextFormatAlign.Center;
			_amountBluePrintLabel.VAlign = TextFormatVAlign.Middle;
			_amountBluePrintLabel.MouseEnabled = false;
			_amountBluePrintLabel.Text = "xXX";
			_amountBluePrintLabel.Multiline = false;
			amountContainer.AddChild(_amountBluePrintLabel);

			// Add "Required " bg
			_requiredBluePrintBg = new SkewedMask(_bluePrintContainer.AnchorBounds.Width * 1.2f, 120, 22, false, 0xFFFFFF, false, 1, 0);
			_requiredBluePrintBg.Tint(0x08111E, 1);
			// The band starts at the front card's right edge; AlignAssetsBeforeAnimate later moves
			// its Y and StartOpenAnimation tweens it.
			_requiredBluePrintBg.X = _blueprint1.X + _blueprint1.Width;
			_requiredBluePrintBg.Y = _blueprint1.Y + (_blueprint1.Height * 0.2f);
			_bluePrintContainer.AddChild(_requiredBluePrintBg);

			// Add "Required" label
			_requiredBluePrintLabel = new TextBase();
			_requiredBluePrintLabel.Name = "_requiredBluePrintLabel";
			_requiredBluePrintLabel.FontSize = 45;
			_requiredBluePrintLabel.StyleSheet = TextColors.GetBlueprintQuantityStyleSheet(52, false);
			_requiredBluePrintLabel.Width = _requiredBluePrintBg.Width;
			_requiredBluePrintLabel.Height = _requiredBluePrintBg.Height;
			_requiredBluePrintLabel.AntiSpillType = AntiSpillType.ReduceFont;
			_requiredBluePrintLabel.FontName = "rajdhani_semibold";
			_requiredBluePrintLabel.TextColor = 0xFFFFFF;
			_requiredBluePrintLabel.Filters = TextColors.LightBlueShadow;
			_requiredBluePrintLabel.Align = TextFormatAlign.Center;
			_requiredBluePrintLabel.VAlign = TextFormatVAlign.Middle;
			_requiredBluePrintLabel.MouseEnabled = false;
			// Placeholder text that SetContent always replaces, either with a requirement or ready
			// message or with the token name and ID.
			_requiredBluePrintLabel.Text = "menu.X_MORE_REQUIRED_TO_RANK_UP".LocString().ToLocalUpper();
			_requiredBluePrintLabel.Multiline = false;
			_requiredBluePrintLabel.X = _requiredBluePrintBg.X;
			_requiredBluePrintLabel.Y = _requiredBluePrintBg.Y;
			_bluePrintContainer.AddChild(_requiredBluePrintLabel);

			_bluePrintProgression = new LabeledProgressBar(
				"Menus/assets/png/" + common.progression_bar_blueprin_bg,
				"Menus/assets/png/" + common.progression_bar_blueprint,
				new Rectangle(0, 0, _bluePrintContainer.AnchorBounds.Width * 0.72f, 110),
				new Rectangle(0, 0, (_bluePrintContainer.AnchorBounds.Width * 0.72f) - 29, 76),
				new Borders(15, 27, 15, 27),
				new Borders(0, 15, 0, 15),
				true, 55, "rajdhani_semibold");

			_bluePrintProgression.Name = "_bluePrintProgression";
			// Sits 35 pixels left of the required label, under the cards.
			_bluePrintProgression.X = _requiredBluePrintLabel.X - 35f;
			_bluePrintProgression.Y = _blueprint1.Y + (_blueprint1.Height * 0.6f);
			// Initial value only; SetContent sets MaxValue and CurrentValue from the car's rank
			// cost and the player's inventory.
			_bluePrintProgression.CurrentValue = 0.5f;
			_bluePrintContainer.AddChild(_bluePrintProgression);

			// Modify progress bar values
            _bluePrintProgression.Fill.X = 15;
            _bluePrintProgression.Fill.Y = 17;

            // The count-up tween passes through fractional values, and rounding keeps the bar's
            // text a whole number.
            _bluePrintProgression.IsTextValueRounded = true;

            _bluePrintProgression.AddIcon("Menus/assets/png/" + common.icon_blueprint,10f);
			_bluePrintProgression.SetIconColor(16777215);
		}

		public override void Hide()
		{
			base.Hide();
		}

		#endregion "methods"
	}
}

/*
 * Shows one fuel order in one of three views, chosen by SetContent from the order's state. Waiting
 * orders get a processing view, and vacant or ready orders get a recipe view. Fulfilled or
 * completed orders get a tap-to-claim view, unless they have a valid end time and cannot be
 * claimed yet. Child views are looked up by name from the loaded template. Handlers are attached
 * when the box is added to the stage and detached on removal. Start, skip and claim actions go to
 * the order's owner. The claim view runs a looping pulse that is cancelled when content changes or
 * the box leaves the stage.
 */
using System;
using System.Linq;
using Game;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Config;
using UserInterface.Controls;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using static Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;

namespace UserInterface.Menus.FuelDepot
{
	[UIAsset("Menus/UITemplates/menu/fuel_depot/recipe_box.ui")]
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\FuelDepot\\FuelRecipeBox.cs", "", 16)]
	public class FuelRecipeBox : ContainerControl, IFastAccess
	{
		/// <summary>
		/// Each property runs GetChildByName on every access, so it yields null whenever the named
		/// child is absent or of another type.
		/// </summary>
		private ContainerControl _claimableContainer { get => GetChildByName("ClaimableContainer") as ContainerControl; }
		private FuelBoxProcessingState _producingContainer { get => GetChildByName("ProducingContainer") as FuelBoxProcessingState; }
		public FuelBoxRecipeState RecipeContainer { get => _recipeContainer; }
		private FuelLoadingState _fuelLoadingState { get => GetChildByName("LoadingContainer") as FuelLoadingState; }
		private FuelBoxRecipeState _recipeContainer { get => GetChildByName("RecipeContainer") as FuelBoxRecipeState; }

		private IOrder _data;
		private Action _forceRefresh;
		private Tween _animClaim;
		private TweenCancellationToken _claimableCancellationToken;

		public FuelRecipeBox() : base()
		{
			AddedToStage += Init;
			RemovedFromStage += Destroy;
		}

		/// <summary>
		/// Runs on AddedToStage and needs all named children to exist already, since it
		/// dereferences them without checks.
		/// </summary>
		private void Init(object sender, EventArgs e)
		{
			_producingContainer.Skip += OnSkip;
			_recipeContainer.Start += OnStart;
			_claimableContainer.TouchTap += OnTap;

			TextBase claimLabel = _claimableContainer.GetChildByName("ClaimLabel") as TextBase;
			claimLabel.Text = "menu.TAP_TO_CLAIM_VERBATIM".LocString(false);
		}

		/// <summary>
		/// Every tap restarts a pop from 0.7 to full scale over a duration of 420 with back easing,
		/// stopping any earlier pop. The claim itself goes through only when the order reports it
		/// can be claimed. SetContent must have run first, or _data is null.
		/// </summary>
		private void OnTap(object sender, TouchEventArgs touchEvent)
		{
			int animDuration = 420;
			_claimableContainer.ScaleX = _claimableContainer.ScaleY = 0.7f;
			_animClaim?.Stop();
			_animClaim = Tween.To(_claimableContainer, animDuration, new TweenProperties(new { ScaleX = 1f, ScaleY = 1f }, 0, Easing.Back.EaseOut));
			if (_data.CanClaim())
			{
				_data.Owner.ClaimOrder(_data);
			}
		}

		private void OnSkip(IOrder order)
		{
			order.Owner.SkipOrder(order, null);
		}

		private void OnStart(IOrder order)
		{
			// The owner comes from the stored order, while the order fulfilled is the one the
			// recipe view passes in.
			_data.Owner.FulfillOrder(order, null);
		}

		private void Destroy(object sender, EventArgs e)
		{
			// A null token is treated as already invoked, so cancellation only happens for a live,
			// unfired pulse.
			if (!(_claimableCancellationToken?.HasBeenInvoked ?? true)) _claimableCancellationToken.Invoke(false);

			_producingContainer.Skip -= OnSkip;
			_recipeContainer.Start -= OnStart;
			_claimableContainer.TouchTap -= OnTap;
		}

		private void SetClaimableQuantity(IOrder order)
		{
			var quantityControl = _claimableContainer.GetChildByName("Quantity") as TextBase;
			// Only the first reward whose token id equals the fuel currency id is shown, so an
			// amount of 25 displays "x25". Without such a reward, or without a Quantity child, the
			// text is left unchanged.
			var recipeReward = order.Rewards.Where(rd => rd.Token.Id == UserInterface.Config.Constants.CURRENCYID_FUEL).FirstOrDefault();
			if (quantityControl != null && recipeReward != null)
			{
				quantityControl.Text = string.Format("x{0}", recipeReward.Amount);
			}
		}

		private void AnimateClaimableState()
		{
			// Cancelling the previous pulse first keeps two looping sequences from scaling the box
			// at once.
			if (!(_claimableCancellationToken?.HasBeenInvoked ?? true)) _claimableCancellationToken.Invoke(false);

			_claimableCancellationToken = new TweenCancellationToken();

			//Animate transition
			var sequence = new TweenSequence(null, _claimableCancellationToken);
			// Each cycle grows the whole box from 1 to 1.1 over 1000. After a further delay of
			// 1000, the second tween shrinks it back over 1000. Loop repeats the pair.
			sequence.Add(Tween.FromTo(this, 1000f, new TweenProperties(null) { Ease = Easing.Cubic.EaseInOut }, new { ScaleX = 1f, ScaleY = 1f }, new { ScaleX = 1.1f, ScaleY = 1.1f }, null));
			sequence.Add(Tween.FromTo(this, 1000f, new TweenProperties(null) { Ease = Easing.Cubic.EaseInOut, Delay = 1000 }, new { ScaleX = 1.1f, ScaleY = 1.1f }, new { ScaleX = 1f, ScaleY = 1f }, null));
			sequence.Loop = true;
			sequence.Play(0f);
		}

        public void SetContent(IOrder data, Action forceRefresh)
		{
			_forceRefresh = forceRefresh;

			// All three views are hidden and the loading view is shown first, so only the switch
			// below decides what appears. A state not listed there leaves just the loading view.
			_claimableContainer.Visible = false;
			_producingContainer.Visible = false;
			_recipeContainer.Visible = false;
			_fuelLoadingState.Show();
			_data = data;

			if (!(_claimableCancellationToken?.HasBeenInvoked ?? true)) _claimableCancellationToken.Invoke(false);
			// Resetting the scale undoes any pulse that was stopped mid-cycle.
			this.ScaleX = this.ScaleY = 1;

			switch (_data.State)
			{
				case EOrderState.Waiting:

					_fuelLoadingState.Hide();
					_producingContainer.Visible = true;
					_producingContainer.SetContent(data, _forceRefresh);
					break;

				case EOrderState.Vacant:
				case EOrderState.Ready:

					_fuelLoadingState.Hide();
					_recipeContainer.Visible = true;
					_recipeContainer.SetContent(data);
					break;

				case EOrderState.Fulfilled:
				case EOrderState.Completed:

					_fuelLoadingState.Hide();
					// Orders that are not Order instances count as not claimable.
					bool claimableState = (data as Order)?.CanBeClaimed ?? false;
					// For example, a completed order with an invalid end time takes the claim view
					// even when CanBeClaimed is false.
					if (data.EndTime.IsValid() && !claimableState)
					{
						_producingContainer.Visible = true;
						_producingContainer.SetContent(data, _forceRefresh);
					}
					else
					{
						_claimableContainer.Visible = true;
						SetClaimableQuantity(data);
						AnimateClaimableState();
					}
					break;
			}
		}
	}
}

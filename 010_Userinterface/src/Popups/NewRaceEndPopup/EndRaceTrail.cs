/*
 * Flies a VFX trail from where the control sits to a given point, then hands the destination to a
 * callback and detaches itself. Init runs on reaching the stage and creates the container the
 * trail is loaded into, so SetContent must come after it. SetContent loads a trail chosen by
 * destination and starts two tweens, on X and on Y, with different easings. The start of the X
 * tween reveals the trail, and its completion calls back and removes the control; removal from the
 * stage stops both tweens and unloads the trail.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Media;
using UserInterface.Utilities;
using Ixtarex.Aspects;
using Game.Utils;
using Ixtarex.Engine.UI.VFX;

namespace UserInterface.Popups.NewRaceEndPopup
{
	[FastAccessProvider]
	internal partial class EndRaceTrail: ContainerControl
	{
		private Vector2 _position;
		private Action<Destination> _action;
		private Tween _animX;
		private Tween _animY;
		private WorldDisplay _trailContainer;
		private VFX _trail;
		private Destination _destination;

		public EndRaceTrail()
		{
			AddedToStage += Init;
			RemovedFromStage += OnDestroy;
		}

		private void OnDestroy(object sender, EventArgs e)
		{
			// Stops the tweens so they no longer drive a control that has left the stage.
			_animX?.Stop();
			_animY?.Stop();

			Destroy();
		}

		[Aspect(PointcutEnum.METHOD_EXECUTION, "* UserInterface.Popups.NewRaceEndPopup.EndRaceTrail.Init(..)")]
		private void Init(object sender, EventArgs e)
		{
			_trailContainer = new WorldDisplay()
			{
				Name = "mc_vfxHolder",
				MouseChildren = false,
				MouseEnabled = false
			};
			AddChild(_trailContainer);
		}

		public void SetContent(Destination destination, Vector2 position, Action<Destination> action = null, int delay = 0, bool doReverse = false)
		{
			_action = action;
			_destination = destination;
			// The trail is loaded hidden here and shown only when the X tween starts, so it stays
			// invisible during the delay.
			StartVfx();
			int duration = 1000;
			_animX = this.Tween(duration, new TweenProperties(new {X = position.X}, delay, Circular.EaseOut)
			{
				OnComplete = OnComplete,
				OnStart = OnStart
			});
			// Same duration and delay as X but without callbacks; ReverseBack makes the vertical
			// path first swing against the direction of travel.
			_animY = this.Tween(duration, new TweenProperties(new {Y = position.Y}, delay, ReverseBack));
		}

		private void StartVfx()
		{
			// Trophies, and any value without its own branch such as BluePrints, use the trophy
			// trail.
			string trail = "3d/VFX/ui/UI_race_trophy_trail_00.tx";

			if (_destination == Destination.Trophies)
			{
				trail = "3d/VFX/ui/UI_race_trophy_trail_00.tx";
			}
			else if (_destination == Destination.Coins)
			{
				trail = "3d/VFX/ui/UI_race_currency_trail_00.tx";
			}

			_trail = this.LoadVFX(trail);

			if (_trail != null)
			{
				// Disabled, with time frozen, until StartTrail runs.
				_trail.GameObject.Enabled = false;
				_trail.AnimatorComponent.TimeScale = 0;
				_trail.AnimatorComponent.CurrentClipName = "loop";
				_trail.Loop = true;
				_trailContainer.AddChild(_trail);
			}
		}

		/// <summary>
		/// Easing with t elapsed, b start, c change and d duration. At t = 0 it returns b, and at t
		/// = d the coefficients sum to 1, giving b + c. At t/d = 0.2 it yields about b − 0.39c, a
		/// dip against the direction of travel.
		/// </summary>
		public double ReverseBack(double t, double b, double c, double d)
		{
			t = t / d;
			double t2 = t * t; //Square of T
			double t3 = t2 * t; //Cube of T

			return (c * (0.550000000000001 * t3 * t2 + 7 * t2 * t2 - 12.4 * t3 + 9.2 * t2 - 3.35 * t)) + b;
		}

		private double NormalBack(double t, double b, double c, double d)
		{
			t = t / d;
			double t2 = t * t; //Square of T
			double t3 = t2 * t; //Cube of T

			// Same endpoints: the coefficients sum to 1, so t = d returns b + c.
			return c * (1.3475 * t3 * t2 + (-3.84249999999999) * t2 * t2 + (6.495) * t3 + (-9) * t2 + 6 * t) + b;
		}

		private void OnStart(object sender)
		{
			StartTrail();
		}

		private void StartTrail()
		{
			if (_trail != null)
			{
				_trail.GameObject.Enabled = true;
				// Time is reset to zero after this advance so the loop clip plays from its start.
				_trail.AnimatorComponent.FakeUpdate(0);
				_trail.NeedsAdvance = true;
				_trail.AnimatorComponent.TimeScale = 1;
				_trail.AnimatorComponent.Time = 0;
				_trail.Loop = true;
			}
		}
		
		private void OnComplete(object sender)
		{
			// The callback runs before detaching, while the control is still in its parent.
			_action?.Invoke(_destination);
			if (Parent != null)
			{
				Parent.RemoveChild(this);
			}
		}

		private void Destroy()
		{
			// Unloads through the reference, then clears the field.
			this.UnloadVFX(ref _trail);
			_trail = null;
			_trailContainer?.Dispose();
		}

		public enum Destination
		{
			Trophies,
			Coins,
			BluePrints
		}
	}
}

/*
 * Jitters a target control around the position it had when the shake was built. StartAnimation
 * turns the shake on and resets the counter. Each Advance call after that counts up, and every
 * interval-th call tweens X, Y or both to a new random offset from that base. StopAnimation, or a
 * null target, stops the tweens and snaps the target back to its base.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;

namespace UserInterface.Components.Generic
{
	public class ShakeAnim : ContainerControl
	{
		public enum ShakeType
		{
			X,
			Y,
			XY,
		}

		private Control _target;
		private float _XVariation;
		private float _YVariation;
		private Tween _XAnim;
		private Tween _YAnim;
		private int _interval;

		private ShakeType _shakeType;

		private Random _rn;
		private int _currentInterval;

		private Tween.EaseDelegate _ease;
		public ShakeAnim(Control target, float XVariation = 2, float YVariation = 5, int interval = 1, ShakeType shakeType = ShakeType.XY, Tween.EaseDelegate ease = null) : base()
		{
			_rn = new Random();

			_target = target;
			// The base is captured once here, so any later move of the target is undone by
			// ResetPos.
			_baseXPos = _target.X;
			_baseYPos = _target.Y;
			_XVariation = XVariation;
			_YVariation = YVariation;
			_interval = interval;
			if (ease == null)
			{
				_ease = Ixtarex.Engine.UI.Animation.Easing.Sine.EaseOut;
			}
			else
			{
				_ease = ease;
			}
			_shakeType = shakeType;
		}

		public void StartAnimation()
		{
			IsShaking = true;
			_currentInterval = 0;
			NeedsAdvance = true;
		}

		public void StopAnimation()
		{
			IsShaking = false;
			NeedsAdvance = false;
			_XAnim?.Stop();
			_YAnim?.Stop();
			ResetPos();
			_target.UpdateLayout();
		}

		public void ResetPos()
		{
			if (_target != null)
			{
				_target.X = _baseXPos;
				_target.Y = _baseYPos;
			}
		}

		public float XVariation
		{
			get { return _XVariation; }
			set { _XVariation = value; }
		}

		public float YVariation
		{
			get { return _YVariation; }
			set { _YVariation = value; }
		}

		public bool IsShaking { get; private set; } = false;

		private float _baseXPos;
		private float _baseYPos;

		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			// The counter runs even while idle but is zeroed by StartAnimation. With interval 1,
			// every call picks a new offset.
			_currentInterval++;
			if (!IsShaking)
			{
				ResetPos();
				return;
			}

			if (_target != null)
			{
				// Requesting another advance each frame keeps the shake running until it is
				// stopped.
				NeedsAdvance = true;
			}
			else
			{
				IsShaking = false;
				NeedsAdvance = false;
				ResetPos();
				return;
			}

			if (_currentInterval >= _interval)
			{
				_currentInterval = 0;

				double rand = 0;
				float randFloat = 0;


				if (_shakeType == ShakeType.XY || _shakeType == ShakeType.X)
				{
					rand = _rn.NextDouble();
					randFloat = (float)rand * _XVariation;
					// Next(0, 4) yields 0 to 3, so 0 or 2 flips the sign, giving an even chance
					// either way. For example, XVariation 2 with rand 0.5 gives an offset of 1 or
					// -1.
					if ((_rn.Next(0, 4) % 2) == 0) randFloat = -randFloat;
					// Stopping the previous tween keeps two tweens from driving X at once.
					_XAnim?.Stop();
					float xPos = _baseXPos + randFloat;
					_XAnim = Tween.To(_target, 10, new TweenProperties(new { X = xPos }, 0, _ease));
				}

				if (_shakeType == ShakeType.XY || _shakeType == ShakeType.Y)
				{
					rand = _rn.NextDouble();
					randFloat = (float)rand * _YVariation;
					if ((_rn.Next(0, 4) % 2) == 0) randFloat = -randFloat;
					_YAnim?.Stop();
					float yPos = _baseYPos + randFloat;
					_YAnim = Tween.To(_target, 10, new TweenProperties(new { Y = yPos }, 0, _ease));
				}
			}
		}
	}
}

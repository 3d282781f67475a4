/*
 * Flies one currency particle trail from a start point to an end point in two tweened legs, then
 * detaches itself. Init runs when the control is added to the stage and creates a world display
 * holding the trail VFX. SetContent must be called after the control has a parent, because both
 * points are converted into the parent's local space. The first leg eases X and Y separately
 * toward a random waypoint, staggered by index, and the completion of its Y tween starts the
 * second leg toward the end point. Destroy runs on removal from the stage; it unloads the VFX,
 * disposes the holder and stops both tweens.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Utilities;
using System;

namespace UserInterface.Components.Info
{
    public class CurrencyVfx : ContainerControl
    {
        public int Amount = 0;
        VFX _particleTrail;
        WorldDisplay _vfxHolder;
        Tween _XAnim;
        Tween _YAnim;
        Vector2 _startPosition;
        Vector2 _endPosition;
        /// <summary>
        /// Set for even indices and used to choose the first-leg easing. Once true it stays true
        /// for this instance.
        /// </summary>
        bool _wasReverse = false;

        public CurrencyVfx() : base()
        {
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }
        void Destroy(object sender, System.EventArgs e)
        {
            if (_particleTrail != null)
            {
                this.UnloadVFX(ref _particleTrail);
            }
            _vfxHolder?.Dispose();
            _XAnim?.Stop();
            _YAnim?.Stop();
        }
        public void SetContent(Game.Data.Token token, int amount , Vector2 startPosition,Vector2 endPosition , int index)
        {
            Vector2 start = ((DisplayObject)Parent).GlobalToLocal(startPosition);
            Vector2 end = ((DisplayObject)Parent).GlobalToLocal(endPosition);

            // Random waypoint: even indices go 1000 to 1300 to the right, odd ones go 50 to 350 to
            // the left, and all go 100 to 400 up. Example: index 3 is odd, so it moves left and
            // its tweens wait 3 × 200 = 600 ms.
            int range = 300;
            Random r = new Random();
            float randomX;
            if (index % 2 == 0)
            {
                _wasReverse = true;
                randomX = startPosition.X + (1000 + (range * (float)r.NextDouble())) ;
            }
            else
                randomX = startPosition.X - (50 + (range * (float)r.NextDouble()));
            float randomY = startPosition.Y - ( 100 + (range * (float)r.NextDouble()));
            _startPosition = start;
            _endPosition = end;
            X = start.X;
            Y = start.Y;

            int animTime =500;
            int delay = 200;
            if (_wasReverse)
            {
                _XAnim = Tween.To(this, animTime, new TweenProperties(new { X = randomX }, delay * index, Cubic.EaseIn));
                // Only the Y tween carries the completion handler. Both tweens share duration and
                // delay, so they end together.
                _YAnim = Tween.To(this, animTime, new TweenProperties(new { Y = randomY } , delay * index, reverseBack) { OnComplete = OnAnimPart1Complete });
            }
            else
            {
                _XAnim = Tween.To(this, animTime, new TweenProperties(new { X = randomX }, delay * index, Cubic.EaseOut));
                _YAnim = Tween.To(this, animTime, new TweenProperties(new { Y = randomY }, delay * index, Cubic.EaseIn) { OnComplete = OnAnimPart1Complete });
            }
            
        }
        /// <summary>
        /// Custom easing in the (t, b, c, d) form: t is normalized by d and b + c × polynomial is
        /// returned. The coefficients sum to 0.55 + 7 − 12.4 + 9.2 − 3.35 = 1, so at t = d the
        /// value lands on b + c.
        /// </summary>
        public double reverseBack(double t, double b, double c, double d)
		{
			t /= d;
			double squared = t * t;
			double cubed = squared * t;
			return b + c * (0.550000000000001 * cubed * squared + 7 * squared * squared + -12.4 * cubed + 9.2 * squared + -3.35 * t);
		}
        private void OnAnimPart1Complete(object sender) 
        {
            int animTime = 500;
            if (_wasReverse)
            {
                _XAnim = Tween.To(this, animTime, new TweenProperties(new { X = _endPosition.X }, 0, solution5));
            }
            else
            {
				_XAnim = Tween.To(this, animTime, new TweenProperties(new { X = _endPosition.X }, 0, solution5));
            }
            _YAnim = Tween.To(this, animTime, new TweenProperties(new { Y = _endPosition.Y }, 0, test) { OnComplete = OnAnimComplete });
        }
		public double reversedX(double t, double b, double c, double d)
		{
			t /= d;
			double squared = t * t;
			double cubed = squared * t;
			// The coefficients sum to 1 (0.2 − 6.3975 + 14.195 − 13.495 + 6.4975), so this also
			// ends at b + c.
			return b + c * (0.200000000000002 * cubed * squared + -6.3975 * squared * squared + 14.195 * cubed + -13.495 * squared + 6.4975 * t);
		}
        public double test(double t, double b, double c, double d)
        {
            t /= d;
            // Linear, so the Y leg toward the end point moves at constant speed.
            return b + c * t ;
        }
		public double solution5(double t, double b, double c, double d)
		{
			t /= d;
			double squared = t * t;
			double cubed = squared * t;
			// The coefficients sum to 1 (−1.4 + 3.45 − 2.3 + 1.3 − 0.05), so X finishes exactly at
			// the end position.
			return b + c * (-1.4 * cubed * squared + 3.45 * squared * squared + -2.3 * cubed + 1.3 * squared + -0.05 * t);
		}
		private void OnAnimComplete(object sender) 
        {
            // Guards against the control having been detached already. Removing it ends this
            // item's lifetime, and cleanup is left to Destroy, the RemovedFromStage handler.
            if (Parent != null)
            {
                Parent.RemoveChild(this);
            }
        }
        void Init(object sender, System.EventArgs e)
        {
            _vfxHolder = new WorldDisplay();
            // Keeps the trail and its holder from catching mouse input.
            _vfxHolder.MouseChildren = _vfxHolder.MouseEnabled = false;
            AddChild(_vfxHolder);
            _particleTrail = this.LoadVFX("3d/VFX/ui/UI_collect_trail_01.tx");
            _vfxHolder.AddChild(_particleTrail);
        }
    }
}

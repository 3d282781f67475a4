/*
 * Implements a sliding toggle. The inherited check sprite is dragged horizontally between minPos
 * and maxPos, limits worked out once from bg's bounds. On release, Checked is set by which half of
 * the track the knob is in, and the knob snaps to that end. Once horizontal motion outweighs
 * vertical, the move handler moves to the stage's capture phase and stops propagation of later
 * moves. Removal from the stage detaches the handlers, and the fast-access members expose the
 * eight fields by token, handing other levels to CheckBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Controls
{
    public class Switch : CheckBox, IFastAccess
    {
        /// <summary>
        /// Track graphic whose bounds set the knob's travel; it must be assigned before
        /// EvaluateBounds first runs.
        /// </summary>
        protected MovieClip bg;
        /// <summary>
        /// A zero width marks the limits as not yet computed.
        /// </summary>
        protected Rectangle boundsRectangle;
        protected float minPos;
        protected float maxPos;
        /// <summary>
        /// Distance from the knob's X to the grab point, so the knob does not jump under the
        /// finger.
        /// </summary>
        protected float touchOffset;
        protected float padding;
        /// <summary>
        /// True once the current drag is judged horizontal and moved to the capture phase; reset on
        /// touch end.
        /// </summary>
        protected bool captureInputs;
        protected Vector2 touchPos;

        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public Switch()
            : base()
        {
            AddedToStage += this.AddedToStageHandler;
            RemovedFromStage += this.RemovedFromStageHandler;
        }

        private void AddedToStageHandler(object sender, EventArgs e)
        {
            this.EvaluateBounds();

            TouchBegin += this.TouchBeginHandler;
        }

        private void RemovedFromStageHandler(object sender, EventArgs e)
        {
            this.TouchBegin -= this.TouchBeginHandler;
            this.Stage.TouchMove -= this.TouchMoveHandler;
            this.Stage.TouchEnd -= this.TouchEndHandler;
            this.Stage.CaptureTouchMove -= this.TouchMoveHandler;
        }

        private void TouchBeginHandler(object sender, TouchEventArgs e)
        {
            // touchPos anchors the direction test in TouchMoveHandler.
            this.touchPos = e.LocalPos;
            this.touchOffset = e.LocalPos.X - this.check.X;

            this.Stage.TouchMove += this.TouchMoveHandler;
            this.Stage.TouchEnd += this.TouchEndHandler;
        }

        private void TouchMoveHandler(object sender, TouchEventArgs e)
        {
            // Example with minPos 4, maxPos 32 and touchOffset 6: a finger at local X 30 puts the
            // knob at 24, and one at 50 clamps it to 32.
            var newPos = this.GlobalToLocal(e.StagePos);

            this.check.X = Math.Min(Math.Max(minPos, newPos.X - this.touchOffset), maxPos);

            // If user intensions are to scroll.
            Vector2 distVec = e.LocalPos - this.touchPos;
            // The subscription switch happens once per drag, because captureInputs blocks it from
            // then on; after that, each move event is stopped from reaching further handlers.
            if (this.captureInputs == false && Math.Abs(distVec.X) > Math.Abs(distVec.Y))
            {
                this.Stage.TouchMove -= this.TouchMoveHandler;
                this.Stage.CaptureTouchMove += this.TouchMoveHandler;
                this.captureInputs = true;
            }

            if (this.captureInputs)
            {
                e.StopImmediatePropaggation();
            }
        }

        private void TouchEndHandler(object sender, TouchEventArgs e)
        {
            // Strict comparison: with limits 4 and 32 the midpoint is 18, so a knob at exactly 18
            // ends unchecked and one at 20 ends checked.
            this.Checked = this.check.X > (minPos + maxPos) / 2;

            this.GotoFinalPosition();
            this.Stage.CaptureTouchMove -= this.TouchMoveHandler;
            this.Stage.TouchMove -= this.TouchMoveHandler;
            this.Stage.TouchEnd -= this.TouchEndHandler;
            this.captureInputs = false;
        }

        private void EvaluateBounds()
        {
            // Runs once. padding is the gap between bg's left edge and the knob's current X, and
            // maxPos mirrors it on the right. Example: bg X 0, width 60, knob X 4, width 24 gives
            // padding 4, minPos 4 and maxPos 32. The whole bg rectangle becomes the hit area.
            if (this.boundsRectangle.Width == 0)
            {
                this.boundsRectangle = bg.GetBounds(this);

                this.padding = this.check.X - this.boundsRectangle.X;
                this.minPos = this.boundsRectangle.X + this.padding;
                this.maxPos = this.boundsRectangle.Right - this.check.Width - this.padding;
                this.HitRect = this.boundsRectangle;
            }
        }

        protected void GotoFinalPosition()
        {
            this.check.X = this.Checked ? maxPos : minPos;
        }

        #region Overridden

        protected override void StartTransition()
        {
            // A state change makes sure the limits exist, then places the knob straight at the end
            // matching Checked.
            this.EvaluateBounds();

            this.GotoFinalPosition();
        }

        #endregion

		void IFastAccess.SetFastValue(int token, int level, object value) => SetFastValueAtLevel(token, level, value);
		object IFastAccess.GetFastValue(int token, int level) => GetFastValueAtLevel(token, level);

		protected new void SetFastValueAtLevel(int token, int level, object value)
		{
			// A nonzero level addresses CheckBox or its ancestors, passed down with one level
			// removed.
			if (level!=0)
			{
				base.SetFastValueAtLevel(token, level-1, value);
				return;
			}
			
			// Tokens 1 to 8 write the fields directly; unknown tokens throw FastAccessException.
			switch (token)
			{
				case 1:
				{
					this.bg = (MovieClip)value;
					break;
				}
				case 2:
				{
					this.boundsRectangle = (Rectangle)value;
					break;
				}
				case 3:
				{
					this.minPos = (Single)value;
					break;
				}
				case 4:
				{
					this.maxPos = (Single)value;
					break;
				}
				case 5:
				{
					this.touchOffset = (Single)value;
					break;
				}
				case 6:
				{
					this.padding = (Single)value;
					break;
				}
				case 7:
				{
					this.captureInputs = (Boolean)value;
					break;
				}
				case 8:
				{
					this.touchPos = (Vector2)value;
					break;
				}
				default: throw new FastAccessException(token);
			}
		}
		
		protected new object GetFastValueAtLevel(int token, int level)
		{
			if (level!=0)
			{
				return base.GetFastValueAtLevel(token, level-1);
			}
			
			switch (token)
			{
				case 1: return bg;
				case 2: return boundsRectangle;
				case 3: return minPos;
				case 4: return maxPos;
				case 5: return touchOffset;
				case 6: return padding;
				case 7: return captureInputs;
				case 8: return touchPos;
				default: throw new FastAccessException(token);
			}
		}
		
		/// <summary>
		/// Builds the shared map under a lock on the type. A name found here gets the level in bits
		/// 24 and up, and unknown names go to CheckBox one level deeper.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
        protected new static int GetFastTokenAtLevel(FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap==null)
			{
				__FastAccessMap = new Dictionary<FastTokenKey, int>(8)
				{
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Switch", "bg")] = 1,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Switch", "boundsRectangle")] = 2,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Switch", "minPos")] = 3,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Switch", "maxPos")] = 4,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Switch", "touchOffset")] = 5,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Switch", "padding")] = 6,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Switch", "captureInputs")] = 7,
					[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.UI.Controls.Switch", "touchPos")] = 8,
				};
			}
			
			int token;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
			{
				token= CheckBox.GetFastTokenAtLevel(fastTokenKey, level+1);
			}
			else
			{
				token|=level<<24;
			}
			
			return token;
		}
    }
}

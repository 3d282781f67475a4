/*
 * Bridges touches captured on a UI Stage to the game's touchpad input. Init subscribes to the
 * stage's capture events and Destroy removes those subscriptions, so the two calls go in pairs.
 * The handlers keep the latest touch in TouchEvent. An end is forwarded at once and then cleared,
 * while a begin or a move is forwarded only when CallOnTouchBegin or CallOnTouchMove is called.
 * Each forwarded touch is a copy with a global position.
 */
using Game.Inputs;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Managers
{
    public class UITouchManager
    {
        protected Stage Stage;

        public TouchEventArgs TouchEvent 
        { 
            get; 
            set; 
        }

        public bool DisableTouch { get; set; } = false;

        public UITouchManager(Stage stage)
        {
            Stage = stage;
        }

        public void Destroy()
        {            
            Stage.CaptureTouchBegin -= StageTouchBeginHandler;
            Stage.CaptureTouchEnd -= StageTouchEndHandler;
            Stage.CaptureTouchMove -= StageTouchMoveHandler;
        }

        public void Init()
        {
            Stage.CaptureTouchBegin += StageTouchBeginHandler;
            Stage.CaptureTouchEnd += StageTouchEndHandler;
            Stage.CaptureTouchMove += StageTouchMoveHandler;
        }

        /// <summary>
        /// A default position means the stored touch's StagePos is used, so an explicit (0,0) is
        /// treated the same way, and both pass through LocalToGlobal.
        /// </summary>
        public void CallOnTouchEnd(Vector2 position = default ( Vector2 ) )
        {
            if (position == default(Vector2))
            {
                position = Stage.LocalToGlobal(TouchEvent.StagePos);
            }
            else
            {
                position = Stage.LocalToGlobal(position);
            }
            InputHandler inHandler = Stage.World.GetGlobalComponent<InputHandler>();
            inHandler?.touchpad?.OnTouchEnded(CreateNewTouchEvent(position));
        }

        public void CallOnTouchBegin(Vector2 position = default ( Vector2 ) )
        {
            // Nothing is forwarded without a stored touch or while DisableTouch is set; the move
            // path checks only the stored touch.
            if (TouchEvent == null || DisableTouch) return;            

            if (position == default(Vector2))
            {
                position = Stage.LocalToGlobal(TouchEvent.StagePos);
            }
            else
            {
                position = Stage.LocalToGlobal(position);
            }

            InputHandler inHandler = Stage.World.GetGlobalComponent<InputHandler>();
            inHandler?.touchpad?.OnTouchStarted(CreateNewTouchEvent(position));

            // The game input is committed only on begin, after the touchpad has received the
            // start.
            GameInputComponent gameInput = Stage.World.GetGlobalComponent<GameInputComponent>();
            gameInput?.Commit();
        }

        public void CallOnTouchMove(Vector2 position = default ( Vector2 ) )
        {
            if (TouchEvent == null) return;

            if (position == default(Vector2))
            {
                position = Stage.LocalToGlobal(TouchEvent.StagePos);
            }
            else
            {
                position = Stage.LocalToGlobal(position);
            }

            InputHandler inHandler = Stage.World.GetGlobalComponent<InputHandler>();
            inHandler?.touchpad?.OnTouchMoved(CreateNewTouchEvent(position));
        }

        /// <summary>
        /// Copies every field of the stored touch except the stage position, which becomes pos, so
        /// TouchEvent must be set.
        /// </summary>
        private TouchEventArgs CreateNewTouchEvent(Vector2 pos)
        {
            return new TouchEventArgs(TouchEvent.Type, TouchEvent.Bubbles, TouchEvent.Cancelable, TouchEvent.TouchID, TouchEvent.PrimaryTouch, TouchEvent.LocalPos, pos);
        }

        private void StageTouchMoveHandler(object sender, TouchEventArgs touchEvent)
        {
            TouchEvent = touchEvent;
        }

        private void StageTouchEndHandler(object sender, TouchEventArgs touchEvent)
        {
            // The touch is stored first because CallOnTouchEnd reads it, and cleared afterwards so
            // begin and move calls are ignored until the stage captures another touch.
            TouchEvent = touchEvent;
            CallOnTouchEnd();
            TouchEvent = null;
        }

        private void StageTouchBeginHandler(object sender, TouchEventArgs touchEvent)
        {
            TouchEvent = touchEvent;
        }
    }
}

/*
 * Container that creates a new GameObjectFollowingBubble for each ShowBubble call. It hides itself
 * while a non-HUD menu is on top of the stack and clears every bubble when the game client
 * requests a load. Listeners are attached on the first add to the stage and detached on removal.
 */
using Game.Online;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using System;
using UserInterface.Managers;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;

namespace UserInterface.Components.Info
{
    public class GameObjectBubbleManager : Sprite
    {
        private RootManager _root;

        public GameObjectBubbleManager()
        {
            AddedToStage += Init;
            MouseChildren = MouseEnabled = false;
        }

        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;
            _root = DisplayObjectUtilities.GetRoot(Stage);

            AddBaseEventListener();
        }

        private void AddBaseEventListener()
        {
            RemovedFromStage += Destroy;
            _root.MenuStack.StackChanged += OnMenuStackChanged;
            // This is a static event, so it is detached in RemoveBaseEventListener together with
            // the menu handler.
            GameClientComponent.LoadRequested += OnLoadRequestedEvent;
        }

        private void Destroy(object sender, EventArgs e)
        {
            RemoveBaseEventListener();
        }

        private void RemoveBaseEventListener()
        {
            RemovedFromStage -= Destroy;
            // _root is set only once Init has run, so the handlers are detached only if they were
            // attached.
            if (_root != null)
            {
                _root.MenuStack.StackChanged -= OnMenuStackChanged;
                GameClientComponent.LoadRequested -= OnLoadRequestedEvent;
            }
        }

        private void OnMenuStackChanged(object sender, MenuEventArgs e)
        {
            if (_root != null && !(_root.MenuStack.Top is HUD))
            {
                Visible = false;
            }
            else
            {
                Visible = true;
            }
        }

        /// <summary>
        /// There is no de-duplication: repeated calls for the same object add more bubbles.
        /// </summary>
        public void ShowBubble(string message, GameObject gameObject)
        {
            GameObjectFollowingBubble bubble = new GameObjectFollowingBubble();
            AddChild(bubble);
            bubble.Show(message, gameObject);
        }

        /// <summary>
        /// Removes the bubbles directly without calling their Hide, so their AnimationDone
        /// callbacks are not raised.
        /// </summary>
        public void OnLoadRequestedEvent(object sender, EventArgs args)
        {
            RemoveAllChildren();
        }
    }
}

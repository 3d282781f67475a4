/*
 * Shows an edit timer over a selected building using two copies of the same arrow icon, with the
 * later-added copy greyed and clipped by a rectangle mask. The constructor builds the icons and
 * mask, but the timer starts only in OnAdded, once the sprite is on stage and the root manager and
 * gameplay bridge can be found. There a tween shrinks the mask's vertical scale from 1 to 0 over
 * the edit time, so less of the grey copy is drawn over the coloured one as time passes.
 */
using Game;
using Game.Engine;
using Game.UI;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using UserInterface.Controls;
using UserInterface.Controls.CommonMisc;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Assets;
using UserInterface.Bridges.Gameplay;
using Ixtarex.Aspects;

namespace UserInterface.Menus.HUD.Controls
{
    public class BuildingEdition : Sprite, IFastAccess
    {
        public RootManager Root { get; protected set; }

        private GameplayBridge _gameplayBridgeInstance;


        protected Ixtarex.Engine.GameObject SelectedBuilding;
        protected float TimeToEdit;

        protected BitmapBase mc_baseIcon;
        protected BitmapBase pickupIcon;
        protected Sprite mc_mask;
        protected Ixtarex.Engine.UI.Animation.Tween _tween;

        /// <summary>
        /// Stores the target and duration only; the timer cannot start here because Stage, Root and
        /// the bridge are not available until OnAdded runs.
        /// </summary>
        public BuildingEdition(Ixtarex.Engine.GameObject selected, float timeToEdit)
        {
            SelectedBuilding = selected;
            TimeToEdit = timeToEdit;
            AddedToStage += OnAdded;
            pickupIcon = new BitmapBase(Hud.Edit_Arrow, false, 50, 50) { Name = "pickupIcon" };
            pickupIcon.CenterH();
            AddChild(pickupIcon);
            mc_baseIcon = new BitmapBase(Hud.Edit_Arrow, false, 50, 50) { Name = "mc_baseIcon" };
            mc_baseIcon.CenterH();
            AddChild(mc_baseIcon);

            mc_baseIcon.Desaturate();
            // The mask spans x from -Width/2 to +Width/2 to match the horizontally centred icon
            // (for a 50-wide icon, -25 to 25) and runs from y 0 down to the icon's height.
            mc_mask = Draw.DrawRectangle(new Rectangle(mc_baseIcon.Width * -.5f, 0, mc_baseIcon.Width, mc_baseIcon.Height), 0xff0000, null);
            AddChild(mc_mask);
            mc_baseIcon.Mask = mc_mask;
        }

        protected void OnAdded(object sender, EventArgs e)
        {
            Root = UserInterface.Utilities.DisplayObjectUtilities.GetRoot(Stage);
            _gameplayBridgeInstance = Root.GetBridge<GameplayBridge>();
            // Unsubscribing makes the root lookup and tween start run once, even if the sprite is
            // later added to a stage again.
            AddedToStage -= OnAdded;
            // Resets the mask to full height before tweening; TimeToEdit is multiplied by 1000 for
            // the tween duration, so 2.5 gives 2500.
            mc_mask.ScaleY = 1;

            _tween = Ixtarex.Engine.UI.Animation.Tween.To(mc_mask, TimeToEdit * 1000, new TweenProperties(new { ScaleY = 0f }), null);
            _tween.Complete += HideCompleteHandler;
        }

        public override void Dispose()
        {
            base.Dispose();

            RemoveChild(pickupIcon);
            Root = null;
        }

        private void HideCompleteHandler(object sender)
        {
            // Detaches the handler and clears the field once the mask has reached zero height.
            _tween.Complete -= HideCompleteHandler;
            _tween = null;
        }

        void onCompletedReleased(object sender, TouchEventArgs touchEvent)
        {
            (sender as BuildingTokenItem).TouchEnd -= onCompletedReleased;
        }

        void OnTokenCraftingCompletedEvent(object sender, EventArgs eventArgs)
        {
        }

        void onSetQueueItem(object sender, ListViewItemEventArgs e)
        {
        }


        void onSetRessourcesItem(object sender, ListViewItemEventArgs e)
        {
        }

        void onPanelTimer(object sender, EventArgs e)
        {
        }


        void onRessourcesTouchEnd(object sender, TouchEventArgs touchEvent)
        {
        }


        void onRessourcesTouchBegin(object sender, TouchEventArgs touchEvent)
        {
        }

        void onRessourcesDragEnd(object sender, DragDropListViewItemEventArgs e)
        {
        }


        void onRessourcesDragMove(object sender, DragDropListViewItemEventArgs e)
        {
        }

        void onRessourcesDragBegin(object sender, DragDropListViewItemEventArgs e)
        {
        }
    }
}

/*
 * Renders one market slot as a tile: the constructor builds every state sub-view up front and
 * hides it, and SetContent hides them all again and then shows at most one, chosen from the slot's
 * state and offer. The data-taking constructor waits until the view is on stage before its first
 * SetContent. Each SetContent call detaches the touch handlers and attaches them again, and
 * leaving the stage detaches them. The hasTouchEffect flag that SetContent sets decides both the
 * press highlight and whether Bump plays. The two event-args classes at the end only carry a slot
 * index.
 */
using System;
using UserInterface.Utilities;
using Game;
using Game.Components;
using Game.Components.Legal;
using Game.Utils;
using Ixtarex.Engine.UI.Animation;
using Game.Components.Market;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Menus.Market.MarketSlotViewsStates;
using Control = Ixtarex.Engine.UI.Controls.Control;
using static Game.Data.Tokens;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Market
{
    internal class MarketSlotView : Control, IFastAccess
    {
        /// <summary>
        /// Replaced on every SetContent call, and read by IsLocked; SetContent reads data.state, so
        /// a null slot throws there.
        /// </summary>
        public MarketSlot data { get; private set; }

        private const float _height = 287;
        private const float _margins = 10;

        private const float _advertisedIconSize = 50;
        private const float _tokenSize = 160;

        private MarketSlotViewsStates.NewOfferState _createOfferContainer;
        private MarketSlotViewsStates.GemLockedState _gemLockedContainer;
        private MarketSlotViewsStates.FacebookLockedState _facebookLockedContainer;
        private Sprite _emptyContainer;
        private MarketSlotViewsStates.MarketSlotSoldState _soldContainer;
        private MarketSlotViewsStates.OfferState _offerContainer;
        /// <summary>
        /// Static and shared by every slot view; it must be set before any view is constructed,
        /// because the constructor sizes AnchorBounds and each state sub-view from it.
        /// </summary>
        public static float width { get; set; }
        public static float height
        {
            get { return _height; }
        }

        /// <summary>
        /// True only when an offer exists, the view is on a stage, and the offer's unlock level is
        /// above the player's level; for example UnlockLevel 12 against level 10 gives true, and
        /// off stage it is always false.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return data.offer != null && Stage != null && data.offer.UnlockLevel >
                       Stage.GetRoot().GetBridge<Bridges.PlayerProfile.PlayerProfileBridge>().PlayerProfile.Level;
            }
        }

        /// <summary>
        /// Reset to false by each SetContent; nothing in this class sets it to true.
        /// </summary>
        public bool Tapped = false;

        /// <summary>
        /// Gates both the brightness highlight on touch and the Bump animation.
        /// </summary>
        private bool hasTouchEffect = true;

        /// <summary>
        /// Evaluated once per instance; if there is no legal manager component it falls back to
        /// true, so the Facebook state is never built.
        /// </summary>
        private bool isForbiddenSNS = GameDll.World.GetGlobalComponent<LegalManagerComponent>()?.IsForbiddenQuestRequireSNS() ?? true;

        public MarketSlotView()
        {
            AnchorBounds = new Rectangle(0, 0, width, _height);

            _soldContainer = new MarketSlotViewsStates.MarketSlotSoldState(width, _height);
            AddChild(_soldContainer);

            //Create facebook lock state
            if ((!GameUtils.IsRemovingFacebook) && !isForbiddenSNS)
            {
                _facebookLockedContainer = new MarketSlotViewsStates.FacebookLockedState(width, _height);
                AddChild(_facebookLockedContainer);
            }
            
            //Create gem locked state
            _gemLockedContainer = new MarketSlotViewsStates.GemLockedState(width, _height);
            AddChild(_gemLockedContainer);

            //Create new offer state
            _createOfferContainer = new MarketSlotViewsStates.NewOfferState(width, _height);
            AddChild(_createOfferContainer);

            _offerContainer = new MarketSlotViewsStates.OfferState(width, _height);
            AddChild(_offerContainer);

            // Must run after AnchorBounds is set, since the empty state sizes and centres itself
            // from it; it is also the last child added.
            CreateEmptyState();
        }

        private void CreateEmptyState()
        {
            _emptyContainer = new Sprite();
            _emptyContainer.Name = "_emptyContainer";
            AddChild(_emptyContainer);

            var background = new NineSliceSprite("Menus/assets/png/" + Assets.market.bg_slot_create, AnchorBounds.Width, AnchorBounds.Height, 0, 0, 0, 0);

            _emptyContainer.AddChild(background);
            Colorize.Tint(background, 0x838383, 100);
            background.Alpha = 0.7f;

            var labelEmpty = new TextBase();
            labelEmpty.Width = AnchorBounds.Width;
            labelEmpty.Name = "labelEmpty";
            labelEmpty.Height = _advertisedIconSize;
            labelEmpty.FontName = "rajdhani_semibold";
            labelEmpty.FontSize = 40;
            labelEmpty.TextColor = 0x2E4765;
            labelEmpty.AntiSpillType = AntiSpillType.None;
            labelEmpty.Align = TextFormatAlign.CENTER;
            labelEmpty.Text = "menu.EMPTY_CAPS".LocString();
            _emptyContainer.AddChild(labelEmpty);
            // Centres the label horizontally: with a width of 300 and a label width of 300, X =
            // 150 - 150 = 0.
            labelEmpty.X = AnchorBounds.Width*0.5f - labelEmpty.Width*0.5f;
            // Centres by measured text height: with a TextHeight of 48, Y = 143.5 - 24 = 119.5.
            labelEmpty.Y = AnchorBounds.Height*0.5f - labelEmpty.TextHeight*0.5f;

            _emptyContainer.Visible = false;
        }

        /// <summary>
        /// Also called directly from SetContent, with null arguments, to strip the handlers before
        /// they are added again.
        /// </summary>
        private void OnRemoveFromStage(object sender, EventArgs e)
        {
            TouchBegin -= OntouchBegin;
            TouchEnd -= OntouchEnd;
            TouchOut -= OntouchEnd;
            RemovedFromStage -= OnRemoveFromStage;
        }

        /// <summary>
        /// Also handles TouchOut, so sliding a finger off the tile restores its brightness.
        /// </summary>
        private void OntouchEnd(object sender, TouchEventArgs touchEvent)
        {
            Colorize.SetBrightness(this, 0);
        }

        private void OntouchBegin(object sender, TouchEventArgs touchEvent)
        {
            if (hasTouchEffect)
                Colorize.SetBrightness(this, 0.2f);
        }

        /// <summary>
        /// Defers SetContent until the view is added to a stage, because IsLocked needs Stage to
        /// look up the player level.
        /// </summary>
        public MarketSlotView(MarketSlot data) : this()
        {
            this.data = data;
            AddedToStage += OnAddedToStage;
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            // Unsubscribes itself, so only the first time the view is added to a stage sets its
            // content.
            AddedToStage -= OnAddedToStage;
            SetContent(data, false);
        }

        public void StartAnim()
        {
            _offerContainer.StartAnim();
        }

        public void SetContent(MarketSlot data, bool isVisiting)
        {
            this.data = data;

            ScaleX = ScaleY = 1;

            hasTouchEffect = true;
            Tapped = false;

            // Detaching first means calling SetContent again leaves one subscription per event
            // instead of stacking duplicates.
            OnRemoveFromStage(null, null);

            if (_facebookLockedContainer != null)
                _facebookLockedContainer.Visible = false;
            _createOfferContainer.Visible = false;
            _gemLockedContainer.Visible = false;
            _soldContainer.Visible = false;
            // Stops the offer animation before hiding it, so a hidden view keeps no running tween.
            _offerContainer.StopAnim();
            _offerContainer.Visible = false;
            _emptyContainer.Visible = false;

            switch (data.state)
            {
                case MarketSlotState.Unlocked:
                    //Check if the player has an active offer
                    if (data.offer != null && Tokens.Table.GetByKey(data.offer.TokenId)?.Data != null)
                    {
                        //Show sold state
                        if (data.offer.Sold)
                        {
                            _soldContainer.Visible = true;
                            _soldContainer.SetContent(data, isVisiting);
                            // A sold slot reacts to touch only on the player's own market, not
                            // while visiting.
                            hasTouchEffect = !isVisiting;
                        }
                        else
                        {
                            // Show standard offer state
                            _offerContainer.Visible = true;
                            _offerContainer.SetContent(data, isVisiting);
                            // A locked offer gets no highlight; off stage IsLocked is false, so
                            // the effect stays on.
                            hasTouchEffect = !IsLocked;
                        }
                    }
                    //Player doesn't have an active offer
                    else
                    {
                        //In case we're visiting another player, show empty slot state
                        if (isVisiting)
                        {
                            // Visiting a slot with no offer shows a plain empty tile that does not
                            // react to touch.
                            _emptyContainer.Visible = true;
                            hasTouchEffect = false;
                        }
                        else
                        {
                            //Show create offer state
                            _createOfferContainer.Visible = true;
                        }
                    }
                    break;

                case MarketSlotState.GemLocked:
                    _gemLockedContainer.Visible = true;
                    _gemLockedContainer.SetContent(data.costToUnlock);
                    break;
                case MarketSlotState.FbLocked:
                    // When the Facebook state was never built, an FbLocked slot shows no sub-view
                    // at all.
                    if (_facebookLockedContainer != null)
                    {
                        _facebookLockedContainer.Visible = true;
                        _facebookLockedContainer.SetContent(data.costToUnlock);    
                    }
                    
                    break;
            }

            // Attached whatever the state: OntouchBegin checks hasTouchEffect, but OntouchEnd
            // always resets brightness to 0.
            TouchBegin += OntouchBegin;
            TouchEnd  += OntouchEnd;
            TouchOut  += OntouchEnd;
            RemovedFromStage += OnRemoveFromStage;
        }

        public void Bump()
        {
            // Jumps to 1.2 scale, then tweens back to 1 with a quartic ease-out over 420 tween
            // time units; it does nothing when touch effects are off.
            if(hasTouchEffect){
                ScaleX = ScaleY = 1.2f;
                Tween.To(this, 420,
                    new TweenProperties(new { scaleX = 1f, scaleY = 1f }, 0, Easing.Quartic.EaseOut));
            }
        }
    }

    /// <summary>
    /// Carries only the index of the slot that the event refers to.
    /// </summary>
    public class RemoveOfferEventArgs : EventArgs
    {
        public int SlotIndex;

        public RemoveOfferEventArgs(int slotIndex)
        {
            SlotIndex = slotIndex;
        }
    }

    public class AdvertiseOfferEventArgs : EventArgs
    {
        public int SlotIndex;

        public AdvertiseOfferEventArgs(int slotIndex)
        {
            SlotIndex = slotIndex;
        }
    }
}

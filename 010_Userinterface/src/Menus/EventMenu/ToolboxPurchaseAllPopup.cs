/*
 * Shows the rewards from opening toolboxes. ToolboxOpening drops SPECIAL tokens from the reward
 * list and puts the rest into either one single-token item or a layout of generated token items.
 * It then pops each item in with a scale tween. Init has to run before AnimateShowRewards, because
 * the animation reads the lists that Init builds. When the last item's tween finishes, the control
 * becomes interactable and shows its Continue button, and a tap on it or anywhere on the stage
 * calls onContinue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Game.Data;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls; 
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Newtonsoft.Json;
using UserInterface.Popups;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using Ixtarex.Aspects;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.EventMenu
{
    [UIAsset("Menus/UITemplates/menu/event_menu/toolbox_opening_token_item.ui")]
    public class ToolboxOpeningTokenItem : ContainerControl
    {
        [Category ("Sprites")]
        public ImageSprite TokenImage { get; set; }
        
        [Category ("Sprites")]
        public Textended TokenAmount { get; set; }

        /// <summary>
        /// One token covers every tween of the current show animation, and invoking it with false
        /// cancels them.
        /// </summary>
        private TweenCancellationToken _cancellationToken;

        public ToolboxOpeningTokenItem()
        {
            RemovedFromStage += OnRemovedFromStage;
        }

        public void SetContent(ITokenTableEntry reward)
        {
            if (TokenImage != null)
                TokenImage.Path = MenuUtils.GetTokenImage(reward.Token);

            if (TokenAmount != null)
                TokenAmount.Text = $"x{reward.Amount}";
        }
        
        public void AnimateShow(int delay = 0, Action callback = null)
        {
            // Cancels any earlier sequence first, so a repeated call doesn't leave two sequences
            // driving the same scale.
            _cancellationToken?.Invoke(false);
            _cancellationToken = new TweenCancellationToken();

            var tweenSequence = new TweenSequence(null, _cancellationToken);
            // The first step holds the item at scale 0 for the length of delay, so it stays hidden
            // until its turn.
            tweenSequence.Add(Tween.FromTo(this, delay, properties: null, fromValues: new { ScaleX = 0.0f, ScaleY = 0.0f }, toValues: new { ScaleX = 0.0f, ScaleY = 0.0f }));
            // The pop overshoots and settles: 0 to 1.5 over 200, then 0.9 over 150, then 1.0 over
            // 100, so 450 in total after the delay.
            tweenSequence.Add(Tween.FromTo(this, 200, new TweenProperties {Ease = Easing.Quartic.EaseInOut, Delay = delay}, new { ScaleX = 0.0f, ScaleY = 0.0f }, new { ScaleX = 1.5f, ScaleY = 1.5f }));
            tweenSequence.Add(Tween.FromTo(this, 150, new TweenProperties { Ease = Easing.Quartic.EaseInOut, Delay = delay + 200 }, new { ScaleX = 1.5f, ScaleY = 1.5f }, new { ScaleX = 0.9f, ScaleY = 0.9f }));
            tweenSequence.Add(Tween.FromTo(this, 100, new TweenProperties { Ease = Easing.Quartic.EaseInOut, Delay = delay + 350 }, new { ScaleX = 0.9f, ScaleY = 0.9f }, new { ScaleX = 1.0f, ScaleY = 1.0f }));

            // The callback runs only when the whole sequence completes, and it ignores the
            // completion argument.
            if (callback != null)
                tweenSequence.OnComplete = (_) => callback.Invoke();

            tweenSequence.Play();
        }

        /// <summary>
        /// Stops the tweens when the item leaves the stage, so they don't keep animating a detached
        /// control.
        /// </summary>
        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            _cancellationToken?.Invoke(false);
        }
    }

    [UIAsset("Menus/UITemplates/menu/event_menu/toolbox_opening.ui")]
    public class ToolboxOpening : ContainerControl
    {
        
        [Category ("Sprites")]
        public ContainerControl ToolboxContainer { get; set; }

        [Category ("Sprites")]
        public ContainerControl OneTokenContainer { get; set; }

        [Category ("Sprites")]
        public ContainerControl MultipleTokensContainer { get; set; }

        [Category ("Sprites")]
        public Textended ToolboxAmount { get; set; }

        [Category ("Sprites")]
        public ToolboxOpeningTokenItem SingleTokenItem { get; set; }

        [Category ("Sprites")]
        public ContainerControl MultipleTokensLayout { get; set; }

        [Category ("Sprites")]
        public IAPButton ContinueButton { get; set; }
        
        public delegate void OnClose(object sender = null, TouchEventArgs touchEvent = null);
        /// <summary>
        /// Continue invokes this with no arguments, so both parameters keep their null defaults.
        /// </summary>
        public OnClose onContinue;
        
        /// <summary>
        /// Holds the rewards left after filtering, set by Init. AnimateShowRewards reads its Count
        /// to choose the single or multiple path.
        /// </summary>
        private List<ITokenTableEntry> _rewards;
        private List<ToolboxOpeningTokenItem> _multipleRewardsItems;
        private Ixtarex.VSS.AudioGlobalActorComponent _audioGlobalComponent;


        public ToolboxOpening()
        {
            MouseEnabled = true;
            // Taps go to the control as a whole rather than to its children. MouseEnabled also
            // gates Continue.
            MouseChildren = false;

            AddedToStage += OnAddedToSage;
            RemovedFromStage += OnRemovedFromStage;
        }

        public void Init(List<ITokenTableEntry> rewards, int toolboxCount)
        {
            // Drops every SPECIAL token. For example, three entries with one SPECIAL leave two,
            // which takes the multiple-items path.
            _rewards = rewards.FindAll((token) => !(token.Token.Type == Game.Data.Token.EType.SPECIAL));
            _multipleRewardsItems = new List<ToolboxOpeningTokenItem>();

            if (ToolboxContainer != null)
                ToolboxContainer.Visible = true;
            
            if (OneTokenContainer != null)
                OneTokenContainer.Visible = false;

            if (MultipleTokensContainer != null)
                MultipleTokensContainer.Visible = false;

            if (ToolboxAmount != null)
            {
                ToolboxAmount.Text = $"x{toolboxCount}";
                // The toolbox count text is filled in but kept hidden.
                ToolboxAmount.Visible = false;
            }
                
            if (ContinueButton != null)
                ContinueButton.SetLabel("menu.CONTINUE".LocString());

            // Only exactly one reward uses the single item. Zero rewards take the else branch,
            // which clears the layout and adds nothing.
            if (_rewards.Count == 1)
            {
                SingleTokenItem?.SetContent(_rewards[0]);
            }
            else
            {
                if (MultipleTokensLayout != null)
                {
                    // Clearing first removes any items left from an earlier Init.
                    MultipleTokensLayout.RemoveAllChildren();

                    foreach (var reward in _rewards)
                    {
                        // Each item is built from the same template that ToolboxOpeningTokenItem
                        // declares as its asset.
                        var tokenItem = DisplayObject.CreateFromFile(
                            "Menus/UITemplates/menu/event_menu/toolbox_opening_token_item.ui") as ToolboxOpeningTokenItem;
                        tokenItem.SetContent(reward);
                        _multipleRewardsItems.Add(tokenItem);

                        MultipleTokensLayout.AddChild(tokenItem);
                    }

                    // The layout is recomputed once, after all children have been added.
                    MultipleTokensLayout.UpdateLayout();
                }
            }

            // This reads Stage.World, so the control must be on a stage when Init runs.
            _audioGlobalComponent = Stage.World.GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>();
        }

        /// <summary>
        /// MouseEnabled doubles as the gate checked in Continue, and the button's visibility
        /// follows it.
        /// </summary>
        public void SetInteractable(bool interactable, bool playSound = false)
        {
            MouseEnabled = interactable;

            if (ContinueButton != null)
                ContinueButton.Visible = interactable;

            if (playSound)
            {
                PlayItemAudio();
            }
        }

        private void PlayItemAudio()
        {
            _audioGlobalComponent?.StartAction("Play_Events_Chest_Item");
        }

        private void Continue(object sender, TouchEventArgs touchEvent)
        {
            // Taps that arrive before the reward animation has enabled interaction are ignored.
            if (!MouseEnabled)
                return;
            
            onContinue?.Invoke();
        }

        public void HideToolboxContainer()
        {
            if (ToolboxContainer != null)
                ToolboxContainer.Visible = false;
        }

        /// <summary>
        /// With zero rewards, interaction is enabled at once without a sound. With several rewards,
        /// each item starts 250 later than the one before; three items start at 0, 250 and 500. The
        /// earlier items play the audio cue when they finish, and the last one enables interaction
        /// with the cue, so each item sounds once.
        /// </summary>
        public void AnimateShowRewards()
        {
            if (_rewards.Count == 0)
            {
                SetInteractable(true);
            }
            else if (_rewards.Count == 1)
            {
                if (SingleTokenItem != null)
                    SingleTokenItem.AnimateShow(0, () => SetInteractable(true, true));

                // The container is shown right after the tween starts, while its first step holds
                // the item at scale 0.
                if (OneTokenContainer != null)
                    OneTokenContainer.Visible = true;
            }
            else
            {
                if (MultipleTokensLayout != null)
                {
                    for (var i = 0; i < _multipleRewardsItems.Count; i++)
                    {
                        var rewardItem = _multipleRewardsItems[i];
                        var delay = i * 250;
                        
                        if (i == _multipleRewardsItems.Count - 1)
                        {
                            rewardItem.AnimateShow(delay, () => SetInteractable(true, true));
                        }
                        else
                        {
                            rewardItem.AnimateShow(delay, () => PlayItemAudio());   
                        }
                    }
                }
                
                if (MultipleTokensContainer != null)
                    MultipleTokensContainer.Visible = true;
            }
        }

        private void OnAddedToSage(object sender, EventArgs e)
        {
            // The handler is on both the stage and the control, so a tap anywhere can continue.
            Stage.TouchTap += Continue;
            TouchTap += Continue;
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Both subscriptions are removed again, so the stage doesn't keep calling into a
            // removed control.
            Stage.TouchTap -= Continue;
            TouchTap -= Continue;
        }
    }
}

/*
 * Shows a car's progress as a dust-icon label reading current/max and a circular progress bar that
 * animates to the matching fraction, and also defines a small container that holds a fresh stats
 * panel. Setting either progression value rewrites the label, recomputes the target ratio and
 * snaps the bar back to 0. PlayAnim then tweens the bar from there up to that ratio, so the bar
 * stays empty until PlayAnim is called. Leaving the stage cancels any tween still running.
 * EventCarStats replaces its stats child once, when it is first added to the stage.
 */
using System;
using System.ComponentModel;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Generic;
using UserInterface.Components.Menus;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter.CarUpgrade;
using Ixtarex.Aspects;

namespace UserInterface.Menus.EventMenu.Components
{
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\EventMenu\\Components\\EventCarProgression.cs", "", 18)]
    [UIAsset("Menus/UITemplates/menu/event_menu/event_car_progression.ui")]
    public class EventCarProgression : Control
    {
        #region properties
        /// <summary>
        /// Stored values behind the two properties; each setter ends in UpdateCarProgression, so
        /// the label and the target ratio follow the latest pair.
        /// </summary>
        private int _maxProgressionValue = 0;
        private int _currentProgressionValue = 0;
        /// <summary>
        /// Handle of the running bar tween, kept so that a later PlayAnim or removal from the stage
        /// can cancel it.
        /// </summary>
        private TweenCancellationToken _cancellationToken = null;

        [Category("Properties")]
        public int MaxProgressionValue
        {
            get
            {
                return _maxProgressionValue;
            }
            set
            {
                // Values of 0 or below become 1, which keeps the ratio division from dividing by
                // zero; setting 0 stores 1.
                _maxProgressionValue = value > 0 ? value : 1;
                UpdateCarProgression();
            }
        }
        
        [Category("Properties")]
        public int CurrentProgressionValue
        {
            get
            {
                return _currentProgressionValue;
            }
            set
            {
                _currentProgressionValue = value;
                UpdateCarProgression();
            }
        }

        [Category("Sprites")]
        public BigBlueprint BigBlueprint { get; set; }

        [Category("Sprites")]
        public TextBase CarProgressionLabel { get; set; }

        [Category("Sprites")]
        public CircularProgressBar CarProgressBar { get; set; }
        #endregion properties

        /// <summary>
        /// Length passed to Tween.To for the bar animation.
        /// </summary>
        private const float _animDuration = 1200f;
        private float _ratio = 0;

        public EventCarProgression()
        {
            AddedToStage += OnAddedToStage;
            RemovedFromStage += OnRemovedFromStage;
        }

        private void OnRemovedFromStage(object sender, EventArgs e)
        {
            // Unsubscribing makes this run only once, and the running tween is cancelled so it
            // stops once the control is off stage.
            RemovedFromStage -= OnRemovedFromStage;
            _cancellationToken?.Invoke(false);
        }

        private void OnAddedToStage(object sender, EventArgs e)
        {
            AddedToStage -= OnAddedToStage;
            // Applies values that were set before the child sprites were on stage.
            UpdateCarProgression();
        }
        
        private void UpdateCarProgression()
        {
            if (CarProgressionLabel != null)
            {
                var dustIcon = Utilities.MenuUtils.GetHtmlScaledIcon(Assets.newUIAssets.dust_icon, 28, 0, 5);
                CarProgressionLabel.HtmlText = $"{dustIcon} {CurrentProgressionValue}/{MaxProgressionValue}";
            }

            if (CarProgressBar != null)
            {
                // Fraction capped at 1: 3 of 4 gives 0.75, while 6 of 4 gives 1.5 and is capped to
                // 1. It is only stored here; PlayAnim applies it.
                _ratio = ((float)CurrentProgressionValue / (float)MaxProgressionValue) < 1 ? ((float)CurrentProgressionValue / (float)MaxProgressionValue) : 1;
                
                //ratio is set to 0 to prevent the weird flick that happens otherwise
                CarProgressBar.Ratio = 0;
            }
        }

        public void PlayAnim()
        {
            // Cancel any earlier tween first so two tweens never drive Ratio at once; the new
            // token lets this one be cancelled later.
            _cancellationToken?.Invoke(false);
            _cancellationToken = new TweenCancellationToken();
            Tween.To(CarProgressBar, _animDuration, new TweenProperties(new { Ratio = _ratio }, 100f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseInOut), _cancellationToken);
        }
    }

    public class EventCarStats : ContainerControl
    {
        public CarUpgradeStatsPanelForTemplate Stats;

        public EventCarStats()
        {
            AddedToStage += Init;
        }

        private void Init(object sender, EventArgs e)
        {
            AddedToStage -= Init;
            RefreshRecipeItem();
        }

        private void RefreshRecipeItem()
        {
            // Uses the field if set, otherwise a child already named Stats, so an existing panel
            // is removed before the new one is added.
            var prevRecipeItem = Stats ?? GetChildByName("Stats");
            //delete previous recipe item (if any)
            if (prevRecipeItem != null)
            {
                RemoveChild(prevRecipeItem);
            }

            Stats = new CarUpgradeStatsPanelForTemplate();
            // Naming it Stats lets a later refresh find it by name.
            Stats.Name = "Stats";

            //create new recipe item
            AddChild(Stats);
        }
    }
}

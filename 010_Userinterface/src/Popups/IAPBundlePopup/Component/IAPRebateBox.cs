/*
 * Shows a game item's price variation as a rounded percentage, with an optional countdown.
 * SetContent hides the box when the item has no price promotion. Otherwise it writes the
 * percentage and decides whether the countdown stays. UpdateTime turns NeedsAdvance on while time
 * remains and off otherwise, and each Advance calls it again to refresh the label. RemoveTime
 * hides the countdown for non-premium data and recentres the percentage in the space left.
 */
using System;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface;
using FastAccess = Ixtarex.Aspects.FastAccessAttribute;
using Ixtarex.Aspects;
using UserInterface.Controls;
using Game.Components.CRM;
using UserInterface.Utilities;
using Game;
using Game.UI;

namespace UserInterface.Popups.IAPBundlePopup.Component
{
    [UIAsset("Menus/UITemplates/iap/component/rebate_box.ui")]
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\IAPBundlePopup\\Component\\IAPRebateBox.cs")]
    public class IAPRebateBox : IAPResizableContainer
    {
        private GameItemData _data;
        private NineSliceSprite bg;
        private TextBase RebatePcent;
        private ContainerControl TimeContainer;
        public bool HasTime = false;
        public bool IsCenter { get; set; } = false;
        public IAPRebateBox()
        {
        }
        public void SetContent(GameItemData data)
        {
            _data = data;
            if (_data.HasPricePromo())
            {
                // The variation is a fraction, so 0.25 shows as "25%". Math.Round rounds halves to
                // even, so 0.125 shows as "12%".
                RebatePcent.Text = Math.Round(data.Pricing.Variation.Value * 100).ToString() + "%";

                // HasTime is set only when the next-bundle time exists and the item's remaining
                // time is non-zero. A null remaining time counts as zero.
                if (_data.NextBundleRemainingTime() != null)
                {
                    HasTime = true;
                    if ((_data.RemainingTime?.TotalMilliseconds ?? 0) != 0)
                    {
                        UpdateTime();
                    }
                    else
                    {
                        RemoveTime();
                        HasTime = false;
                    }
                }
                else
                {
                    RemoveTime();
                    HasTime = false;
                }
            }
            else
            {
                Visible = false;
            }

        }
        /// <summary>
        /// The checks repeat SetContent's tests on each call, so the countdown disappears once
        /// remaining time reaches zero or stops being available.
        /// </summary>
        private void UpdateTime()
        {
            if (_data.NextBundleRemainingTime() != null)
            {
                double remaining = _data.RemainingTime?.TotalMilliseconds ?? 0;
                if (remaining != 0)
                {
                    NeedsAdvance = true;
                    SetTime(remaining);
                }
                else
                {
                    NeedsAdvance = false;
                    RemoveTime();
                }
            }
            else
            {
                NeedsAdvance = false;
                RemoveTime();
            }
        }
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);
            UpdateTime();
        }


        /// <summary>
        /// Premium data keeps its time container visible even with no time left.
        /// </summary>
        private void RemoveTime()
        {
            if (!_data.CRMData.IsPremium) TimeContainer.Visible = false;
            // Centred mode centres the percentage vertically: height 80 and text height 30 give Y
            // = 25. Otherwise it is centred horizontally.
            if (IsCenter)
            {
                RebatePcent.Y = AnchorBounds.Height * 0.5f - RebatePcent.Height * 0.5f;
            }
            else
            {
                RebatePcent.X = AnchorBounds.Width * 0.5f - RebatePcent.Width * 0.5f;
            }
        }
        /// <summary>
        /// Writes the milliseconds value, formatted by TextUtilities.FormatTime, into the time
        /// container's child named "Label".
        /// </summary>
        public void SetTime(double time)
        {
            (TimeContainer.GetChildByName("Label") as TextBase).Text = TextUtilities.FormatTime(time, true);
        }
    }
}
